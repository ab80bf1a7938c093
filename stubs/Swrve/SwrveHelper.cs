// Stand-in for the Swrve analytics / remote-config SDK wrapper: events are logged and kept,
// resource attributes come from stubs/Swrve/resources.json (copied to the output), else the caller's default;
// the in-app messages of stubs/Swrve/messages.json go to the message listener when it is set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Swrve.Messaging;
using UnityEngine;

namespace Torrobex.Game
{
	public class SwrveHelper
	{
		public class Event
		{
			public string name;
			public Dictionary<string, string> payload;
		}

		public static SwrveHelper Instance { get; } = new SwrveHelper();

		public bool IsReady { get; private set; }

		/// <summary>Every event sent this run, oldest first.</summary>
		public readonly List<Event> events = new List<Event>();

		public int levelsStartedPlusReplays;
		public int levelsFinishedPlusReplays;
		public int gemsPurchases;
		public int gemsSpent;
		public int gemsCollected;
		public int boxLevels;

		private Dictionary<string, Dictionary<string, string>> resources;
		private List<SwrveMessageFormat> messages;

		private SwrveHelper()
		{
			string path = Path.Combine(AppContext.BaseDirectory, "stubs", "Swrve", "resources.json");
			resources = File.Exists(path)
				? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path))
				: new Dictionary<string, Dictionary<string, string>>();
			path = Path.Combine(AppContext.BaseDirectory, "stubs", "Swrve", "messages.json");
			messages = File.Exists(path)
				? JsonConvert.DeserializeObject<List<SwrveMessageFormat>>(File.ReadAllText(path))
				: new List<SwrveMessageFormat>();
			IsReady = true;
		}

		public void NamedEvent(string name, Dictionary<string, string> payload = null)
		{
			Debug.Log("Swrve event " + name + (payload == null ? "" : " " + JsonConvert.SerializeObject(payload)));
			events.Add(new Event { name = name, payload = payload == null ? null : new Dictionary<string, string>(payload) });
		}

		/// <summary>Sends the event once per name, kept across starts in PlayerPrefs.</summary>
		public void NamedEventTriggerOnce(string name)
		{
			string key = "SwrveOnce." + name;
			if (PlayerPrefs.GetInt(key, 0) == 1)
				return;
			PlayerPrefs.SetInt(key, 1);
			PlayerPrefs.Save();
			NamedEvent(name);
		}

		public void Purchase(string itemId, string currency, int cost, int quantity)
		{
			NamedEvent("purchase", new Dictionary<string, string> {
				{ "item", itemId }, { "currency", currency },
				{ "cost", cost.ToString() }, { "quantity", quantity.ToString() } });
		}

		/// <summary>Delivers each configured in-app message to the listener, as at a session start.</summary>
		public void SetMessageListener(Action<SwrveMessageFormat> listener)
		{
			foreach (SwrveMessageFormat message in messages)
			{
				Debug.Log("Swrve message " + JsonConvert.SerializeObject(message));
				listener(message);
			}
		}

		public T GetResourceAttribute<T>(string resourceUid, string attr, T defaultValue = default(T))
		{
			Dictionary<string, string> res;
			string value;
			if (!resources.TryGetValue(resourceUid, out res) || !res.TryGetValue(attr, out value))
				return defaultValue;
			return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
		}

		public void TryUserUpdateLocation()
		{
			NamedEvent("user.location", new Dictionary<string, string> { { "timezone", TimeZoneInfo.Local.Id } });
		}
	}
}
