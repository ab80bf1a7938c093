// Part of the engine stand-in (Unity is absent): attributes, Animator, audio, art placeholders, Camera, Canvas.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public abstract class PropertyAttribute : Attribute { }
	public class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
	public class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
	public class SpaceAttribute : PropertyAttribute { public readonly float height; public SpaceAttribute(float height) { this.height = height; } }
	public sealed class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class HelpURLAttribute : Attribute { public HelpURLAttribute(string url) { URL = url; } public string URL { get; } }
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed class ContextMenu : Attribute { public readonly string menuItem; public ContextMenu(string itemName) { menuItem = itemName; } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class RuntimeAnimatorController : Object { }

	public struct AnimatorStateInfo
	{
		public int shortNameHash { get; internal set; }
		public float length { get; internal set; }
	}

	// Keeps parameters and the current state; no playback.
	public class Animator : Behaviour
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		int state;

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		static readonly Dictionary<int, string> hashNames = new Dictionary<int, string>();

		public static int StringToHash(string name)
		{
			uint h = 2166136261;
			foreach (char c in name) { h ^= c; h *= 16777619; }
			hashNames[(int)h] = name;
			return (int)h;
		}

		/// <summary>
		/// Any parameter name is stored and kept here, while Unity sets only parameters defined in
		/// the controller and warns about unknown ones.
		/// </summary>
		public void SetTrigger(string name) { parameters[name] = true; }
		public void SetTrigger(int id) { SetTrigger(hashNames.TryGetValue(id, out string n) ? n : id.ToString()); }
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public bool GetBool(string name) { return parameters.TryGetValue(name, out object v) && v is bool b && b; }
		public void SetInteger(string name, int value) { parameters[name] = value; }
		public int GetInteger(string name) { return parameters.TryGetValue(name, out object v) && v is int i ? i : 0; }
		public void Play(string stateName) { state = StringToHash(stateName); }
		public void Rebind() { parameters.Clear(); state = 0; }
		/// <summary>
		/// The layer index is ignored and length stays 0, while Unity reports the length of the
		/// state playing on that layer.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { shortNameHash = state }; }
	}

	public sealed class AudioClip : Object { public float length { get; set; } }

	public sealed class AudioSource : Behaviour
	{
		bool playing;
		float startTime;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool isPlaying { get { return playing && (loop || Time.time - startTime <= (clip ? clip.length : 0f)); } }
		public void Play() { playing = true; startTime = Time.time; }
		public void Stop() { playing = false; }
	}

	public class Sprite : Object { }
	public class TextAsset : Object
	{
		readonly string content;
		public TextAsset() : this("") { }
		public TextAsset(string text) { content = text; }
		public string text { get { return content; } }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; } = 256;
		public virtual int height { get; set; } = 256;
	}
	public sealed class Texture2D : Texture
	{
		Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		/// <summary>
		/// ReadPixels and Apply do nothing, so the texture's pixels are never filled, while Unity
		/// copies pixels from the active render target and uploads them.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
	}
	public sealed class RenderTexture : Texture
	{
		RenderTexture() { }
		public static RenderTexture active { get; set; }
	}

	public class Renderer : Component { public int sortingOrder { get; set; } }
	public sealed class SpriteRenderer : Renderer { }

	public sealed class Canvas : Behaviour { public int sortingOrder { get; set; } }
	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}
	public sealed class CanvasRenderer : Component { }

	// Orthographic, no rotation; screen is the target texture's size or 720x1280.
	public sealed class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5f;
		public RenderTexture targetTexture { get; set; }
		public int pixelWidth { get { return targetTexture ? targetTexture.width : 720; } }
		public int pixelHeight { get { return targetTexture ? targetTexture.height : 1280; } }
		public float aspect { get { return (float)pixelWidth / pixelHeight; } }

		public static Camera main {
			// When no camera matches, this stub creates one at z -10, keeps it across loads and
			// returns it, while Unity returns null.
			get {
				// The object named "Main Camera" plays the MainCamera tag.
				Camera cam = StandIn.LiveComponents().OfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.activeInHierarchy && c.name == "Main Camera");
				if (cam != null) return cam;
				var go = new GameObject("Main Camera");
				go.transform.position = new Vector3(0f, 0f, -10f);
				DontDestroyOnLoad(go);
				return go.AddComponent<Camera>();
			}
		}

		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Vector3 p = transform.position;
			return new Vector3(p.x + (v.x - 0.5f) * 2f * orthographicSize * aspect, p.y + (v.y - 0.5f) * 2f * orthographicSize, p.z + v.z);
		}
		public Vector3 WorldToViewportPoint(Vector3 w)
		{
			Vector3 p = transform.position;
			return new Vector3((w.x - p.x) / (2f * orthographicSize * aspect) + 0.5f, (w.y - p.y) / (2f * orthographicSize) + 0.5f, w.z - p.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z)); }
		public Vector3 WorldToScreenPoint(Vector3 w) { Vector3 v = WorldToViewportPoint(w); return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }
	}
}
