/*
 * Each test boots a fresh game, drives it with Game commands, and judges the outcome by the menus
 * shown, the visible text and stored values. ToStartMenu brings several tests to the main menu
 * through the kind selection, and the last test reboots with kept storage to see what survives a
 * new start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue 3: the start (boot, admin keys, menu navigation, the message queue, storage kept over a rebuilt scene)
public class StartTests {
	static void ToStartMenu() {
		Game.Boot();
		Game.Do("click GameKindSelect/Next");
		Assert.True(Game.RunUntil(() => Game.ShownMenus().Contains("MainMenu")));
		Game.Run(0.5f);
	}

	[Fact]
	public void BootShowsGameKindSelect() {
		Game.Boot();
		Assert.Contains("GameKindSelect", Game.ShownMenus());
		Assert.Contains("Choose your game", Game.Look());
		Assert.Matches("^A[0-9]{15}$", SESSION.sm.GetTempId()); // a new player gets a temporary id and the bootcamp mission
		Assert.Equal(MissionType.gates7, SESSION.sm.GetCurrentMission());
		Assert.True(SESSION.isBootcamp && SESSION.offlineMode);
	}

	[Fact]
	public void AdminKeysToggleStatusAndHelpKey() {
		Game.Boot();
		List<string> log = new List<string>();
		// Every log message is captured so the admin status lines can be checked.
		Application.RegisterLogCallback((m, s, t) => log.Add(m));
		// Before the admin chord H opens nothing; after Shift+A+P it opens the help dialog alone,
		// and Shift+A+O turns admin off again.
		Game.Do("key H");
		Game.Run(0.1f);
		Assert.DoesNotContain("HelpDialog", Game.ShownMenus());
		Game.Do("key LeftShift+A+P");
		Game.Run(0.1f);
		Assert.Contains("Admin status: True", log);
		Game.Do("key H");
		Game.Run(0.1f);
		Assert.Equal(new List<string> { "HelpDialog" }, Game.ShownMenus());
		Game.Do("key LeftShift+A+O");
		Game.Run(0.1f);
		Assert.Contains("Admin status: False", log);
		Assert.False(SESSION.isAdmin);
	}

	[Fact]
	public void MenusGoForwardBackOverBlockedAndHide() {
		ToStartMenu();
		MenuManager mm = SESSION.menuManager;
		Game.Do("click MainMenu/Buy");
		Game.Run(0.1f);
		Assert.Equal(new List<string> { "BuyMenu" }, Game.ShownMenus());
		// An unknown menu name changes nothing on screen.
		mm.GoToMenuByName("NoSuchMenu");
		Game.Run(0.1f);
		Assert.Equal(new List<string> { "BuyMenu" }, Game.ShownMenus());
		// a message while a plain menu is open comes as the blocking message box
		mm.showMessage(new MessageData { id = "gatesReleased", text = "Gates are free", secToWait = 1 });
		Assert.True(Game.RunUntil(() => Game.ShownMenus().Contains("messageBoxMenu"), 4));
		Assert.Contains("Gates are free", Game.Look());
		// a menu asked for meanwhile waits under the blocking one
		mm.GoToMenuByName("OptionMenu");
		Game.Run(0.1f);
		Assert.Equal(new List<string> { "messageBoxMenu" }, Game.ShownMenus());
		Game.Do("click messageBoxMenu/OK");
		Game.Run(0.1f);
		// After OK the waiting menu shows, and Back then walks the history: from options to the
		// shop, then to the main menu.
		Assert.Equal(new List<string> { "OptionMenu" }, Game.ShownMenus());
		Game.Do("click OptionMenu/Back");
		Game.Run(0.1f);
		Assert.Equal(new List<string> { "BuyMenu" }, Game.ShownMenus());
		Game.Do("click BuyMenu/Back");
		Game.Run(0.1f);
		Assert.Equal(new List<string> { "MainMenu" }, Game.ShownMenus());
		Game.Do("click MainMenu/Help");
		// HideMenu also hides the help dialog that was just asked for.
		mm.HideMenu();
		Game.Run(0.1f);
		Assert.Empty(Game.ShownMenus());
		mm.GoToMenuByName("BuyMenu");
		mm.GoBack(); // the last menu: back hides it
		Game.Run(0.1f);
		Assert.Empty(Game.ShownMenus());
	}

	[Fact]
	public void SideMessagesSkipDuplicatesUntilShown() {
		ToStartMenu();
		MenuManager mm = SESSION.menuManager;
		mm.HideMenu(); // in play: messages slide in at the side
		Game.Run(2.5f);
		// A message with noDuplicates is dropped while one with the same id is still queued; the
		// two plain gateIsLost messages both show.
		Func<string, MessageData> limit = text => new MessageData { id = "massLimit", noDuplicates = true, text = text, secToWait = 1 };
		mm.showMessage(new MessageData { id = "gateIsLost", text = "lost", secToWait = 1 });
		mm.showMessage(new MessageData { id = "gateIsLost", text = "lost", secToWait = 1 });
		mm.showMessage(limit("first"));
		mm.showMessage(limit("again"));
		List<string> seen = new List<string>();
		string last = null;
		// Each step the watcher reads the text of the last side message template and records it
		// only when it changes. It always returns false, so RunUntil runs the full time.
		Func<bool> watch = () => {
			string now = null;
			foreach (MessageTemplate t in mm.SideMessage.GetComponentsInChildren<MessageTemplate>()) {
				now = t.GetComponentInChildren<Text>().text;
			}
			if (now != null && now != last) seen.Add(now);
			last = now;
			return false;
		};
		Game.RunUntil(watch, 9);
		// The message again was dropped because first, with the same id, was still queued.
		Assert.Equal(new List<string> { "lost", "lost", "first" }, seen);
		mm.showMessage(limit("later")); // the queue ran empty: the same id is welcome again
		Game.RunUntil(watch, 3);
		Assert.Equal("later", seen[seen.Count - 1]);
	}

	[Fact]
	public void LeavingBootcampRebuildsSceneWithStoredProgress() {
		ToStartMenu();
		string id = SESSION.sm.GetTempId();
		Game.Do("type MainMenu/Alias Weaver", "click MainMenu/Start");
		Game.Run(0.2f);
		Game.Do("click MissionDialog/Next");
		Game.Run(0.2f);
		Game.Do("click HelpDialog/Next");
		Assert.True(Game.RunUntil(() => SESSION.gameManager.player != null, 3));
		for (int i = 0; i < 2; i++) { // gates7 then food10: their targets reached
			// Each round completes the current mission and dismisses MissionCompleted. After the
			// first round the next mission's dialog and two help pages follow; after the second
			// round the game leaves bootcamp.
			SESSION.gameManager.MissionCompleted();
			Game.Run(0.2f);
			Assert.Equal(new List<string> { "MissionCompleted" }, Game.ShownMenus());
			Game.Do("click MissionCompleted/Continue");
			Game.Run(0.2f);
			if (i == 0) {
				Game.Do("click MissionDialog/Next");
				Game.Run(0.2f);
				Game.Do("click HelpDialog/Next", "click HelpDialog/Next");
				Game.Run(0.2f);
			}
		}
		float mass = SESSION.sm.GetExtraMass();
		Assert.True(mass > 0);
		Game.Run(0.5f); // Application.LoadLevel("main") built the scene again
		Assert.Equal(new List<string> { "GameKindSelect" }, Game.ShownMenus());
		Assert.False(SESSION.isBootcamp || SESSION.offlineMode);
		Assert.Equal(MissionType.amebas1, SESSION.sm.GetCurrentMission());
		Game.Boot(keepPrefs: true); // the next start of the game
		Assert.Equal(id, SESSION.sm.GetTempId());
		Assert.False(SESSION.isBootcamp);
		// The reloaded storage gives back the same id and mass, and the alias typed before.
		Assert.Equal(mass, SESSION.sm.GetExtraMass());
		Game.Do("click GameKindSelect/Next");
		Assert.True(Game.RunUntil(() => Game.ShownMenus().Contains("MainMenu")));
		Assert.Equal("Weaver", GameObject.Find("MainMenu/Alias").GetComponent<InputField>().text);
	}
}
