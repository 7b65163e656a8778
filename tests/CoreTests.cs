/*
 * These tests drive whole games through the Game helper: Boot starts one, Game.Do sends
 * console-host commands (click, type, toggle, key, screen, send), and Run or RunUntil advance game
 * time. Each test then reads the result from the scene, from SESSION's stored values or from
 * console output. Text, Shown and On look up a GameObject by path and read its Text, its active
 * state or its Toggle. ToStartMenu and OpenOptions bring a fresh game to the main menu first.
 * Boot's first argument is passed as keepPrefs, so a second Boot(true) restarts the game with the
 * values stored by the first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue 5: the menus around a game (start menu, help, insect selection, options, exit) and the rules they rest on
public class CoreTests {
	/// <summary>
	/// A backbone reply whose updatePlayerValuables holds mass 120 and acid 70. ToStartMenu waits
	/// until exactly these numbers show in the HUD's top-right label.
	/// </summary>
	const string Stored = "{\"askForConfig\":{\"askForConfig\":{},\"updatePlayerValuables\":{\"mass\":120,\"acid\":70}}}";

	/// <summary>
	/// Text and On assume the object exists and carries the component. Shown is the only helper
	/// that checks for a missing object, so it is the one used to assert that a control is hidden.
	/// </summary>
	static string Text(string path) { return GameObject.Find(path).GetComponent<Text>().text; }
	static bool Shown(string path) { GameObject g = GameObject.Find(path); return g != null && g.activeInHierarchy; }
	static bool On(string path) { return GameObject.Find(path).GetComponent<Toggle>().isOn; }

	// the backbone's stored values reach TopRightPanel, then the start menu opens with them
	static void ToStartMenu(string replies) {
		// With null replies nothing stored arrives, so there is no HUD value to wait for.
		Game.Boot(replies: replies);
		if (replies != null) Assert.True(Game.RunUntil(() => Text("HUD/TopRight/label").Contains("Mass:120   Acid:70")));
		Game.Do("click GameKindSelect/Next");
		Assert.True(Game.RunUntil(() => Game.ShownMenus().Contains("MainMenu")));
		Game.Run(0.5f);
	}

	[Fact]
	public void StartMenuArmsWithinStoreAndLimitsAndCutsAlias() {
		ToStartMenu(Stored);
		Assert.Equal("20", Text("AcidPart/ToAdd"));
		Assert.Equal("50", Text("MassPart/ToAdd"));
		// These clicks push both amounts past their limits. Acid stops at 50, leaving 20 of the
		// stored 70. Mass stops at all 120 stored, leaving 0. Both Add buttons then hide.
		for (int i = 0; i < 5; i++) Game.Do("click AcidPart/Add");
		for (int i = 0; i < 10; i++) Game.Do("click MassPart/Add");
		Game.Run(0.5f);
		Assert.Equal("50", Text("AcidPart/ToAdd")); // the ameba carries at most 50 acid
		Assert.Equal("20", Text("AcidPart/Total"));
		Assert.False(Shown("AcidPart/Add"));
		Assert.Equal("120", Text("MassPart/ToAdd")); // no more than stored
		Assert.Equal("0", Text("MassPart/Total"));
		Assert.False(Shown("MassPart/Add"));
		// Six acid Dec clicks take 50 down to 0, where Dec hides. One mass Dec lowers 120 to 110,
		// a step of 10.
		for (int i = 0; i < 6; i++) Game.Do("click AcidPart/Dec");
		Game.Do("click MassPart/Dec");
		Game.Run(0.5f);
		Assert.Equal("0", Text("AcidPart/ToAdd"));
		Assert.False(Shown("AcidPart/Dec"));
		Assert.Equal("110", Text("MassPart/ToAdd"));
		// The typed alias is longer than 15 characters and starts with markup. The cut text must
		// be the same in the field, in the stored alias and in SESSION.alias.
		Game.Do("type MainMenu/Alias <b>Spider-King-of-the-Web");
		string alias = GameObject.Find("MainMenu/Alias").GetComponent<InputField>().text;
		Assert.True(alias.Length <= 15 && !alias.Contains("<"), alias);
		Assert.Equal(alias, SESSION.sm.GetStoredAlias());
		Assert.Equal(alias, SESSION.alias);
	}

	[Fact]
	public void HelpWalksPagesAndGoesBack() {
		ToStartMenu(null);
		Game.Do("click MainMenu/Help");
		Game.Run(0.1f);
		// Help opens on its first page, where Prev is hidden.
		Assert.Equal(App.text("help_move_and_food_1"), Text("HelpDialog/text1"));
		Assert.Equal(App.text("help_move_and_food_2"), Text("HelpDialog/text2"));
		Assert.False(Shown("HelpDialog/Prev"));
		// Two Next clicks reach the acid-defense page. A Prev then shows split-and-merge, and a
		// second Prev returns to the first page.
		Game.Do("click HelpDialog/Next", "click HelpDialog/Next");
		Assert.Equal(App.text("help_acid_defense_1"), Text("HelpDialog/text1"));
		Game.Do("click HelpDialog/Prev");
		Assert.Equal(App.text("help_split_and_merge_2"), Text("HelpDialog/text2"));
		Game.Do("click HelpDialog/Prev");
		Assert.False(Shown("HelpDialog/Prev"));
		Game.Do("click HelpDialog/Back");
		Game.Run(0.1f);
		Assert.Equal(new List<string> { "MainMenu" }, Game.ShownMenus());
		Game.Do("click MainMenu/Help");
		// Four Next clicks from the first page reach exit gates, the fifth and last page. One more
		// Next closes help.
		for (int i = 0; i < 4; i++) Game.Do("click HelpDialog/Next");
		Assert.Equal(App.text("help_exit_gates_2"), Text("HelpDialog/text2"));
		Game.Do("click HelpDialog/Next"); // after the last page
		Game.Run(0.1f);
		Assert.Equal(new List<string> { "MainMenu" }, Game.ShownMenus());
	}

	[Fact]
	public void HelpAfterTheIntroHelpGoesBackToTheMenu() {
		Game.Boot();
		// Set between the two boots so that Boot(true) reads this mission back.
		SESSION.sm.SetCurrentMission(MissionType.amebas1); // past the bootcamp, first game: the intro help
		Game.Boot(true);
		Game.Do("click GameKindSelect/Next");
		Assert.True(Game.RunUntil(() => Game.ShownMenus().Contains("MainMenu") && SESSION.photonManager.Status == connectionStatus.JoinedRoom));
		Game.Do("click MainMenu/Start");
		Assert.True(Game.RunUntil(() => Game.ShownMenus().Contains("HelpDialog"), 2));
		Game.Do("click HelpDialog/Back"); // the intro's Back starts the game
		Assert.True(Game.RunUntil(() => SESSION.gameManager.player != null, 3));
		// The test expects these keys to end the running game, then waits for MainMenu to return.
		Game.Do("key LeftShift+A+P", "key E");
		Assert.True(Game.RunUntil(() => Game.ShownMenus().Contains("MainMenu"), 3));
		Game.Run(0.5f);
		// Opened from the menu after a game, help's Back only returns to MainMenu. No game starts,
		// so player stays null.
		Game.Do("click MainMenu/Help", "click HelpDialog/Back");
		Game.Run(0.5f);
		Assert.Equal(new List<string> { "MainMenu" }, Game.ShownMenus());
		Assert.True(SESSION.gameManager.player == null);
	}

	[Fact]
	public void LockedSpiderCannotBeChosenOpenOneIsStored() {
		Game.Boot();
		// The locked mouse spider shows its lock text and hides both Go and the toggle. Back keeps
		// the stored ameba.
		Game.Do("click Insects/mouseSpider");
		Game.Run(0.1f);
		Assert.Equal("Mouse spider", Text("insectSelectionDialog/type"));
		Assert.True(Shown("insectSelectionDialog/lockPanel"));
		Assert.Equal("Earn more than 2 stars to unlock", Text("lockPanel/lockText"));
		Assert.False(Shown("insectSelectionDialog/Go"));
		Assert.False(Shown("insectSelectionDialog/toggle"));
		Game.Do("click insectSelectionDialog/Back");
		Game.Run(0.1f);
		Assert.Equal(InsectType.ameba, SESSION.sm.GetInsectType());
		Game.Do("click Insects/houseSpider");
		Game.Run(0.1f);
		Assert.False(Shown("insectSelectionDialog/lockPanel"));
		Assert.Equal("800", Text("insectSelectionDialog/mass"));
		// Go stores the chosen house spider and returns to GameKindSelect. The insect toggles then
		// follow the stored choice.
		Game.Do("click insectSelectionDialog/Go");
		Game.Run(0.1f);
		Assert.Equal(InsectType.houseSpider, SESSION.sm.GetInsectType());
		Assert.Equal(new List<string> { "GameKindSelect" }, Game.ShownMenus());
		Assert.True(On("Insects/houseSpider/toggle"));
		Assert.False(On("Insects/mouseSpider/toggle"));
	}

	// a tablet on the Facebook canvas shows every option
	static void OpenOptions(bool keepPrefs) {
		Game.Boot(keepPrefs);
		// At 264 dpi the 2048 by 1536 screen measures 2560 / 264, about 9.7 inches across. That is
		// not under 7, so it counts as no phone. The getHost reply names the Facebook host.
		Game.Do("screen 2048 1536 264", "send GameLoader getHost apps.facebook.com", "click GameKindSelect/Next");
		Assert.True(Game.RunUntil(() => Game.ShownMenus().Contains("MainMenu")));
		Game.Do("click MainMenu/Options");
		Game.Run(0.1f);
	}

	[Fact]
	public void OptionsAreStoredReadBackAndSoundOffSilences() {
		OpenOptions(false);
		Assert.True(On("OptionMenu/Sound") && On("moveControl/Accelerometer") && On("addMeSelector/AddMe"));
		Game.Do("toggle OptionMenu/Sound off", "toggle moveControl/Joystick on", "toggle addMeSelector/AddMe off");
		// Turning Joystick on turns Accelerometer off.
		Assert.False(On("moveControl/Accelerometer"));
		Game.Do("click OptionMenu/Back");
		OpenOptions(true); // the game started again
		Assert.False(On("OptionMenu/Sound"));
		Assert.True(On("moveControl/Joystick"));
		Assert.False(On("moveControl/Accelerometer"));
		Assert.False(On("addMeSelector/AddMe"));
		// Only lines printed in this window are checked. The explosion played while Sound is off,
		// and the clicks made before Sound is turned on, must print nothing. The single
		// buttonClick is expected from the Back after Sound is on again.
		TextWriter console = Console.Out;
		StringWriter heard = new StringWriter();
		Console.SetOut(heard);
		try {
			Game.Do("click OptionMenu/Back");
			SESSION.soundManager.playGlobalSound(SoundType.explosion);
			Game.Do("click MainMenu/Options", "toggle OptionMenu/Sound on", "click OptionMenu/Back");
		} finally {
			Console.SetOut(console);
		}
		Assert.Equal(new[] { "[sound] buttonClick" }, heard.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
	}

	[Fact]
	public void ValuablesKeepChangesUntilPacked() {
		Game.Boot();
		Valuables vi = SESSION.vi;
		// Packing once first empties any changes made during boot, so only the updates below are
		// counted.
		vi.packBalanceData();
		vi.UpdateMass(30);
		vi.UpdateMass(-10);
		vi.UpdateAcid(-5); // nothing stored: no change
		vi.UpdateStars(1);
		Assert.Equal(20, SESSION.sm.GetExtraMass());
		// Mass is packed as its net change, 30 - 10 = 20. The acid update changed nothing, so only
		// mass and stars appear, in that order.
		Dictionary<string, object> sent = (Dictionary<string, object>)MiniJSON.Json.Deserialize(vi.packBalanceData());
		Assert.Equal(new[] { "mass", "stars" }, new List<string>(sent.Keys).ToArray());
		Assert.Equal(20.0, Convert.ToDouble(sent["mass"]));
		// Packing clears the pending changes, so packing again right away gives an empty object.
		Assert.Equal("{}", vi.packBalanceData());
		vi.UpdateMass(5);
		// The reply sets mass to 200, and the unpacked +5 is still added on top, giving 205. Acid
		// takes the reply's 40.
		vi.UnpackResponse(new Dictionary<string, object> { { "mass", 200L }, { "acid", 40L } });
		Assert.Equal(205, SESSION.sm.GetExtraMass());
		Assert.Equal(40, SESSION.sm.GetAcid());
		vi.UpdateMaxScore(77);
		Assert.Equal(77, SESSION.sm.GetMaxScore());
	}

	[Fact]
	public void MissionChainAndHelpPagesEnd() {
		MissionStone stone = MissionList.getStartMission(MissionType.gates7);
		Assert.Equal(MissionType.gates7, stone.id);
		// An id with no mission gives the very same stone object as gates7.
		Assert.Same(stone, MissionList.getStartMission((MissionType)99));
		int n = 0;
		// The chain is walked until the next stone is null. Every stone must have a target and an
		// award.
		for (; stone != null; stone = MissionList.getNextMissionStoneById(stone.id), n++) {
			Assert.NotEmpty(stone.target);
			Assert.NotEmpty(stone.award);
			if (stone.stepForward) Assert.NotNull(MissionList.getNextMissionStoneById(stone.id)); // MissionChallenge shows the next one
		}
		Assert.True(n > 2, "chain of " + n);
		// HelpList stops at both ends: the first page's previous is itself, and the last page's
		// next is itself.
		Assert.Equal(HelpKind.move_and_food, HelpList.GetPrevKindForId(HelpKind.move_and_food));
		Assert.Equal(HelpKind.split_and_merge, HelpList.GetNextKindForId(HelpKind.move_and_food));
		Assert.Equal(HelpKind.exit_gates, HelpList.GetNextKindForId(HelpKind.exit_gates));
		Assert.Equal(HelpKind.feed_gates, HelpList.GetPrevKindForId(HelpKind.exit_gates));
	}
}
