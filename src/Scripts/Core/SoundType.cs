/// <summary>
/// Names the sound clips, one value each, in alphabetical order.
/// </summary>
public enum SoundType {
	beep_simple,
	buttonClick,
	click_soft,
	eatingChomp1,
	eatingSwallow,
	explosion,
	gulp1,
	gulp_big,
	match_over,
	take_off
}
