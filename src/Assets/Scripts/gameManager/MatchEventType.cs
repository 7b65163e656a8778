/// <summary>
/// Kinds of match event; eating is the only one.
/// </summary>
public enum MatchEventType {
	eatEvent
}
