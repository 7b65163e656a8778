// missions in the order they are played; gates7 is a new player's first one
public enum MissionType {
	/// <summary>
	/// MissionList keeps its own order; these enum values are not used to order missions.
	/// </summary>
	gates7,
	food10,
	amebas1,
	food50,
	gates3
}
