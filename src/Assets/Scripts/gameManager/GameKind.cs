/// <summary>
/// The two game modes: a long-running open room or a mass match.
/// </summary>
public enum GameKind {
	simpleLongRun,
	massMatch
}
