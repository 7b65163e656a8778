// significance levels of the Logger (see SESSION): 1 is the highest
public enum DebugLevels {
	FOR_DEVELOPMENT = 5
}
