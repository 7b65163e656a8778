/*
 * Holds process-wide state as static fields: references to the scene managers, which register
 * themselves here when they wake, along with mode flags, player attributes and view settings. Any
 * script reads these fields without a lookup, so a manager field stays null until its component
 * has run Awake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SESSION
{
		#region Last session

		public static GameManager gameManager;
		public static MenuManager menuManager;
		public static ResourceReferral resourceReferral;
		public static Valuables vi;
		public static StorageManager sm;
		public static World world;
		public static BackboneService backboneService;
		public static CommunicationManager communicationManager;
		public static PhotonManager photonManager;
		public static SoundManager soundManager;
		public static GatesSupervisor gatesSupervisor;
		public static DeathmatchSupervisor deathmatchSupervisor;
		public static MatchManager matchManager;
		public static TeamManager teamManager;

		// Debug
		public static bool isDebug = false;

		public static bool isNewPlayer = false;
		public static INetworkService NetworkService = null;

		// Bootcamp
		public static bool isBootcamp = false;

		// Offline Mode 
		public static bool offlineMode = false;

		// 1 - high significance (error)
		// 2 - significance (warning)
		// 3 - not significance (default)
		// 4 - low significance
		// 5 - details
		public static int logSignificance = 0;
		public static int errorlogSignificance = 0;
		public static bool isAdmin = false;
		// platform
		public static bool isMobile = true;

		// Reporting host status
		public static bool isReportingHost = true;
		/// <summary>
		/// PhotonManager counts this in one-second waits, so 5 means a room stat report about every
		/// five seconds while hosting.
		/// </summary>
		public static int reportingPeriod = 5;

		// Set when the external configuration is received
		public static bool isGameConfigReceived = false;

		// Free communication on/off
		public static bool isCommunicationOnHold = false;

		// notified about new app version, but not installed
		public static bool isNotifiedAboutNewAppVersion = false;

		/// <summary>
		/// Passed to Photon's ConnectUsingSettings, which groups players by this version string.
		/// </summary>
		public static string appVersion;

		public static bool isClientApp;
		public static bool isServerApp;
		public static DateTime gameStartTime;
		public static bool isWebGL = false;
		public static bool isFBCanvas = false;

		public static bool isKongregate = false;

		// Query reporting facility enables
		public static bool isQueryReporting = false;

		#endregion

		#region New Session

		public static bool isInitialRequestSent = false;
		public static bool isBonusReady = false;
		/// <summary>
		/// Empty until a bonus code is set.
		/// </summary>
		public static string bonusCode = string.Empty;

		// protocol
		public static string protocol = "https://";

		// Possible player's attributes
		public static string uid = "0";
		public static string first_name = string.Empty;
		public static string alias = string.Empty;
		public static string usingAlias = string.Empty;

		// Possible friends in the game
		public static List<FriendsData> friendsData = new List<FriendsData> ();
		public static List<FriendsData> AllFriendsData = new List<FriendsData> ();

		public static int gameMaxScore = 0;

		public static MissionStone currentMission = null;

		// zooms
		public static float zoom = 1.0f;
		public static float deviceZoom = 1.0f;
		public static float customZoom = 1.0f;

		public static bool nochat = false;
		public static bool noalias = false;

		/// <summary>
		/// MinValue makes any real timestamp later than this initial one.
		/// </summary>
		public static DateTime lastAdUncheck = DateTime.MinValue;
		#endregion

}
