// Part of the engine stand-in (Unity is absent): coroutines, yield instructions, Invoke, WWW and AssetBundle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// The operation counts as done one frame after it is created, and nothing loads in the
		/// meantime. Unity finishes it only when the real load completes.
		/// </summary>
		internal int readyFrame = StandIn.frameCount + 1;
		public bool isDone { get { return Time.frameCount >= readyFrame; } }
	}

	public class ResourceRequest : AsyncOperation
	{
		internal string path;
		internal Type type;
		/// <summary>
		/// The asset is loaded when this property is read, at that moment. Unity hands out an asset
		/// that was already loaded in the background.
		/// </summary>
		public Object asset { get { return Resources.Load(path, type); } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool done;
		internal object waitFor;
		internal double resumeAt;
		internal int resumeFrame;
		internal Coroutine parent;
	}

	public static partial class StandIn
	{
		internal class Invocation { public MonoBehaviour target; public string method; public double at; }
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (!owner.go.live || !owner.go.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (Coroutine co in coroutines.Where(c => c.owner == (object)owner && !c.done && which(c)).ToList()) co.done = true;
			coroutines.RemoveAll(c => c.done);
		}

		// Runs the routine to its next yield and records what it waits for.
		static void Advance(Coroutine co)
		{
			if (co.done) return;
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception ex) { Debug.LogError(ex); more = false; }
			if (co.done) return;
			if (!more) { Finish(co); return; }
			object y = co.routine.Current;
			co.waitFor = null;
			co.resumeFrame = frameCount + 1;
			if (y is WaitForSeconds w) co.resumeAt = time + w.seconds;
			else if (y is Coroutine nested) { if (!nested.done) { co.waitFor = nested; nested.parent = co; } }
			else if (y is IEnumerator e && !(y is CustomYieldInstruction)) {
				Coroutine n = StartCoroutine(co.owner, e, null);
				if (n != null && !n.done) { co.waitFor = n; n.parent = co; }
			}
			else co.waitFor = y;
			if (!(y is WaitForSeconds)) co.resumeAt = 0;
		}

		static void Finish(Coroutine co)
		{
			co.done = true;
			Coroutine p = co.parent;
			if (p != null && !p.done && p.waitFor == co) { p.waitFor = null; Advance(p); }
		}

		static bool Ready(Coroutine co)
		{
			if (co.done || frameCount < co.resumeFrame || time < co.resumeAt) return false;
			switch (co.waitFor) {
				case Coroutine c: return c.done;
				case CustomYieldInstruction cy: return !cy.keepWaiting;
				case AsyncOperation op: return op.isDone;
				default: return true;
			}
		}

		static void RunCoroutines()
		{
			foreach (Coroutine co in coroutines.ToList()) {
				if (!co.done && (co.owner.destroyed || !co.owner.go.activeInHierarchy)) co.done = true;
				if (Ready(co)) Advance(co);
			}
			coroutines.RemoveAll(c => c.done);
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		/// <summary>
		/// A request finishes one frame after it is created, whatever its size.
		/// </summary>
		readonly int readyFrame = StandIn.frameCount + 1;
		AssetBundle bundle;
		string err;

		public string url { get; private set; }
		public bool isDone { get { return Time.frameCount >= readyFrame; } }
		public override bool keepWaiting { get { return !isDone; } }
		public string error { get { return isDone ? err : null; } }
		public AssetBundle assetBundle { get { return isDone ? bundle : null; } }

		// The url is a local path or a file:// URI; a bundle is that file's text.
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			var w = new WWW { url = url };
			string path = url.StartsWith("file://") ? new Uri(url).LocalPath : url;
			// The version is ignored here, with no download and no cache. Only a local file is
			// read, and it is read right away. Unity fetches the URL and caches the bundle per
			// version.
			if (File.Exists(path)) w.bundle = new AssetBundle(path);
			else w.err = "Cannot load " + url + ": file not found";
			return w;
		}

		public void Dispose() { }
	}

	public sealed class WWWForm
	{
		public readonly Dictionary<string, string> fields = new Dictionary<string, string>();
		public void AddField(string fieldName, string value) { fields[fieldName] = value; }
		public void AddField(string fieldName, int i) { fields[fieldName] = i.ToString(); }
		// The fields url-encoded, as a request body.
		public byte[] data { get { return System.Text.Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))); } }
		public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }
	}

	// A bundle over one text file: a JSON object of name -> text gives one TextAsset per name; other text is one TextAsset named after the file.
	public class AssetBundle : Object
	{
		readonly Dictionary<string, TextAsset> assets = new Dictionary<string, TextAsset>();

		internal AssetBundle(string path)
		{
			name = Path.GetFileNameWithoutExtension(path);
			string text = File.ReadAllText(path);
			Newtonsoft.Json.Linq.JObject obj = null;
			try { obj = Newtonsoft.Json.Linq.JObject.Parse(text); } catch (Newtonsoft.Json.JsonException) { }
			if (obj != null && obj.Properties().All(p => p.Value.Type == Newtonsoft.Json.Linq.JTokenType.String))
				foreach (var p in obj.Properties()) assets[p.Name] = new TextAsset(p.Value.ToString()) { name = p.Name };
			else assets[name] = new TextAsset(text) { name = name };
		}

		public bool Contains(string name) { return assets.ContainsKey(name); }
		public T LoadAsset<T>(string name) where T : Object { return assets.TryGetValue(name, out TextAsset a) ? a as T : null; }

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) foreach (TextAsset a in assets.Values) a.destroyed = true;
			destroyed = true;
		}
	}
}
