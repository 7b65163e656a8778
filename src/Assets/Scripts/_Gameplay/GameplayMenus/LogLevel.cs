// significance levels of the Logger (see SESSION): 1 is the highest
public enum LogLevel {
	/// <summary>
	/// Callers pass it as an int, so the number itself is what the Logger gets.
	/// </summary>
	error = 1
}
