// Stand-in for SimpleJSON: the game only imports the namespace.
namespace SimpleJSON
{
	public static class JSON
	{
	}
}
