using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

public class StartTests {
	readonly ITestOutputHelper o;
	public StartTests(ITestOutputHelper o) { this.o = o; }

	[Fact]
	public void BootShowsGameKindSelect() {
		Game.Boot();
		Assert.Contains("GameKindSelect", Game.ShownMenus());
		Assert.Contains("Choose your game", Game.Look());
	}

	[Fact]
	public void ScratchWalk() {
		Game.Boot();
		List<string> errs = new List<string>();
		Application.RegisterLogCallback((m, s, t) => { if (t == LogType.Exception || t == LogType.Error) errs.Add(m); });
		Game.Do("click GameKindSelect/Next");
		Assert.True(Game.RunUntil(() => Game.ShownMenus().Contains("MainMenu")));
		Game.Do("click MainMenu/Start"); Game.Run(0.5f); Game.Do("click MissionDialog/Next"); Game.Run(0.5f);
		for (int i = 0; i < 5; i++) { Game.Do("click HelpDialog/Next"); Game.Run(0.3f); }
		o.WriteLine("in play: " + (SESSION.gameManager.player != null) + " menus " + string.Join(",", Game.ShownMenus()));
		var menus = new List<KeyValuePair<string, object>> {
			new KeyValuePair<string, object>("GameKindSelect", null),
			new KeyValuePair<string, object>("HelpDialog", new Dictionary<string, object> { { "id", HelpKind.acid_defense } }),
			new KeyValuePair<string, object>("HelpDialog", new Dictionary<string, object> { { "isBrowse", true } }),
			new KeyValuePair<string, object>("HelpDialog", null),
			new KeyValuePair<string, object>("MissionOptions", null),
			new KeyValuePair<string, object>("MissionCompleted", null),
			new KeyValuePair<string, object>("MissionDialog", null),
			new KeyValuePair<string, object>("DailyBonus", null),
			new KeyValuePair<string, object>("exitGameDialog", null),
			new KeyValuePair<string, object>("insectSelectionDialog", InsectType.houseSpider),
			new KeyValuePair<string, object>("insectSelectionDialog", InsectType.steatodaSpider),
			new KeyValuePair<string, object>("EarnByWatchDialog", new Dictionary<string, object> { { "wantToSelectGame", false }, { "zoneId", "rewardedVideo" } }),
			new KeyValuePair<string, object>("PostMatchDialog", new Dictionary<string, object> { { "mass", 10f }, { "acid", 5f }, { "wantToSelectGame", false } }),
			new KeyValuePair<string, object>("UpdateMobileApp", new Dictionary<string, object> { { "app_store_url", "http://127.0.0.1/store" } }),
			new KeyValuePair<string, object>("BuyMenu", null),
			new KeyValuePair<string, object>("OptionMenu", null),
			new KeyValuePair<string, object>("PostMatchAd", null),
			new KeyValuePair<string, object>("CommPanel", null),
		};
		foreach (var m in menus) {
			errs.Clear();
			try { SESSION.menuManager.GoToMenuByName(m.Key, m.Value); } catch (Exception e) { o.WriteLine("  THROW " + e.GetType().Name + " " + e.StackTrace.Split('\n')[0]); }
			Game.Run(0.3f);
			o.WriteLine("== " + m.Key + " shown: " + string.Join(",", Game.ShownMenus()));
			o.WriteLine(Game.Look("Canvas/Menus"));
			GameObject go = GameObject.Find(m.Key);
			if (go != null) {
				foreach (Button b in go.GetComponentsInChildren<Button>()) {
					o.WriteLine("  click " + b.name);
					if (!b.gameObject.activeInHierarchy) { o.WriteLine("   (hidden)"); continue; }
					try { b.onClick.Invoke(); } catch (Exception e) { o.WriteLine("  THROW " + e.GetType().Name + " " + e.StackTrace.Split('\n')[0]); }
					Game.Run(0.3f);
				}
			}
			foreach (string e in errs) o.WriteLine("  ERR " + e);
			SESSION.menuManager.HideMenu();
			Game.Run(0.3f);
		}
	}
}
