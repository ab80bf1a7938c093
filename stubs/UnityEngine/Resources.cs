// Part of the engine stand-in (Unity is absent): Resources (JSON ScriptableObjects, generated prefabs, blank art).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			Type t = systemTypeInstance;
			string last = path.Substring(path.LastIndexOf('/') + 1);
			if (t == typeof(Object)) {
				Type named = StandIn.FindType(last);
				if (named != null && typeof(ScriptableObject).IsAssignableFrom(named)) t = named;
				else if (named != null && typeof(Component).IsAssignableFrom(named)) t = typeof(GameObject);
				else if (File.Exists(Path.Combine(StandIn.ResourcesDir, path + ".txt")) || File.Exists(Path.Combine(StandIn.ResourcesDir, path + ".json"))) t = typeof(TextAsset);
				else return null;
			}
			if (StandIn.resources.TryGetValue(path, out Object cached) && cached && t.IsInstanceOfType(cached)) return cached;
			Object o;
			// Where Unity returns null for a missing asset, a GameObject or component request here
			// always gets a prefab built from the path's last segment, and other concrete Object
			// types get a blank placeholder.
			if (t == typeof(GameObject)) o = StandIn.MakePrefab(last);
			else if (typeof(Component).IsAssignableFrom(t)) o = StandIn.MakePrefab(last).GetComponent(t);
			else if (typeof(ScriptableObject).IsAssignableFrom(t)) {
				string file = Path.Combine(StandIn.ResourcesDir, path + ".json");
				if (!File.Exists(file) || t.IsAbstract) return null;
				o = (Object)Activator.CreateInstance(t, true);
				StandIn.Populate(File.ReadAllText(file), o);
				o.name = last;
			}
			else if (t == typeof(TextAsset)) {
				string file = new[] { ".txt", ".json", ".bytes", "" }.Select(e => Path.Combine(StandIn.ResourcesDir, path + e)).FirstOrDefault(File.Exists);
				// A missing text file gives an empty TextAsset rather than the null Unity would
				// return.
				o = new TextAsset(file == null ? "" : File.ReadAllText(file)) { name = last };
			}
			else if (t.IsAbstract) return null;
			else o = StandIn.Placeholder(t, last);
			if (o != null) StandIn.resources[path] = o;
			return o;
		}

		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest { path = path, type = type }; }
	}

	public static partial class StandIn
	{
		internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

		// A prefab asset named after the path's last part, carrying the MonoBehaviour of that name if one exists.
		internal static GameObject MakePrefab(string name)
		{
			if (prefabs.TryGetValue(name, out GameObject go) && go) return go;
			assetMode++;
			try {
				go = new GameObject(name);
				Type t = FindType(name);
				Component main = t != null && typeof(MonoBehaviour).IsAssignableFrom(t) ? go.AddComponent(t, false) : null;
				ApplyContent(LoadJsonObject("Prefabs/" + name), go, new Component[0]);
				if (main != null) Fill(main, 0);
			} finally { assetMode--; }
			return prefabs[name] = go;
		}
	}
}
