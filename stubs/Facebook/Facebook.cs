// Stand-in for the Facebook SDK for Unity 7.x (Facebook.Unity): no sign-in service; one local account, answers on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST, DELETE }
	public enum OGActionType { SEND }

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}
	public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
	public interface IGraphResult : IResult { }
	public interface IAppRequestResult : IResult { }
	public interface IShareResult : IResult { }
	public interface IPayResult : IResult { }
	public interface IAppLinkResult : IResult { string Url { get; } }

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }

		internal AccessToken(string userId, List<string> permissions)
		{
			UserId = userId;
			Permissions = permissions;
			TokenString = "local-" + userId + "-" + string.Join("-", permissions);
		}
	}

	class Result : ILoginResult, IGraphResult, IAppRequestResult, IShareResult, IPayResult, IAppLinkResult
	{
		public string Error { get; set; }
		public IDictionary<string, object> ResultDictionary { get; private set; }
		public string RawResult { get; private set; }
		public bool Cancelled { get; set; }
		public AccessToken AccessToken { get; set; }
		public string Url { get; set; }

		public Result(Dictionary<string, object> raw)
		{
			RawResult = global::MiniJSON.Json.Serialize(raw);
			ResultDictionary = raw;
			Cancelled = raw.ContainsKey("cancelled");
		}

		public static Result Failed(string message, int code)
		{
			Dictionary<string, object> err = new Dictionary<string, object> { { "message", message }, { "type", "OAuthException" }, { "code", code } };
			return new Result(new Dictionary<string, object> { { "error", err } }) { Error = message };
		}

		public static Result UserCancelled()
		{
			return new Result(new Dictionary<string, object> { { "cancelled", true } });
		}

		public override string ToString()
		{
			return RawResult;
		}
	}

	public static class FB
	{
		public const string LocalUserId = "10000000000001";
		public const string LocalFirstName = "Local";
		public const string LocalName = "Local Player";

		public static string AppId { get; private set; }
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }
		static int posts;

		static void Reply<T>(FacebookDelegate<T> callback, Result result, Action before = null) where T : IResult
		{
			Engine.Schedule(() => {
				if (before != null) before();
				if (callback != null) callback((T)(object)result);
			});
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			// The app id is fixed here and onHideUnity and authResponse are ignored, while the SDK
			// reads its app id from the project's Facebook settings and calls onHideUnity when its
			// own overlays show or hide.
			Engine.Schedule(() => {
				AppId = "100000000000000";
				IsInitialized = true;
				if (onInitComplete != null) onInitComplete();
			});
		}

		// The local account accepts every permission asked (comma lists too); a read login grants no publish_* ones.
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn(permissions, callback, false);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn(permissions, callback, true);
		}

		static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback, bool publish)
		{
			List<string> granted = new List<string> { "public_profile" };
			if (IsLoggedIn) granted = AccessToken.CurrentAccessToken.Permissions.ToList();
			foreach (string p in permissions ?? new string[0])
				foreach (string s in (p ?? "").Split(','))
					if (s.Trim() != "" && (publish || !s.Trim().StartsWith("publish_")) && !granted.Contains(s.Trim())) granted.Add(s.Trim());
			// Login succeeds with no dialog and is never cancelled and never fails, unlike the
			// SDK, where the player may decline.
			AccessToken token = new AccessToken(LocalUserId, granted);
			Result r = new Result(new Dictionary<string, object> {
				{ "user_id", LocalUserId }, { "access_token", token.TokenString }, { "granted_permissions", granted } }) { AccessToken = token };
			Reply(callback, r, () => AccessToken.CurrentAccessToken = token);
		}

		// Test hook (also in the SDK): forget the signed-in account.
		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			// formData is ignored, while the SDK sends it with the request; every answer comes
			// from Graph below, not from any service.
			Reply(callback, Graph(query, method));
		}

		static Result Graph(string query, HttpMethod method)
		{
			AccessToken t = AccessToken.CurrentAccessToken;
			if (t == null) return Result.Failed("An active access token must be used to query information about the current user.", 2500);
			string[] q = query.Split(new char[] { '?' }, 2);
			string[] path = q[0].Trim('/').Split('/');
			string edge = path.Length > 1 ? path[1] : null;
			if ((path[0] != t.UserId && path[0] != "me") || path.Length > 2 || (method == HttpMethod.DELETE))
				return Result.Failed("Unsupported " + method.ToString().ToLower() + " request. Object with ID '" + q[0].Trim('/') + "' does not exist.", 100);
			if (method == HttpMethod.POST && (edge == null || !t.Permissions.Contains("publish_actions")))
				return Result.Failed("(#200) Requires extended permission: publish_actions", 200);
			if (method == HttpMethod.POST)
				return new Result(new Dictionary<string, object> { { "id", t.UserId + "_" + (++posts) } }); // a story on the account's own edge
			Dictionary<string, object> d = new Dictionary<string, object>();
			if (edge == "permissions")
				d["data"] = t.Permissions.Select(p => (object)new Dictionary<string, object> { { "permission", p }, { "status", "granted" } }).ToList();
			else if (edge == "friends" || edge == "apprequests")
				d["data"] = new List<object>();
			else if (edge != null)
				return Result.Failed("(#100) Unknown path components: /" + edge, 2500);
			else
				foreach (string f in Fields(q.Length > 1 ? q[1] : ""))
				{
					if (f == "id") d[f] = t.UserId;
					else if (f == "first_name") d[f] = LocalFirstName;
					else if (f == "name") d[f] = LocalName;
					else if (f == "friends" || f == "invitable_friends") d[f] = new Dictionary<string, object> { { "data", new List<object>() } };
					else return Result.Failed("(#100) Tried accessing nonexisting field (" + f + ")", 100);
				}
			return new Result(d);
		}

		// Top-level names of the "fields" parameter: "friends.fields(a,b),id" -> friends, id. Default: id, name.
		static List<string> Fields(string queryString)
		{
			List<string> names = new List<string>();
			foreach (string kv in queryString.Split('&'))
			{
				if (!kv.StartsWith("fields=")) continue;
				int depth = 0, start = 0;
				string v = Uri.UnescapeDataString(kv.Substring(7)) + ",";
				for (int i = 0; i < v.Length; i++)
				{
					if (v[i] == '(' || v[i] == '{') depth++;
					else if (v[i] == ')' || v[i] == '}') depth--;
					else if (v[i] == ',' && depth == 0)
					{
						string name = v.Substring(start, i - start).Split('.', '(', '{')[0].Trim();
						if (name != "") names.Add(name);
						start = i + 1;
					}
				}
			}
			return names.Count > 0 ? names : new List<string> { "id", "name" };
		}

		// Request dialogs: the player closes them.
		public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			Reply(callback, Result.UserCancelled());
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			Reply(callback, Result.UserCancelled());
		}

		/// <summary>
		/// No share dialog opens and every share ends as cancelled, while the SDK lets the player
		/// post.
		/// </summary>
		public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
		{
			Reply(callback, Result.UserCancelled());
		}

		// The game was not opened from an app link.
		public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
		{
			Reply(callback, new Result(new Dictionary<string, object>()));
		}

		public static class Canvas
		{
			// No payment service: the order is cancelled, nothing is paid.
			public static void Pay(string product, string action = "purchaseitem", int quantity = 1, int? quantityMin = null, int? quantityMax = null, string requestId = null, string pricepointId = null, string testCurrency = null, FacebookDelegate<IPayResult> callback = null)
			{
				Result r = new Result(new Dictionary<string, object> { { "error_code", 1383010 }, { "error_message", "User canceled the order" } });
				r.Cancelled = true;
				Reply(callback, r);
			}
		}
	}
}

namespace Facebook.MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			return global::MiniJSON.Json.Deserialize(json);
		}

		public static string Serialize(object obj)
		{
			return global::MiniJSON.Json.Serialize(obj);
		}
	}
}
