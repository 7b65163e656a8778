/// <summary>
/// JSON-serializable pair of an action id and its data string.
/// </summary>
public class PostPackData
{
		#region JSON serializable fields
		public string actionId;
		public string data;
		#endregion
}
