using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// The player's stored valuables: changes go to StorageManager at once and wait here for the backbone
public class Valuables : MonoBehaviour {

	private Dictionary<string, object> pending = new Dictionary<string, object>();

	void Awake() {
		SESSION.vi = this;
	}

	public void UpdateMass(float delta) {
		float old = SESSION.sm.GetExtraMass();
		SESSION.sm.SetExtraMass(old + delta);
		remember("mass", SESSION.sm.GetExtraMass() - old);
	}

	public void UpdateAcid(float delta) {
		float old = SESSION.sm.GetAcid();
		SESSION.sm.SetAcid(old + delta);
		remember("acid", SESSION.sm.GetAcid() - old);
	}

	public void UpdateStars(int delta) {
		SESSION.sm.SetStars(SESSION.sm.GetStars() + delta);
		remember("stars", delta);
	}

	public void UpdateLikes(int delta) {
		SESSION.sm.SetLikes(SESSION.sm.GetLikes() + delta);
		remember("likes", delta);
	}

	public void UpdateGameNum(int delta) {
		SESSION.sm.SetGameNum(SESSION.sm.GetGameNum() + delta);
		remember("gameNum", delta);
	}

	public void UpdateMaxScore(int score) {
		SESSION.sm.SetMaxScore(score);
		pending["maxScore"] = score;
	}

	private void remember(string key, float delta) {
		if (delta != 0) {
			pending[key] = (pending.ContainsKey(key) ? Convert.ToSingle(pending[key]) : 0f) + delta;
		}
	}

	// the changes not yet sent, as JSON ("{}" when there are none); they count as sent afterwards
	public string packBalanceData() {
		if (pending.Count == 0) {
			return "{}";
		}
		string json = MiniJSON.Json.Serialize(pending);
		pending.Clear();
		return json;
	}

	// the backbone answers the totals it holds; changes made since the last pack stay on top of them
	public void UnpackResponse(object data) {
		Dictionary<string, object> totals = data as Dictionary<string, object>;
		if (totals == null) {
			return;
		}
		foreach (KeyValuePair<string, object> kvp in totals) {
			float v;
			if (!float.TryParse(Convert.ToString(kvp.Value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out v)) {
				continue;
			}
			if (kvp.Key != "maxScore" && pending.ContainsKey(kvp.Key)) {
				v += Convert.ToSingle(pending[kvp.Key]);
			}
			switch (kvp.Key) {
			case "mass": SESSION.sm.SetExtraMass(v); break;
			case "acid": SESSION.sm.SetAcid(v); break;
			case "stars": SESSION.sm.SetStars((int)v); break;
			case "likes": SESSION.sm.SetLikes((int)v); break;
			case "gameNum": SESSION.sm.SetGameNum((int)v); break;
			case "medals": SESSION.sm.SetMedals((int)v); break;
			case "maxScore": SESSION.sm.SetMaxScore((int)v); break;
			}
		}
	}
}
