// Part of the engine stand-in (Unity is absent): Time, Application, Debug, PlayerPrefs, Input, settings.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Time
	{
		public static float timeScale { get; set; } = 1f;
		public static float deltaTime { get { return StandIn.FrameTime * timeScale; } }
		public static float unscaledDeltaTime { get { return StandIn.FrameTime; } }
		public static float time { get { return (float)StandIn.time; } }
		public static float realtimeSinceStartup { get { return (float)StandIn.unscaledTime; } }
		public static int frameCount { get { return StandIn.frameCount; } }
	}

	public static class Application
	{
		public static string persistentDataPath {
			get {
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				// This path comes from GAME_DATA_DIR, or from a "save" folder under the current
				// directory, and the folder is created on every read. Unity instead gives a fixed
				// folder chosen by the platform and the app.
				dir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "save" : dir);
				Directory.CreateDirectory(dir);
				return dir;
			}
		}
		public static int targetFrameRate { get; set; } = -1;
		public static string bundleIdentifier { get; } = "com.example.bubbles";
		public static string version { get; } = "1.0";
		public static void Quit() { StandIn.QuitRequested = true; }
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("WARNING: " + message); }
		public static void LogError(object message) { Console.WriteLine("ERROR: " + message); }
		public static void Break() { }
		public static void DrawLine(Vector3 start, Vector3 end) { }
	}

	public static class PlayerPrefs
	{
		class Store { public Dictionary<string, int> ints = new Dictionary<string, int>(); public Dictionary<string, string> strings = new Dictionary<string, string>(); }
		static Store store;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		static Store Prefs {
			get {
				if (store == null) store = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)) : new Store();
				return store;
			}
		}
		internal static void Drop() { store = null; }

		public static int GetInt(string key, int defaultValue = 0) { return Prefs.ints.TryGetValue(key, out int v) ? v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Prefs.strings.TryGetValue(key, out string v) ? v : defaultValue; }
		/// <summary>
		/// Each set writes the whole store to PlayerPrefs.json at once. Unity keeps the change in
		/// memory until Save is called or the app quits.
		/// </summary>
		public static void SetInt(string key, int value) { Remove(key); Prefs.ints[key] = value; Save(); }
		public static void SetString(string key, string value) { Remove(key); Prefs.strings[key] = value; Save(); }
		public static bool HasKey(string key) { return Prefs.ints.ContainsKey(key) || Prefs.strings.ContainsKey(key); }
		public static void DeleteAll() { store = new Store(); Save(); }
		public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Prefs, Formatting.Indented)); }
		static void Remove(string key) { Prefs.ints.Remove(key); Prefs.strings.Remove(key); }
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
	}

	public static class Input
	{
		static bool down;
		static Vector2 pos;
		static int downFrame = -1, upFrame = -1;

		internal static void Set(Vector2 p, bool d)
		{
			pos = p;
			if (d && !down) downFrame = Time.frameCount;
			if (!d && down) upFrame = Time.frameCount;
			down = d;
		}
		internal static void Clear() { down = false; pos = Vector2.zero; downFrame = upFrame = -1; }

		public static int touchCount { get { return down ? 1 : 0; } }
		/// <summary>
		/// There is only one pointer here. The index is ignored, so any index gives finger 0 at the
		/// current pointer position, while Unity gives a separate touch for each index.
		/// </summary>
		public static Touch GetTouch(int index) { return new Touch { fingerId = 0, position = pos }; }
		public static Vector3 mousePosition { get { return pos; } }
		public static bool GetMouseButton(int button) { return button == 0 && down; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && downFrame == Time.frameCount; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && upFrame == Time.frameCount; }
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawSphere(Vector3 center, float radius) { }
	}

	public static partial class StandIn
	{
		public static void SetPointer(Vector2 screenPosition, bool down) { Input.Set(screenPosition, down); }
	}
}
