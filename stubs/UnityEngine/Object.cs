// Part of the engine stand-in (Unity is absent): Object, ScriptableObject, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		[NonSerialized] readonly int id = ++nextId;
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string objName;

		public virtual string name { get { return objName; } set { objName = value; } }
		public int GetInstanceID() { return id; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return o is Object other ? this == other : o == null && IsNull(this); }
		public override int GetHashCode() { return id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static T Instantiate<T>(T original) where T : Object
		{
			// A null original fails inside Clone with a NullReferenceException, while Unity throws
			// an ArgumentException.
			return (T)StandIn.Clone(original);
		}

		public static void Destroy(Object obj)
		{
			if (!IsNull(obj)) StandIn.pendingDestroy.Add(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!IsNull(obj)) StandIn.DestroyNow(obj, true);
		}

		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
			// On a child this marks its root to be kept, while Unity acts only on root objects and
			// warns for others.
			if (go != null) go.transform.root.gameObject.keep = true;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (Component c in StandIn.LiveComponents())
				if (c is T t && c.gameObject.activeInHierarchy) return t;
			return null;
		}
	}

	public class ScriptableObject : Object { }

	public static partial class StandIn
	{
		// Deep clone following Unity's rules: hierarchy, components, serialized fields; references inside remapped.
		internal static Object Clone(Object original)
		{
			GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
			if (srcRoot == null) {
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, new Dictionary<Object, Object>());
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject root;
			loading++;
			try {
				root = CloneTree(srcRoot, map);
				foreach (var pair in map.ToList())
					if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
			} finally { loading--; }
			Transform rt = root.transform, st = srcRoot.transform;
			rt.localPosition = st.position;
			rt.localRotation = st.rotation;
			rt.localScale = st.localScale;
			root.name = srcRoot.name + "(Clone)";
			if (srcRoot.isAsset)
				foreach (Object o in map.Values.ToList()) if (o is MonoBehaviour mb) Fill(mb, 0);
			if (root.activeSelf) Activate(root);
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name);
			go.layer = src.layer;
			go.activeSelf = src.activeSelf;
			map[src] = go;
			map[src.transform] = go.transform;
			foreach (Component c in src.components)
				if (!(c is Transform)) map[c] = go.AddComponent(c.GetType(), false);
			foreach (Transform child in src.transform.children) {
				GameObject cc = CloneTree(child.gameObject, map);
				cc.transform.SetParent(go.transform, false);
			}
			return go;
		}

		static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
		{
			if (src is Transform ts) {
				var td = (Transform)dst;
				td.localPosition = ts.localPosition; td.localRotation = ts.localRotation; td.localScale = ts.localScale;
				if (ts is RectTransform rs) ((RectTransform)dst).CopyRect(rs);
				return;
			}
			(src as ISerializationCallbackReceiver)?.OnBeforeSerialize();
			foreach (var f in SerializedFields(src.GetType(), true))
				f.SetValue(dst, CloneValue(f.GetValue(src), map, 0));
			(dst as ISerializationCallbackReceiver)?.OnAfterDeserialize();
		}

		static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null || depth > 10) return null;
			if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
			Type t = v.GetType();
			if (t.IsValueType || v is string) return v;
			if (v is Array a) {
				Array r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
				return r;
			}
			if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				var r = (IList)Activator.CreateInstance(t);
				foreach (object e in list) r.Add(CloneValue(e, map, depth + 1));
				return r;
			}
			if (!t.IsDefined(typeof(SerializableAttribute), false) || v is Delegate) return null;
			object copy = Activator.CreateInstance(t, true);
			foreach (var f in SerializedFields(t, true))
				f.SetValue(copy, CloneValue(f.GetValue(v), map, depth + 1));
			return copy;
		}
	}
}
