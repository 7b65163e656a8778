/*
 * A MonoBehaviour that registers itself in SESSION and posts actions to App.param.backboneUrl as
 * one JSON request that carries the session uid, the temp id and the action list. Send wraps a
 * single action as an unreliable batch. The post coroutine gives the raw response text to the
 * callback. EncryptResponse and DecryptResponse undo each other.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

// The game's backend: posts batches of actions and hands the answer (one JSON object keyed by action id) to the callback
public class BackboneService : MonoBehaviour
{
		// reliable batches (the player's valuables and purchases) are posted again when the backbone can't be reached
		public int reliableRetries = 3;
		/// <summary>
		/// Seconds before each repost. With reliableRetries 3, a failing reliable batch is posted
		/// at most 4 times.
		/// </summary>
		public float retryDelay = 5f;

		void Awake ()
		{
				SESSION.backboneService = this;
		}

		public void Send (PostPackData data, Action<string> callback)
		{
				SendBatch (new List<PostPackData> { data }, callback, false);
		}

		public void SendBatch (List<PostPackData> batch, Action<string> callback, bool isReliable)
		{
				StartCoroutine (post (packRequest (batch), callback, isReliable ? reliableRetries : 0));
		}

		public string EncryptResponse (string data)
		{
				return Convert.ToBase64String (xorWithKey (Encoding.UTF8.GetBytes (data))).TrimEnd ('=').Replace ('+', '-').Replace ('/', '_');
		}

		public string DecryptResponse (string data)
		{
				string b64 = data.Trim ().Replace ('-', '+').Replace ('_', '/');
				// Restores the '=' padding removed on encrypt: a length of 10 gets (4 - 2) % 4 = 2
				// pad characters, and a length of 12 gets 0.
				b64 = b64.PadRight (b64.Length + (4 - b64.Length % 4) % 4, '=');
				return Encoding.UTF8.GetString (xorWithKey (Convert.FromBase64String (b64)));
		}

		byte[] xorWithKey (byte[] bytes)
		{
				byte[] key = Encoding.UTF8.GetBytes (App.param.backboneKey);
				for (int i = 0; i < bytes.Length; i++) {
						// The key repeats over the data. A second XOR with the same key restores
						// the bytes, so one routine serves both directions, changing the array it
						// is given.
						bytes [i] ^= key [i % key.Length];
				}
				return bytes;
		}

		string packRequest (List<PostPackData> batch)
		{
				List<object> actions = new List<object> ();
				foreach (PostPackData ppd in batch) {
						Dictionary<string,object> action = new Dictionary<string,object> ();
						action.Add ("actionId", ppd.actionId);
						action.Add ("data", ppd.data);
						actions.Add (action);
				}
				StorageManager sm = StorageManager.GetInstance ();
				Dictionary<string,object> request = new Dictionary<string,object> ();
				// When SESSION.uid is "0", the uid kept by StorageManager is sent instead.
				request.Add ("uid", SESSION.uid != "0" ? SESSION.uid : sm.GetStoredUid ());
				request.Add ("tid", sm.GetTempId ());
				request.Add ("actions", actions);
				return MiniJSON.Json.Serialize (request);
		}

		IEnumerator post (string request, Action<string> callback, int retriesLeft)
		{
				Dictionary<string,string> headers = new Dictionary<string,string> ();
				headers.Add ("Content-Type", "application/json");
				WWW www = new WWW (App.param.backboneUrl, Encoding.UTF8.GetBytes (request), headers);
				yield return www;
				if (!string.IsNullOrEmpty (www.error)) {
						App.log ("Backbone error: " + www.error);
						if (retriesLeft > 0) {
								yield return new WaitForSeconds (retryDelay);
								// Each retry is a new coroutine with one retry fewer. When no
								// retries are left, the error is only logged and the callback is
								// never called.
								StartCoroutine (post (request, callback, retriesLeft - 1));
						}
						yield break;
				}
				if (callback != null) {
						callback (www.text);
				}
		}
}
