// Stand-in for the game's backend ("backbone"): a loopback HTTP server that answers from a replies file.
// Request (as BackboneService posts it, unencrypted): a JSON object {"actions":[{"actionId":"..","data":"<json string>"},..], ..ids}.
// Answer: one JSON object. For each action, the keys that the replies file gives for its actionId, else {actionId: {}}.
// The replies file is named by SPIDERBITES_REPLIES: {"askForConfig": {"askForConfig": {"isBonusReady": true}, "loadPlayer": {..}}, ..};
// it is read again for each request, so tests may change it.
// It is the store of record for Kongregate purchases and answers as billing does: never kongregatePurchasedItems from
// the replies file; only a test's QueuePurchasedItem puts items into the next answer, once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

public static class BackboneServer
{
	public static readonly List<string> Received = new List<string>(); // action ids, in arrival order (lock it to read)
	public static readonly List<string> Bodies = new List<string>();   // request bodies, in arrival order
	static HttpListener listener;
	static readonly JsonArray purchased = new JsonArray();

	// Test hook: a paid Kongregate item, handed out in the next answer only.
	public static void QueuePurchasedItem(string identifier, string id)
	{
		lock (Received) purchased.Add(new JsonObject { ["identifier"] = identifier, ["id"] = id });
	}

	// Listens on http://127.0.0.1:port/ (a free port when 0); returns that base URL.
	public static string Start(int port = 0)
	{
		Stop();
		if (port == 0)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		string url = "http://127.0.0.1:" + port + "/";
		HttpListener l = new HttpListener();
		l.Prefixes.Add(url);
		l.Start();
		listener = l;
		new Thread(() => Serve(l)) { IsBackground = true, Name = "backbone" }.Start();
		return url;
	}

	public static void Stop()
	{
		if (listener != null) listener.Close();
		listener = null;
	}

	static void Serve(HttpListener l)
	{
		while (true)
		{
			HttpListenerContext c;
			try { c = l.GetContext(); }
			catch (Exception) { return; } // closed
			try
			{
				string body;
				using (StreamReader r = new StreamReader(c.Request.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
				byte[] answer = Encoding.UTF8.GetBytes(Answer(body));
				c.Response.ContentType = "application/json";
				c.Response.AddHeader("Access-Control-Allow-Origin", "*");
				c.Response.OutputStream.Write(answer, 0, answer.Length);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("backbone stand-in: " + e.Message);
				c.Response.StatusCode = 500;
			}
			c.Response.Close();
		}
	}

	public static string Answer(string body)
	{
		JsonObject replies = null;
		string file = Environment.GetEnvironmentVariable("SPIDERBITES_REPLIES");
		if (!string.IsNullOrEmpty(file) && File.Exists(file)) replies = JsonNode.Parse(File.ReadAllText(file)) as JsonObject;
		JsonObject answer = new JsonObject();
		List<string> ids = ActionIds(body);
		lock (Received)
		{
			Bodies.Add(body);
			Received.AddRange(ids);
			if (purchased.Count > 0) answer["kongregatePurchasedItems"] = purchased.DeepClone();
			purchased.Clear();
		}
		foreach (string id in ids)
		{
			JsonObject keys = replies == null ? null : replies[id] as JsonObject;
			if (keys == null) answer[id] = new JsonObject();
			else foreach (KeyValuePair<string, JsonNode> kv in keys)
				if (kv.Key != "kongregatePurchasedItems") answer[kv.Key] = kv.Value == null ? null : kv.Value.DeepClone();
		}
		return answer.ToJsonString();
	}

	static List<string> ActionIds(string body)
	{
		JsonObject request = Parse(body) as JsonObject;
		JsonArray actions = request == null ? null : request["actions"] as JsonArray;
		List<string> ids = new List<string>();
		if (actions != null)
			foreach (JsonNode a in actions)
				if (a is JsonObject && a["actionId"] != null) ids.Add(a["actionId"].GetValue<string>());
		return ids;
	}

	static JsonNode Parse(string text)
	{
		try { return JsonNode.Parse(text); }
		catch (JsonException) { return null; }
	}
}
