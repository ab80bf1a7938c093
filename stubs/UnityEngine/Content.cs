// Part of the engine stand-in (Unity is absent): what a scene or prefab file would hold, read from Scenes/<name>.json and Prefabs/<name>.json.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static partial class StandIn
	{
		// While content is read, a string starting with "/" names an object: "/Root/Child" in a scene,
		// "/Child" under a prefab's root ("" is the root itself). Component references are always such paths.
		[ThreadStatic] static bool inContent;
		[ThreadStatic] static GameObject contentRoot;
		[ThreadStatic] static List<Component> contentMade;

		// "objects": [{ "path": "/A/B", "position": [x, y, z] (local), "active": false, "layer": "Wall", "<Type>": { fields } }]
		// then, in a scene, "<RootType>": { fields } for each root component. Engine components take their public properties.
		internal static void ApplyContent(JObject data, GameObject root, IEnumerable<Component> roots)
		{
			if (data == null) return;
			bool wasIn = inContent;
			GameObject wasRoot = contentRoot;
			List<Component> wasMade = contentMade;
			inContent = true;
			contentRoot = root;
			var made = contentMade = new List<Component>();
			try {
				if (data["objects"] is JArray objects)
					foreach (JObject spec in objects.OfType<JObject>()) {
						GameObject go = PathObject((string)spec["path"]);
						foreach (JProperty p in spec.Properties()) {
							if (p.Name == "path") continue;
							else if (p.Name == "position") go.transform.localPosition = new Vector3((float)p.Value[0], (float)p.Value[1], (float)p.Value[2]);
							else if (p.Name == "active") go.activeSelf = (bool)p.Value;
							else if (p.Name == "layer") go.layer = LayerMask.NameToLayer((string)p.Value);
							else {
								Type t = FindType(p.Name);
								if (t == null) { Debug.LogWarning("Content: no type " + p.Name); continue; }
								Component c = go.GetComponent(t) ?? go.AddComponent(t, false);
								if (IsEngineType(t)) JsonConvert.PopulateObject(p.Value.ToString(), c);
								else { Populate(p.Value.ToString(), c); if (!made.Contains(c)) made.Add(c); }
							}
						}
					}
				foreach (Component c in roots)
					if (data.TryGetValue(c.GetType().Name, out JToken v)) Populate(v.ToString(), c);
				foreach (Component c in made.ToList()) Fill(c, 0);
			} finally { inContent = wasIn; contentRoot = wasRoot; contentMade = wasMade; }
		}

		// Finds the object at a path, making what is missing.
		static GameObject PathObject(string path)
		{
			string[] parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			Transform t = contentRoot != null ? contentRoot.transform : null;
			for (int i = 0; i < parts.Length; i++) {
				Transform next = t != null
					? t.children.FirstOrDefault(c => c.name == parts[i])
					: gameObjects.FirstOrDefault(g => g.live && !g.keep && g.transform.parent == null && g.name == parts[i])?.transform;
				if (next == null) {
					if (contentRoot != null) assetMode++;
					try {
						next = new GameObject(parts[i]).transform;
						if (t != null) next.SetParent(t, false);
					} finally { if (contentRoot != null) assetMode--; }
				}
				t = next;
			}
			return t.gameObject;
		}

		// A reference read from content: false when the string is not an object path.
		static bool ContentRef(string s, Type t, out object value)
		{
			value = null;
			if (!inContent || !s.StartsWith("/") && !(s.Length == 0 && contentRoot != null)) return false;
			GameObject go = PathObject(s);
			if (t == typeof(GameObject)) value = go;
			else if (typeof(Component).IsAssignableFrom(t)) {
				Component c = go.GetComponent(t);
				if (c == null) {
					c = go.AddComponent(Concrete(t), false);
					if (!IsEngineType(c.GetType())) contentMade.Add(c);
				}
				value = c;
			}
			return true;
		}
	}
}
