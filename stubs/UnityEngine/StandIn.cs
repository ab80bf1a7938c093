// Part of the engine stand-in (Unity is absent): the control surface (scenes, frames, pointer) and the lifecycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static partial class StandIn
	{
		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<Component> components = new List<Component>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		internal static int loading, assetMode;
		internal static bool stepping;
		internal static double time, unscaledTime;
		internal static int frameCount;
		static readonly Dictionary<string, Type[]> scenes = new Dictionary<string, Type[]>();
		static readonly List<string> sceneOrder = new List<string>();
		static string pendingScene;
		static bool sceneLoading;

		/// <summary>
		/// Each Step advances the clocks by this fixed amount rather than by measured real time, as
		/// Unity's deltaTime does.
		/// </summary>
		public static float FrameTime { get; set; } = 1f / 30f;
		public static bool QuitRequested { get; internal set; }
		public static bool PointerOverUI { get; set; }
		public static string ActiveScene { get; private set; }

		public static void Reset()
		{
			// Live objects go as at quit (OnDisable/OnDestroy unhook what they hooked); cached assets
			// go too, so singletons holding them load afresh.
			foreach (GameObject go in gameObjects.Where(g => g.live && !g.destroyed && g.transform.parent == null).ToList()) DestroyNow(go, true);
			foreach (Object o in gameObjects.Concat(prefabs.Values).Concat(resources.Values).ToList()) {
				o.destroyed = true;
				if (o is GameObject go) foreach (Component c in go.GetComponentsInChildren<Component>(true)) { c.destroyed = true; c.go.destroyed = true; }
			}
			gameObjects.Clear(); components.Clear(); pendingDestroy.Clear();
			coroutines.Clear(); invokes.Clear(); prefabs.Clear(); resources.Clear(); overlaps.Clear();
			pendingScene = null; ActiveScene = null; sceneLoading = false;
			time = unscaledTime = 0; frameCount = 0;
			Time.timeScale = 1f; FrameTime = 1f / 30f;
			QuitRequested = false; PointerOverUI = false;
			Input.Clear();
			PlayerPrefs.Drop();
		}

		public static void RegisterScene(string name, params string[] rootTypeNames)
		{
			var types = new List<Type>();
			foreach (string n in rootTypeNames) {
				Type t = FindType(n);
				if (t == null) Debug.LogWarning("StandIn.RegisterScene " + name + ": no type " + n);
				else types.Add(t);
			}
			scenes[name] = types.ToArray();
			if (!sceneOrder.Contains(name)) sceneOrder.Add(name);
		}

		public static void LoadScene(string name)
		{
			if (stepping || sceneLoading) pendingScene = name;
			else DoLoadScene(name);
		}

		static void DoLoadScene(string name)
		{
			if (!scenes.TryGetValue(name, out Type[] types)) { Debug.LogError("Scene '" + name + "' is not registered"); return; }
			sceneLoading = true;
			try { MakeScene(name, types); } finally { sceneLoading = false; }
		}

		static void MakeScene(string name, Type[] types)
		{
			foreach (GameObject go in gameObjects.ToList())
				if (go.live && go.transform.parent == null && !go.keep) DestroyNow(go, true);
			ActiveScene = name;
			var made = new List<Component>();
			int first = gameObjects.Count;
			loading++;
			try {
				// A scene is built from the registered root types, with one new GameObject per
				// type named after it, plus optional JSON content, not from a scene file as in
				// Unity.
				foreach (Type t in types) made.Add(new GameObject(t.Name).AddComponent(t, false));
				ApplyContent(LoadJsonObject("Scenes/" + name), null, made);
				foreach (Component c in made) Fill(c, 0);
			} finally { loading--; }
			foreach (GameObject go in gameObjects.Skip(first).Where(g => g.live && g.transform.parent == null).ToList())
				if (go.activeSelf) Activate(go);
			// OnLevelWasLoaded gets the order in which scene names were first registered, where
			// Unity passes the build index.
			int index = sceneOrder.IndexOf(name);
			foreach (MonoBehaviour mb in LiveComponents().OfType<MonoBehaviour>().ToList())
				if (mb.go.live) Send(mb, "OnLevelWasLoaded", index);
		}

		// The app going to or coming back from the background.
		public static void SetPaused(bool paused)
		{
			foreach (MonoBehaviour mb in LiveComponents().OfType<MonoBehaviour>().ToList())
				if (!mb.destroyed) Send(mb, "OnApplicationPause", paused);
		}

		public static void Step(int frames = 1)
		{
			for (int i = 0; i < frames; i++) {
				stepping = true;
				try { Frame(); } finally { stepping = false; }
				frameCount++;
				time += FrameTime * Time.timeScale;
				unscaledTime += FrameTime;
			}
		}

		static void Frame()
		{
			var behaviours = LiveComponents().OfType<MonoBehaviour>().ToList();
			foreach (MonoBehaviour mb in behaviours)
				if (Running(mb) && !mb.started) {
					mb.started = true;
					if (Send(mb, "Start", null) is IEnumerator e) StartCoroutine(mb, e, "Start");
				}
			foreach (MonoBehaviour mb in behaviours) if (Running(mb) && mb.started) Send(mb, "Update", null);
			RunCoroutines();
			foreach (var inv in invokes.Where(i => i.at <= time).ToList()) {
				invokes.Remove(inv);
				if (inv.target) CallMethod(inv.target, inv.method, null, false);
			}
			foreach (MonoBehaviour mb in behaviours) if (Running(mb) && mb.started) Send(mb, "LateUpdate", null);
			// Physics and trigger messages come after LateUpdate and no FixedUpdate is sent,
			// whereas Unity runs FixedUpdate, physics and triggers before Update.
			PhysicsStep();
			while (pendingDestroy.Count > 0) {
				var list = pendingDestroy.ToList();
				pendingDestroy.Clear();
				foreach (Object o in list) DestroyNow(o, true);
			}
			gameObjects.RemoveAll(g => g.destroyed);
			components.RemoveAll(c => c.destroyed);
			if (pendingScene != null) { string s = pendingScene; pendingScene = null; DoLoadScene(s); }
		}

		static bool Running(MonoBehaviour mb) { return mb.go.live && !mb.destroyed && mb.enabled && mb.awoken && mb.go.activeInHierarchy; }

		internal static IEnumerable<Component> LiveComponents() { return components.Where(c => !c.destroyed && !c.go.destroyed); }

		// ---- lifecycle ----
		internal static void Activate(GameObject go)
		{
			if (!go.live || loading > 0) return;
			foreach (Component c in go.components.ToList()) {
				if (!go.activeInHierarchy) return;
				ActivateComponent(c);
			}
			foreach (Transform t in go.transform.children.ToList())
				if (t.gameObject.activeSelf) Activate(t.gameObject);
		}

		internal static void ActivateComponent(Component c)
		{
			if (loading > 0 || !c.go.live || c.destroyed) return;
			if (!c.awoken) { c.awoken = true; if (c is MonoBehaviour) Send(c, "Awake", null); }
			if (c is Behaviour b && b.enabled && !c.enabledState && c.go.activeInHierarchy && !c.destroyed) {
				c.enabledState = true;
				if (c is MonoBehaviour) Send(c, "OnEnable", null);
			}
		}

		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.components.ToList()) {
				if (c.enabledState) { c.enabledState = false; if (c is MonoBehaviour) Send(c, "OnDisable", null); }
				if (c is MonoBehaviour mb) StopCoroutines(mb, r => true);
			}
			foreach (Transform t in go.transform.children.ToList())
				if (t.gameObject.activeSelf) Deactivate(t.gameObject);
		}

		internal static void ActiveChanged(GameObject go, bool was)
		{
			if (!go.live || loading > 0) return;
			bool now = go.activeInHierarchy;
			if (!was && now) Activate(go);
			else if (was && !now) Deactivate(go);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b.enabled) ActivateComponent(b);
			else if (b.enabledState) { b.enabledState = false; if (b is MonoBehaviour) Send(b, "OnDisable", null); }
		}

		internal static void DestroyNow(Object o, bool messages)
		{
			if (o.destroyed) return;
			if (o is GameObject go) {
				foreach (Transform t in go.transform.children.ToList()) DestroyNow(t.gameObject, messages);
				if (messages && go.live && go.activeInHierarchy) Deactivate(go);
				foreach (Component c in go.components.ToList()) DestroyComponent(c, messages);
				go.transform.parentT?.children.Remove(go.transform);
				go.transform.parentT = null;
			} else if (o is Transform) {
				Debug.LogError("Destroying the transform component is not allowed.");
				return;
			} else if (o is Component c) {
				if (messages && c.enabledState) { c.enabledState = false; if (c is MonoBehaviour) Send(c, "OnDisable", null); }
				DestroyComponent(c, messages);
				c.go.components.Remove(c);
			}
			o.destroyed = true;
		}

		static void DestroyComponent(Component c, bool messages)
		{
			if (c is MonoBehaviour mb) {
				StopCoroutines(mb, r => true);
				invokes.RemoveAll(i => i.target == mb);
				if (messages && c.awoken && c.go.live) Send(c, "OnDestroy", null);
			}
			c.destroyed = true;
		}

		// ---- messages by reflection ----
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

		static MethodInfo FindMethod(Type type, string name, int argc)
		{
			var key = (type, name, argc);
			if (methods.TryGetValue(key, out MethodInfo m)) return m;
			MethodInfo found = null;
			for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour); t = t.BaseType) {
				var all = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && !x.IsGenericMethodDefinition).ToList();
				found = all.FirstOrDefault(x => x.GetParameters().Length == argc)
					?? all.FirstOrDefault(x => x.GetParameters().Length == 0)
					?? all.FirstOrDefault(x => x.GetParameters().Length > argc && x.GetParameters().Skip(argc).All(p => p.HasDefaultValue));
			}
			return methods[key] = found;
		}

		// Calls a method by name; returns its result. Exceptions are logged, as Unity does.
		internal static object CallMethod(object target, string name, object arg, bool withArg)
		{
			MethodInfo m = FindMethod(target.GetType(), name, withArg ? 1 : 0);
			if (m == null) {
				Debug.LogError("Method " + name + " not found on " + target);
				return null;
			}
			var ps = m.GetParameters();
			object[] args = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++) args[i] = i == 0 && withArg ? arg : ps[i].HasDefaultValue ? ps[i].DefaultValue : null;
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException ex) { Debug.LogError(ex.InnerException); }
			catch (Exception ex) { Debug.LogError(ex); }
			return null;
		}

		internal static object Send(Component c, string message, object arg)
		{
			MethodInfo m = FindMethod(c.GetType(), message, arg == null ? 0 : 1);
			return m == null ? null : CallMethod(c, message, arg, arg != null);
		}

		internal static bool SendTo(GameObject go, string message, object value)
		{
			bool any = false;
			foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
				if (FindMethod(mb.GetType(), message, value == null ? 0 : 1) != null) {
					any = true;
					CallMethod(mb, message, value, value != null);
				}
			return any;
		}

		internal static Type FindType(string name)
		{
			if (typeNames.TryGetValue(name, out Type t)) return t;
			t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
				.Where(x => x.Name == name && typeof(Object).IsAssignableFrom(x) && !x.IsAbstract)
				.OrderBy(x => x.Namespace == null ? 0 : 1).FirstOrDefault();
			return typeNames[name] = t;
		}
		static readonly Dictionary<string, Type> typeNames = new Dictionary<string, Type>();
	}
}
