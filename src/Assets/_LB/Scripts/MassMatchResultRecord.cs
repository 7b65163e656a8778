/// <summary>
/// Holds one participant's row on the end-of-match leaderboard. Because it is a class, every holder
/// shares and can change the same instance.
/// </summary>
public class MassMatchResultRecord {
	public bool isPlayer;
	public NetworkServiceType network;
	public bool isAddMe;
	public string uid;
	public string tid;
	public string alias;
	public int teamId;
	public int score;	
}
