/*
 * Holds one chat message and converts it to and from a string-keyed dictionary with short keys.
 * Serialize and Deserialize must use the same key names.
 */
using System.Collections.Generic;

public class ChatRecord {
	public bool isSystemMessage = false;
	public string senderTID = "0";
	public string senderAlias = string.Empty;
	public string receiverTID = "0";
	public string receiverAlias = string.Empty;
	public string text = string.Empty;
	
	public ChatRecord() {
	}
	
	public Dictionary<string, object> Serialize() {
		return new Dictionary<string, object> {{ "stid", senderTID }, { "salias", senderAlias },
																                                { "rtid", receiverTID }, { "ralias", receiverAlias },
																				                { "text", text }, { "sm", isSystemMessage }};
	}
	
	/// <summary>
	/// Overwrites only the fields whose keys are present and returns this same instance, so absent
	/// keys keep their current values. Every value except "sm" goes through ToString, while "sm"
	/// must hold a boxed bool or the cast throws.
	/// </summary>
	public ChatRecord Deserialize(Dictionary<string, object> dic) {
		if (dic.ContainsKey ("stid")) {
			senderTID = dic["stid"].ToString();
		}
		
		if (dic.ContainsKey ("salias")) {
			senderAlias = dic ["salias"].ToString();
		}
		
		if (dic.ContainsKey ("rtid")) {
			receiverTID = dic ["rtid"].ToString();
		}
		
		if (dic.ContainsKey ("ralias")) {
			receiverAlias = dic ["ralias"].ToString();
		}
		
		if (dic.ContainsKey ("text")) {
			text = dic ["text"].ToString();
		}
		
		if (dic.ContainsKey ("sm")) {
			isSystemMessage = (bool)dic ["sm"];
		}
		
		return this;
	}
}
