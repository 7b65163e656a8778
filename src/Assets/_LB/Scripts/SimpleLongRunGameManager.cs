/*
 * A match manager for the simple long-run kind. A room is suitable only when its "gameType"
 * property holds this kind.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class SimpleLongRunGameManager: MatchManager
{
	public override GameKind gameKind { get { return GameKind.simpleLongRun; } protected set {}}

	// Use this for initialization
	protected override void Start () {
	}

	public override bool isRoomSuitable (RoomInfo room, bool isRoomReporter = false)
	{
		GameKind gt = (GameKind)(int) room.customProperties["gameType"];
		return gt == gameKind;
	}
}
