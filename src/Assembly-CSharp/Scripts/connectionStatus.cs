/// <summary>
/// Stages of the network connection, from start through room join to disconnect.
/// </summary>
public enum connectionStatus
{
		Init,
		Connecting,
		Connected,
		JoinedLobby,
		InvitingFriends,
		SelectingRoom,
		SelectedRoom,
		JoinedRoom,
		Disconnected
}
