/*
 * JSON-serializable radar snapshot of eatable items, threats and walls.
 */
using System.Collections.Generic;


public class RadarData
{
		#region JSON serializable fields
		public List<Item> eatable;
		public List<Item> anemies;
		public List<Wall> walls;
		#endregion
}
