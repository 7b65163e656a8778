using System;
using System.Collections.Generic;

// the two HelpItem parts of each help page; pages follow the HelpKind order
public class HelpList {

	public static Dictionary<HelpKind, List<string>> screens = new Dictionary<HelpKind, List<string>>();

	static HelpList() {
		foreach (HelpKind kind in Enum.GetValues(typeof(HelpKind))) {
			screens[kind] = new List<string> { kind + "_1", kind + "_2" };
		}
	}

	// the next page, or the same one at the end
	public static HelpKind GetNextKindForId(HelpKind id) {
		return screens.ContainsKey(id + 1) ? id + 1 : id;
	}

	// the previous page, or the same one at the start
	public static HelpKind GetPrevKindForId(HelpKind id) {
		return screens.ContainsKey(id - 1) ? id - 1 : id;
	}
}
