using System.Collections.Generic;

// one mission: targets to reach ("food", "amebas", "gate", "gates") and awards ("mass", "acid", "star", "medal")
public class MissionStone {
	public MissionType id;
	/// <summary>
	/// Values are counts to reach or to award; when an initializer gives none, the dictionary is
	/// empty, not null.
	/// </summary>
	public Dictionary<string, int> target = new Dictionary<string, int>();
	public Dictionary<string, int> award = new Dictionary<string, int>();
	public bool bootCamp;		// played offline while learning
	public bool stepForward;	// on completion the player may take the award or go on to the next target
	public bool offerNext;		// after the award the next mission is shown at once
	public bool showHelp;
	public HelpKind helpId;
}
