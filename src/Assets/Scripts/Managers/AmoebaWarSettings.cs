/*
 * A ScriptableObject whose public fields hold the game's tuning values, read through App.param and
 * grouped by area: application, backend, social network, ads, world, insects, start menu and mass
 * match. The AnimationCurve fields map a mass or another input to a size, speed, force or zoom by
 * interpolating between their keyframes.
 */
using System.Collections.Generic;
using UnityEngine;

// The game's settings asset (Resources/GameSettings); every value is a field default
public class AmoebaWarSettings : ScriptableObject {

	// application
	public string appVersion = "1.0.0";
	public bool supportClientApp = true;
	public bool supportServerApp = true;
	public bool offlineModeAllowed = false;
	public bool useRPC = true;
	public bool amazonUnderground = false;
	public string mobileBundlePrefix = "com.spiderbites.";

	// backend
	public string backboneUrl = "http://127.0.0.1:8765/";
	public string backboneKey = "spiderbites";
	public bool ActionRequestEncrypted = false;
	public int activeRoomReportPeriod = 5;
	public int passiveRoomReportPeriod = 30;

	// social network
	public bool supportFB = true;
	public bool loginOnFBImplicitly = false;
	public string fbpermissions = "public_profile";
	public int maxGuestGameNum = 3;
	public int profilePictureSize = 50;
	public int invitePeriodMin = 1440;
	public int askForPublishMaratory = 86400;
	public Dictionary<string, string> misteryGiftFeedPic = new Dictionary<string, string> {
		{"red", "gift_red.png"},
		{"green", "gift_green.png"},
		{"blue", "gift_blue.png"}
	};

	// ads
	public string afterMatchZoneId = "rewardedVideo";
	public int acidPerWatch = 20;
	public int afterMatchCheckboxMaratory = 3600;

	// world
	public float worldWidth = 200f;
	public float worldHeight = 200f;
	public int maxFoodInRoom = 100;
	public int maxPlayersInRoom = 20;
	public int protectionTime = 5;
	public float protectionTimeAfterHold = 3f;
	public float minBotMass = 10f;
	public float minBotMassToSeekForGate = 50f;
	public int deltaToOwn = 10;
	public int gameNumToShowKeyHelp = 3;

	// insects
	public float largerFactor = 1.25f;
	public float minActiveAmebaWeight = 5f;
	/// <summary>
	/// Split needs strictly more mass than this, so a part of 31 can split into two of 15.5 but a
	/// part of 30 cannot.
	/// </summary>
	public float minSplittableAmebaWeight = 30f;
	public float minAmebaMassToInjectAcid = 20f;
	public float minGiftingAmebaWeight = 20f;
	public float moveInertiaFactor = 5f; // the steering change per frame at 50 fps (full speed, |direction| 100, in 0.4 s)
	/// <summary>
	/// Mass to body size: mass 10 gives 10, 100 gives 33 and 1000 gives 125; values between keys
	/// follow the curve's interpolation.
	/// </summary>
	public AnimationCurve amebaSizeCurve = new AnimationCurve(new Keyframe(1f, 1f), new Keyframe(10f, 10f), new Keyframe(100f, 33f), new Keyframe(1000f, 125f), new Keyframe(10000f, 500f));
	/// <summary>
	/// Worked with the keys: mass 100 gives 700, so a step is 50 * 100 / 700, about 7.1 per second;
	/// mass 1000 gives 1200, about 4.2.
	/// </summary>
	public AnimationCurve speedCurve = new AnimationCurve(new Keyframe(0f, 500f), new Keyframe(100f, 700f), new Keyframe(1000f, 1200f), new Keyframe(10000f, 2500f)); // a divisor: a step is 50 * direction (|direction| ~100) / speed per second
	/// <summary>
	/// Falls from 5 at mass 0 to 1 at mass 10000.
	/// </summary>
	public AnimationCurve wallForceCurve = new AnimationCurve(new Keyframe(0f, 5f), new Keyframe(10000f, 1f));
	/// <summary>
	/// Mass 10 maps to 10, and mass 10000 maps to 100.
	/// </summary>
	public AnimationCurve zoomCurve = new AnimationCurve(new Keyframe(10f, 10f), new Keyframe(100f, 18f), new Keyframe(1000f, 40f), new Keyframe(10000f, 100f));
	public AnimationCurve botRadarSize = new AnimationCurve(new Keyframe(0.5f, 10f), new Keyframe(5f, 30f), new Keyframe(20f, 60f));
	public AnimationCurve botMassForNewRoom = new AnimationCurve(new Keyframe(0f, 30f), new Keyframe(10f, 60f), new Keyframe(30f, 100f));
	/// <summary>
	/// The keys are the names SupremeAmeba picks from at random for bodyColor in Awake.
	/// </summary>
	public Dictionary<string, Color> colors = new Dictionary<string, Color> {
		{"red", new Color(0.85f, 0.15f, 0.15f)},
		{"green", new Color(0.2f, 0.7f, 0.2f)},
		{"blue", new Color(0.2f, 0.35f, 0.85f)},
		{"yellow", new Color(0.95f, 0.85f, 0.2f)},
		{"orange", new Color(0.95f, 0.55f, 0.1f)},
		{"purple", new Color(0.55f, 0.25f, 0.7f)},
		{"brown", new Color(0.45f, 0.3f, 0.15f)},
		{"black", new Color(0.1f, 0.1f, 0.1f)}
	};

	// start menu
	public float defaultAcidForArmedPlayer = 20f;
	public float defaultMassForArmedPlayer = 50f;
	public float maxMassForArmedPlayer = 500f;
	public float addAcidDoze = 10f;
	public float addMassDoze = 10f;
	public float defaultMassForNotif = 100f;

	// mass match
	public int massMatchDuration = 180;
	public int massMatchAllowToJoin = 60;
	public float massMatchChatPeriod = 10f;
	public float massMatchWorldWidth = 160f;
	public float massMatchWorldHeight = 160f;
	public float finalWorldSqueeze = 50f;
	public int massMatchMassForWinnerFactor = 20;
	public int massMatchMassForLoserFactor = 5;
	public int massMatchAcidForWinnerFactor = 10;
	public int massMatchPersOfAcidWinners = 50;
	/// <summary>
	/// Two entries each, in the same order in teamColor and teamTextColor.
	/// </summary>
	public Color[] teamColor = new Color[] { new Color(0.85f, 0.2f, 0.2f), new Color(0.2f, 0.4f, 0.9f) };
	public Color[] teamTextColor = new Color[] { new Color(1f, 0.4f, 0.4f), new Color(0.4f, 0.6f, 1f) };
}
