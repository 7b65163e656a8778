/*
 * Static bounds of the field, centred on the origin, and the room's population counters.
 * SetWorldSize rewrites the bounds, and RecountPopulation rebuilds the food, bot and player counts
 * from a list of items.
 */
using System.Collections.Generic;

// Bounds of the playing field and the population counters of the room
public class World {

	public static float minX = -100f;
	public static float maxX = 100f;
	public static float minY = -100f;
	public static float maxY = 100f;

	public static int FoodTotal;
	public static int FoodOwn;
	public static int BotsTotal;
	public static int BotsOwn;
	public static int playersTotal;

	// written by PhotonManager
	public static int ClientTotal;
	public static int ServerTotal;
	public static float genPartPers;

	public static void SetWorldSize(float width, float height) {
		// A 200 by 200 world gives x and y from -100 to 100.
		maxX = width / 2;
		minX = -maxX;
		maxY = height / 2;
		minY = -maxY;
	}

	public static void RecountPopulation(List<Item> items) {
		int food = 0, foodOwn = 0, bots = 0, botsOwn = 0, players = 0;
		foreach (Item item in items) {
			if (item == null) {
				continue;
			}
			if (item is Food) {
				food++;
				if (item.IsMaster()) {
					foodOwn++;
				}
			} else if (item is SupremeAmeba && ((SupremeAmeba)item).HostAmeba == null) {
				// Only cluster hosts (HostAmeba null) are counted, so a split insect counts once;
				// the Own counters take items whose IsMaster() is true here.
				if (item is BotManager) {
					bots++;
					if (item.IsMaster()) {
						botsOwn++;
					}
				} else if (item is Player) {
					players++;
				}
			}
		}
		FoodTotal = food;
		FoodOwn = foodOwn;
		BotsTotal = bots;
		BotsOwn = botsOwn;
		playersTotal = players;
	}
}
