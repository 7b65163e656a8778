using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class MatchTests {
	readonly ITestOutputHelper o;
	public MatchTests(ITestOutputHelper o) { this.o = o; }

	[Fact]
	public void Scratch() {
		Game.Boot();
		App.param.massMatchDuration = 6;
		Game.Do("toggle GameKindSelect/massMatch on", "click GameKindSelect/Next");
		Game.Run(1);
		Game.Do("click MainMenu/Start");
		Game.Run(0.5f);
		o.WriteLine(string.Join(",", Game.ShownMenus()));
		Game.Do("click MissionDialog/Next");
		Game.Run(0.5f);
		o.WriteLine(string.Join(",", Game.ShownMenus()));
		Game.Do("click HelpDialog/Next");
		Assert.True(Game.RunUntil(() => SESSION.gameManager.player != null, 3));
		o.WriteLine("team " + SESSION.gameManager.player.GetTeamId());
		App.param.massMatchDuration = 180;
		for (int i = 0; i < 8; i++) { Game.Run(15); o.WriteLine(Game.Look("ScorePanel") + " player " + (SESSION.gameManager.player != null) + " bots " + World.BotsTotal + " maxX " + World.maxX); }
		DateTime t0 = DateTime.Now;
		Game.RunUntil(() => SESSION.matchManager.isMatchOver, 200);
		o.WriteLine("over " + SESSION.matchManager.isMatchOver + " after " + (DateTime.Now - t0));
		Game.Run(8);
		o.WriteLine(Game.Look());
		o.WriteLine(Game.Look("MatchOverPanel"));
	}
}
