// Stand-in for FBUtil (the "Util" helper of Facebook's Friend Smash sample): picture URL helpers.
using System.Collections.Generic;

public static class FBUtil
{
	public static string GetPictureURL(string facebookID, int? width = null, int? height = null, string type = null)
	{
		string query = "";
		if (width != null) query += "&width=" + width;
		if (height != null) query += "&height=" + height;
		if (type != null) query += "&type=" + type;
		return "/" + facebookID + "/picture?g" + query + "&redirect=false";
	}

	public static string DeserializePictureURLObject(object pictureObj)
	{
		Dictionary<string, object> data = (Dictionary<string, object>)((Dictionary<string, object>)pictureObj)["data"];
		return (string)data["url"];
	}
}
