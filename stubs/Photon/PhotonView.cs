// Stand-in for Photon PUN (PhotonView, RPCs, Photon.MonoBehaviour): RPCs reach this one client only; a game server is not rebuilt.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace Photon {
	public class MonoBehaviour : UnityEngine.MonoBehaviour {
	}
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute {}

public enum PhotonTargets { All = 0, Others = 1, MasterClient = 2 }

public struct PhotonMessageInfo {}

public class PhotonStream {
	readonly List<object> data = new List<object>();
	int next;

	public PhotonStream(bool write) {
		isWriting = write;
	}

	public bool isWriting { get; private set; }

	public void SendNext(object obj) {
		data.Add(obj);
	}

	public object ReceiveNext() {
		return data[next++];
	}
}

public static class Extensions {
	public static bool AlmostEquals(this float target, float second, float floatDiff) {
		return Math.Abs(target - second) < floatDiff;
	}
}

public class PhotonView : Photon.MonoBehaviour {
	public int ownerId;
	public int viewID { get; set; }

	// Owned by this client, or a scene object (owner 0) while this client is the master.
	public bool isMine {
		get { return ownerId == PhotonNetwork.player.ID || (ownerId == 0 && PhotonNetwork.isMasterClient); }
	}

	// There is no other client: Others reach no one; All and MasterClient run here at once.
	public void RPC(string methodName, PhotonTargets target, params object[] parameters) {
		if (!PhotonNetwork.inRoom) {
			Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
			return;
		}
		if (target == PhotonTargets.Others) {
			return;
		}
		Execute(methodName, parameters);
	}

	public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters) {
		if (!PhotonNetwork.inRoom) {
			Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
			return;
		}
		if (targetPlayer != null && targetPlayer.ID == PhotonNetwork.player.ID) {
			Execute(methodName, parameters);
		}
	}

	// Calls the [PunRPC] method of that name on each component of this GameObject (as PUN finds them:
	// public and own private instance methods, the most-derived override) whose parameters take the arguments.
	void Execute(string methodName, object[] args) {
		if (this == null) {
			return;
		}
		args = args ?? new object[0];
		bool found = false;
		foreach (UnityEngine.MonoBehaviour component in GetComponents<UnityEngine.MonoBehaviour>()) {
			foreach (MethodInfo method in component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
				if (method.Name == methodName && method.IsDefined(typeof(PunRPC), true) && Fits(method.GetParameters(), args)) {
					found = true;
					try {
						method.Invoke(component, args);
					} catch (TargetInvocationException e) {
						ExceptionDispatchInfo.Capture(e.InnerException).Throw();
					}
					break;
				}
			}
		}
		if (!found) {
			Debug.LogError("PhotonView with ID " + viewID + " has no [PunRPC] method \"" + methodName + "\" that takes " + args.Length + " argument(s).");
		}
	}

	static bool Fits(ParameterInfo[] ps, object[] args) {
		if (ps.Length != args.Length) {
			return false;
		}
		for (int i = 0; i < args.Length; i++) {
			Type t = ps[i].ParameterType;
			if (args[i] == null ? t.IsValueType : !t.IsInstanceOfType(args[i])) {
				return false;
			}
		}
		return true;
	}
}
