/*
 * Keeps the mission chain as one fixed, ordered list of MissionStone entries and looks missions up
 * by MissionType in it. The list order, not the enum values, decides which mission follows which,
 * and getStartMission falls back to the first entry.
 */
using System.Collections.Generic;

// the mission chain
public class MissionList {

	private static List<MissionStone> stones = new List<MissionStone> {
		new MissionStone {
			id = MissionType.gates7, bootCamp = true, offerNext = true, showHelp = true, helpId = HelpKind.move_and_food,
			target = new Dictionary<string, int> {{"gate", 1}},
			award = new Dictionary<string, int> {{"mass", 30}}
		},
		new MissionStone {
			id = MissionType.food10, bootCamp = true, showHelp = true, helpId = HelpKind.acid_defense,
			target = new Dictionary<string, int> {{"food", 10}},
			award = new Dictionary<string, int> {{"acid", 20}}
		},
		new MissionStone {
			id = MissionType.amebas1, stepForward = true,
			target = new Dictionary<string, int> {{"amebas", 1}},
			award = new Dictionary<string, int> {{"mass", 50}, {"star", 1}}
		},
		new MissionStone {
			id = MissionType.food50, offerNext = true,
			target = new Dictionary<string, int> {{"food", 50}, {"amebas", 3}},
			award = new Dictionary<string, int> {{"mass", 150}, {"acid", 30}, {"star", 1}}
		},
		new MissionStone {
			id = MissionType.gates3,
			target = new Dictionary<string, int> {{"gates", 3}},
			award = new Dictionary<string, int> {{"mass", 300}, {"star", 2}}
		}
	};

	public static MissionStone getMissionStoneById(MissionType id) {
		return stones.Find(s => s.id == id);
	}

	// the mission after this one, null after the last
	public static MissionStone getNextMissionStoneById(MissionType id) {
		// amebas1 sits at index 2, so food50 at index 3 comes next; gates3, the last, and any id
		// not in the list (index -1) give null.
		int i = stones.FindIndex(s => s.id == id);
		return i >= 0 && i + 1 < stones.Count ? stones[i + 1] : null;
	}

	// the mission a new game starts with; the first one if the stored id is unknown
	public static MissionStone getStartMission(MissionType id) {
		// getMissionStoneById gives null for an id not in the list, which ?? turns into gates7.
		return getMissionStoneById(id) ?? stones[0];
	}
}
