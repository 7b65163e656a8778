using System;
using UnityEngine;

// The start: the backbone stand-in on loopback, the "main" scene, then the console host until quit
public static class Program
{
	public static int Main()
	{
		MainScene.backboneUrl = BackboneServer.Start();
		MainScene.Build();
		int code = ConsoleHost.Run(Console.In, !Console.IsInputRedirected);
		BackboneServer.Stop();
		return code;
	}
}
