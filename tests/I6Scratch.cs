using System;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
public class I6Scratch {
	readonly ITestOutputHelper o;
	public I6Scratch(ITestOutputHelper o) { this.o = o; }
	[Fact]
	public void Scratch() {
		Game.Boot();
		Game.Do("click GameKindSelect/Next");
		Game.Run(1);
		Game.Do("click MainMenu/Start");
		Game.Run(0.5f); Game.Do("click MissionDialog/Next"); Game.Run(0.5f); Game.Do("click HelpDialog/Next"); Game.Run(0.5f);
		Game.Do("mouse 512 384");
		Player p = SESSION.gameManager.player;
		p.IsProtected = false;
		p.AddMass(290, true); Game.Run(0.2f);
		Game.Do("key Space"); Game.Run(0.1f);
		SupremeAmeba c = p.GetAmebaChildren()[0]; c.transform.position = p.transform.position + new Vector3(30, 0, 0);
		BotManager b = UnityEngine.Object.FindObjectsOfType<BotManager>()[0];
		b.SetMass(400); b.IsProtected = false; b.transform.position = p.transform.position;
		for (int k = 0; k < 60; k++) {
			Game.Run(0.02f);
			o.WriteLine("t " + Time.time + " p " + (p == null) + " player " + (SESSION.gameManager.player == c) + " c " + (c == null ? "dead" : c.transform.position + " host " + (c.HostAmeba == null) + " m " + c.GetMass() + " prot " + c.IsProtected + " onhold " + c.isOnhold) + " b " + b.transform.position);
			if (c == null) break;
		}
	}
}
