/*
 * Builds a per-call snapshot of what a bot senses around its host, sorting active items into
 * eatable targets, threats and walls. Acid containers, amoebas and gifts count only within a
 * radius taken from the botRadarSize curve at the host's radius, and each is classed by size
 * against the host. Acid and walls are listed without a distance check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RadarManager : MonoBehaviour
{
		bool isEnabled = false;

		List<Item> eatable = new List<Item> ();
		List<Item> anemies = new List<Item> ();
		List<Wall> walls = new List<Wall> ();

		/// <summary>
		/// The returned RadarData shares this manager's lists, so the next call clears and refills
		/// what an earlier result holds.
		/// </summary>
		public RadarData GetRadarData (Ameba host)
		{
				refreshRadarData (host);
				return new RadarData () {
						eatable = eatable, 
						anemies = anemies, 
						walls = walls
				};
		}

		void refreshRadarData (Ameba host)
		{
				eatable.Clear ();
				anemies.Clear ();
				walls.Clear ();

				var curBotRadarSize = App.param.botRadarSize.Evaluate (host.GetRadius ());

				isEnabled = true;
				Vector3 mypos = base.gameObject.transform.position;

				var itms = SESSION.gameManager.GetActiveItems ();

				// Each item is tested as acid container, amoeba, gift, acid and then wall. The
				// first type found and not already listed decides its handling.
				foreach (var itm in itms) {
						if (itm == this || itm == null) {
								continue;
						}

						var ac = itm.GetComponentAcidContainer ();
						if (ac != null && !eatable.Contains (ac)) {
								if (Vector3.Distance (ac.transformObject.position, mypos) <= curBotRadarSize) { // Is within visible range
										if (ac.IsSmallerThen (host)) {
												eatable.Add (ac);
										}
								}
						} else {
								var am = itm.GetComponentAmeba ();
								if (am != null && !eatable.Contains (am)) {
										if (Vector3.Distance (am.transformObject.position, mypos) <= curBotRadarSize) { // is within visible range
												// An amoeba or gift that is neither smaller nor
												// larger than the host is not listed.
												if (am.IsSmallerThen (host)) {
														eatable.Add (am);
												} else if (am.IsLargerThen (host)) {
														anemies.Add (am);
												}
										}
								} else {
										var gf = itm.GetComponentGift ();
										if (gf != null && !eatable.Contains (gf)) {
												if (Vector3.Distance (gf.transformObject.position, mypos) <= curBotRadarSize) { // is within visible range
														if (gf.IsSmallerThen (host)) {
																eatable.Add (gf);
														} else if (gf.IsLargerThen (host)) {
																anemies.Add (gf);
														}
												}
										} else {
												var ad = itm.GetComponentAcid ();
												if (ad != null && !anemies.Contains (ad)) {
														anemies.Add (ad);
												} else {
														var wa = itm.GetComponentWall ();
														if (wa != null && !walls.Contains (wa)) {
																walls.Add (wa);
														}
												}
										}
								}
						}
				}
		}
}
