// Stand-in for SimpleJSON: the game only imports the namespace; JSON.Parse gives the MiniJSON object model.
namespace SimpleJSON
{
	public static class JSON
	{
		public static object Parse(string aJSON)
		{
			return MiniJSON.Json.Deserialize(aJSON);
		}
	}
}
