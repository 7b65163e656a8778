// Stand-in for Photon PUN (ExitGames.Client.Photon): the client library's Hashtable, DebugLevel and PhotonPeer.
using System.Collections.Generic;

namespace ExitGames.Client.Photon {
	// Photon's Hashtable: a missing key reads as null.
	public class Hashtable : Dictionary<object, object> {
		public new object this[object key] {
			get { object value; return TryGetValue(key, out value) ? value : null; }
			set { base[key] = value; }
		}
	}

	public enum DebugLevel { OFF = 0, ERROR = 1, WARNING = 2, INFO = 3, ALL = 5 }

	public class PhotonPeer {
		public DebugLevel DebugOut { get; set; }
	}
}
