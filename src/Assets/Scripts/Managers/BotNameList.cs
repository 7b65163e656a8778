using System;

// bot names for one region; GameManager.botNames[0] holds the default
[Serializable]
public class BotNameList {
	public string region;
	public string[] names;
}
