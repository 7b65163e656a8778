/*
 * Caps on mass and acid per insect, kept in a static table keyed by InsectType. SupremeAmeba reads
 * maxMass to compute massOver.
 */
using System.Collections.Generic;

// How much mass and acid each insect can carry
public class InsectLimits {

	public float maxMass;
	public float maxAcid;

	/// <summary>
	/// One entry per InsectType member; a type missing here leaves TryGetValue with null.
	/// </summary>
	public static Dictionary<InsectType, InsectLimits> limits = new Dictionary<InsectType, InsectLimits> {
		{InsectType.ameba, new InsectLimits {maxMass = 500, maxAcid = 50}},
		{InsectType.greenMonster, new InsectLimits {maxMass = 600, maxAcid = 60}},
		{InsectType.houseSpider, new InsectLimits {maxMass = 800, maxAcid = 100}},
		{InsectType.mouseSpider, new InsectLimits {maxMass = 1000, maxAcid = 150}},
		{InsectType.steatodaSpider, new InsectLimits {maxMass = 1500, maxAcid = 200}}
	};
}
