// Part of the engine stand-in (Unity is absent): Unity's field serialization rules, JSON mapping, JsonUtility, scene wiring.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}

	public static class JsonUtility
	{
		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			(obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
			return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, StandIn.jsonSettings);
		}
	}

	public static partial class StandIn
	{
		static readonly Dictionary<(Type, bool), FieldInfo[]> fieldCache = new Dictionary<(Type, bool), FieldInfo[]>();

		internal static bool IsEngineType(Type t) { return t.Namespace != null && t.Namespace.StartsWith("UnityEngine") && t.Assembly == typeof(Object).Assembly; }

		// Unity's rules: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable type.
		// allEngine: fields declared by engine types count whatever their access (their data is engine-serialized).
		internal static FieldInfo[] SerializedFields(Type type, bool allEngine)
		{
			if (fieldCache.TryGetValue((type, allEngine), out FieldInfo[] r)) return r;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Reverse()) {
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.IsLiteral) continue;
					if (allEngine && IsEngineType(t)) { list.Add(f); continue; }
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializableType(f.FieldType, 0)) list.Add(f);
				}
			list.Reverse();
			return fieldCache[(type, allEngine)] = list.ToArray();
		}

		static bool IsSerializableType(Type t, int depth)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (depth == 0 && t.IsArray && t.GetArrayRank() == 1) return IsSerializableType(t.GetElementType(), 1);
			if (depth == 0 && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0], 1);
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t) && !t.IsArray
				&& !(t.IsGenericType && t.Namespace == "System.Collections.Generic") && t != typeof(decimal);
		}

		class Resolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				return SerializedFields(objectType, false).Cast<MemberInfo>().ToList();
			}
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				if (typeof(Object).IsAssignableFrom(p.PropertyType)) p.Converter = refConverter;
				else {
					Type item = p.PropertyType.IsArray ? p.PropertyType.GetElementType() : p.PropertyType.IsGenericType ? p.PropertyType.GetGenericArguments()[0] : null;
					if (item != null && typeof(Object).IsAssignableFrom(item)) p.ItemConverter = refConverter;
				}
				return p;
			}
			protected override JsonObjectContract CreateObjectContract(Type objectType)
			{
				JsonObjectContract c = base.CreateObjectContract(objectType);
				if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType)) {
					c.OnDeserializedCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
					c.OnSerializingCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
				}
				return c;
			}
		}

		// An object reference in JSON: a resource path string is loaded; written as Unity writes it.
		class RefConverter : JsonConverter
		{
			public override bool CanConvert(Type t) { return typeof(Object).IsAssignableFrom(t); }
			public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer s)
			{
				JToken tok = JToken.Load(reader);
				if (tok.Type != JTokenType.String) return null;
				if (ContentRef((string)tok, t, out object v)) return v;
				return !typeof(Component).IsAssignableFrom(t) ? Resources.Load((string)tok, t) : null;
			}
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer s)
			{
				writer.WriteStartObject();
				writer.WritePropertyName("instanceID");
				writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
				writer.WriteEndObject();
			}
		}
		static readonly RefConverter refConverter = new RefConverter();

		internal static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings {
			ContractResolver = new Resolver(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		};

		internal static void Populate(string json, object target)
		{
			JsonConvert.PopulateObject(json, target, jsonSettings);
		}

		/// <summary>
		/// Assets are read as loose files from a Resources folder beside the running program,
		/// whereas Unity loads Resources from data packed into the build.
		/// </summary>
		internal static string ResourcesDir { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		internal static JObject LoadJsonObject(string path)
		{
			string file = Path.Combine(ResourcesDir, path + ".json");
			return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : null;
		}

		// ---- wiring: what a scene or prefab would have set in the Inspector ----
		internal static void Fill(Component c, int depth)
		{
			// Unity leaves an unassigned serialized reference null; here every null or destroyed
			// serialized field, down to nesting depth 3, gets a made-up value: a new child object
			// named after the field, a matching component from the same hierarchy or the live
			// scene, a ScriptableObject loaded by type name, or a placeholder.
			if (c.filled || IsEngineType(c.GetType()) || depth > 3) return;
			c.filled = true;
			foreach (FieldInfo f in SerializedFields(c.GetType(), false)) {
				object cur = f.GetValue(c);
				if (cur != null && !(cur is Object o && !o)) continue;
				object v = MakeValue(c, f.FieldType, f.Name, depth);
				if (v != null) f.SetValue(c, v);
			}
		}

		/// <summary>
		/// Abstract field types are swapped for a fixed concrete type, so a filled Collider2D field
		/// always receives a circle collider.
		/// </summary>
		static readonly Dictionary<Type, Type> concrete = new Dictionary<Type, Type> {
			{ typeof(Collider2D), typeof(CircleCollider2D) }, { typeof(Renderer), typeof(SpriteRenderer) }, { typeof(Texture), typeof(Texture2D) },
			{ typeof(UI.Graphic), typeof(UI.Image) }, { typeof(UI.MaskableGraphic), typeof(UI.Image) }, { typeof(UI.Selectable), typeof(UI.Button) },
			{ typeof(Behaviour), typeof(MonoBehaviour) }, { typeof(Component), typeof(MonoBehaviour) },
		};

		// The type a scene would hold for a field or requirement of a base type.
		internal static Type Concrete(Type t) { return concrete.TryGetValue(t, out Type ct) ? ct : t; }

		static object MakeValue(Component owner, Type t, string fieldName, int depth)
		{
			t = Concrete(t);
			// Arrays, lists and strings are left as they are, possibly null, while Unity's
			// deserializer gives such serialized fields empty values rather than null.
			if (t.IsArray || t.IsGenericType || t.IsAbstract || t == typeof(string)) return null;
			if (t == typeof(GameObject)) return Child(owner, fieldName);
			if (typeof(Transform).IsAssignableFrom(t)) return Child(owner, fieldName).transform;
			if (typeof(Component).IsAssignableFrom(t)) {
				if (!IsEngineType(t)) {
					// A prefab takes one from its own hierarchy; its clones look in the live scene when made.
					Component found = owner.transform.root.gameObject.GetComponentsInChildren<Component>(true).FirstOrDefault(x => t.IsInstanceOfType(x))
						?? (owner.go.isAsset ? null : LiveComponents().FirstOrDefault(x => t.IsInstanceOfType(x)));
					if (found != null || owner.go.isAsset) return found;
				}
				Component made = Child(owner, fieldName).AddComponent(t, false);
				if (made is UI.Selectable) { made.go.AddComponent(typeof(UI.Image), false); made.go.AddComponent(typeof(Animator), false); }
				Fill(made, depth + 1);
				return made;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(t)) return Resources.Load(t.Name, t);
			if (typeof(Object).IsAssignableFrom(t)) return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null ? null : Placeholder(t, fieldName);
			if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null && !typeof(Delegate).IsAssignableFrom(t)) return Activator.CreateInstance(t);
			return null;
		}

		static GameObject Child(Component owner, string fieldName)
		{
			if (owner.go.isAsset) assetMode++;
			try {
				var go = new GameObject(fieldName);
				go.transform.SetParent(owner.transform, false);
				return go;
			} finally { if (owner.go.isAsset) assetMode--; }
		}

		internal static Object Placeholder(Type t, string name)
		{
			var o = (Object)Activator.CreateInstance(t, true);
			o.name = name;
			return o;
		}
	}
}
