/// <summary>
/// Kinds of insect body, used as keys of InsectLimits.limits and for the body prefab lookup.
/// </summary>
public enum InsectType {
	ameba,
	greenMonster,
	houseSpider,
	mouseSpider,
	steatodaSpider
}
