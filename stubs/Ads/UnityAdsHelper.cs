// Stand-in for the Unity Ads 1.x sample helper (UnityAdsHelper): no ad network; an ad is always ready and is watched
// to the end on the next frame. SPIDERBITES_ADS_NOFILL=1 makes it have no ad to show (no fill).
using System;
using UnityEngine;

public static class UnityAdsHelper
{
	public static Action onFinished;
	public static Action onSkipped;
	public static Action onFailed;

	public static bool IsReady(string zoneID = null)
	{
		return Environment.GetEnvironmentVariable("SPIDERBITES_ADS_NOFILL") != "1";
	}

	// The handlers are read when the ad ends, so callers may set them after ShowAd (as EarnByWatchDialog does).
	public static void ShowAd(string zoneID = null, bool pauseGameDuringAd = true)
	{
		bool ready = IsReady(zoneID);
		Debug.Log(ready ? "Ad shown (zone " + zoneID + ") and watched to the end" : "No ad to show (zone " + zoneID + ")");
		Engine.Schedule(() => {
			Action done = ready ? onFinished : onFailed;
			if (done != null) done();
		});
	}
}
