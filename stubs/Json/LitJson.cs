// Stand-in for LitJson: JsonMapper.ToJson (public fields and properties of plain objects), via the MiniJSON stand-in's writer.
namespace LitJson
{
	public static class JsonMapper
	{
		public static string ToJson(object obj)
		{
			return MiniJSON.Json.Write(obj, true);
		}
	}

	// Only named by the game's copy of LitJson's OrderedDictionaryEnumerator; no member of it is used.
	public class JsonData
	{
	}
}
