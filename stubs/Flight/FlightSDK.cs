// Stand-in for the Flight game-backend SDK: login, cloud metadata, event log and query, kept as
// JSON files in <persistentDataPath>/flight/ so a later start sees what an earlier one saved.
// Callbacks are called at once. A Facebook login from an anonymous session links that session's events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Flight.Utils
{
	public class Response
	{
		public int status;
		public string message;
	}
}

namespace Flight
{
	public enum SDKState { Uninitialized, Initialized, Ready }

	public class FlightResponse
	{
		/// <summary>Null when the request succeeded.</summary>
		public string Error;
		public string RawResult;

		public FlightResponse(Utils.Response r)
		{
			RawResult = r.message;
			Error = r.status == 200 ? null : r.message;
		}
	}

	public static class FlightSDK
	{
		public static SDKState State { get; private set; }
		public static bool IsReady { get { return State == SDKState.Ready; } }

		// Under the data folder as it is now (each test has its own).
		private static string dir
		{
			get
			{
				string d = Path.Combine(Application.persistentDataPath, "flight");
				Directory.CreateDirectory(d);
				return d;
			}
		}
		private static string playerId;
		private static string fbId = string.Empty;

		public static void Init(bool debug)
		{
			State = SDKState.Initialized;
			Debug.Log("Flight: initialized at " + dir);
		}

		private static FlightResponse Ok(object result)
		{
			return new FlightResponse(new Utils.Response { status = 200, message = JsonConvert.SerializeObject(result) });
		}

		private static FlightResponse Fail(string message)
		{
			return new FlightResponse(new Utils.Response { status = 400, message = message });
		}

		public static void CheckVersion(Action<FlightResponse, bool> callback)
		{
			if (callback != null)
				callback(Ok(new { upToDate = true }), true);
		}

		public static void LoginWithFB(string fbUserId, object options, Action<FlightResponse, bool> callback)
		{
			string previous = playerId;
			bool wasAnonymous = previous != null && User.IsAnonymous;
			Login("fb-" + fbUserId, fbUserId);
			if (wasAnonymous)
				Event.Link(previous);
			if (callback != null)
				callback(Ok(new { player = playerId }), previous != playerId);
		}

		/// <summary>The anonymous player id is made once and kept in the folder.</summary>
		public static void LoginAnon(Action<FlightResponse> callback)
		{
			string file = Path.Combine(dir, "anon.txt");
			if (!File.Exists(file))
				File.WriteAllText(file, "anon-" + Guid.NewGuid().ToString("N"));
			Login(File.ReadAllText(file), string.Empty);
			if (callback != null)
				callback(Ok(new { player = playerId }));
		}

		private static void Login(string id, string facebookId)
		{
			playerId = id;
			fbId = facebookId;
			State = SDKState.Ready;
			Debug.Log("Flight: logged in as " + playerId);
		}

		public static void Logout()
		{
			playerId = null;
			fbId = string.Empty;
			if (State == SDKState.Ready)
				State = SDKState.Initialized;
			Debug.Log("Flight: logged out");
		}

		public static class User
		{
			public static bool IsAnonymous { get { return string.IsNullOrEmpty(fbId); } }
		}

		public static class Player
		{
			private static string MetadataPath { get { return Path.Combine(dir, "player-" + playerId + ".json"); } }

			private static Dictionary<string, object> Read()
			{
				if (!File.Exists(MetadataPath))
					return new Dictionary<string, object>();
				return (Dictionary<string, object>)ReadJson(MetadataPath);
			}

			public static void SetMetadata<T>(string key, T value, Action<FlightResponse> callback)
			{
				if (!IsReady) { if (callback != null) callback(Fail("not logged in")); return; }
				Dictionary<string, object> data = Read();
				data[key] = value;
				File.WriteAllText(MetadataPath, JsonConvert.SerializeObject(data));
				if (callback != null)
					callback(Ok(new { key = key }));
			}

			public static void GetMetadata(Action<FlightResponse, Dictionary<string, object>> callback)
			{
				if (!IsReady) { callback(Fail("not logged in"), null); return; }
				Dictionary<string, object> data = Read();
				callback(Ok(data), data);
			}
		}

		public static class Event
		{
			private static string LogPath { get { return Path.Combine(dir, "events.json"); } }

			private static List<object> ReadAll()
			{
				if (!File.Exists(LogPath))
					return new List<object>();
				return (List<object>)ReadJson(LogPath);
			}

			/// <summary>Appends {event, player, fbuserid, time, data} to the event log.</summary>
			public static void Log(string eventName, IDictionary data, Action<FlightResponse> callback)
			{
				if (!IsReady) { if (callback != null) callback(Fail("not logged in")); return; }
				List<object> all = ReadAll();
				all.Add(new Dictionary<string, object> {
					{ "event", eventName }, { "player", playerId }, { "fbuserid", fbId },
					{ "time", DateTime.UtcNow.ToString("o") }, { "data", data } });
				File.WriteAllText(LogPath, JsonConvert.SerializeObject(all));
				if (callback != null)
					callback(Ok(new { logged = eventName }));
			}

			/// <summary>A Facebook login from an anonymous session links it: its events become the Facebook player's.</summary>
			internal static void Link(string anonId)
			{
				List<object> all = ReadAll();
				foreach (Dictionary<string, object> e in all.Where(e => (string)((IDictionary)e)["player"] == anonId))
				{
					e["player"] = playerId;
					e["fbuserid"] = fbId;
				}
				File.WriteAllText(LogPath, JsonConvert.SerializeObject(all));
			}

			/// <summary>
			/// Entries of eventName, oldest first. csvFilter is a header naming the field then the
			/// values to keep ("fbuserid,111,222"); empty keeps all. latestPerUser keeps each
			/// user's newest entry only; withData keeps the "data" field of each entry.
			/// </summary>
			public static void Query(string eventName, bool latestPerUser, bool withData, string csvFilter, Action<FlightResponse, List<object>> callback)
			{
				if (!IsReady) { callback(Fail("not logged in"), null); return; }
				string[] filter = string.IsNullOrEmpty(csvFilter) ? null : csvFilter.Split(',', '\n');
				List<object> results = new List<object>();
				foreach (Dictionary<string, object> e in ReadAll())
				{
					if ((string)e["event"] != eventName)
						continue;
					if (filter != null && !filter.Skip(1).Contains(Convert.ToString(e[filter[0]])))
						continue;
					if (latestPerUser)
						results.RemoveAll(r => (string)((IDictionary)r)["player"] == (string)e["player"]);
					if (!withData)
						e.Remove("data");
					results.Add(e);
				}
				callback(Ok(results), results);
			}
		}

		/// <summary>Reads a JSON file; text that looks like a date stays text.</summary>
		private static object ReadJson(string path)
		{
			using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(path))) { DateParseHandling = DateParseHandling.None })
				return Plain(JToken.ReadFrom(reader));
		}

		/// <summary>JSON as plain objects: objects as Dictionary, arrays as List, whole numbers as int where they fit.</summary>
		private static object Plain(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
				case JTokenType.Array:
					return token.Select(Plain).ToList();
				case JTokenType.Integer:
					long l = (long)token;
					return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
				case JTokenType.Null:
					return null;
				default:
					return ((JValue)token).Value;
			}
		}
	}
}
