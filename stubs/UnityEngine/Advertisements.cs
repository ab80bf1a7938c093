// Stand-in for Unity Ads (UnityEngine.Advertisements): ready once initialized; a shown ad
// reports Finished the next frame.
using System;
using System.Collections;

namespace UnityEngine.Advertisements
{
	/// <summary>
	/// Showing an ad displays nothing here. Once ads are initialized, every shown ad reports
	/// Finished the next frame. Unity Ads also reports Skipped when the user skips the ad.
	/// </summary>
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		private class AdHolder : MonoBehaviour { }

		public static bool isSupported { get { return true; } }
		public static bool isInitialized { get; private set; }

		public static void Initialize(string appId)
		{
			isInitialized = true;
			Debug.Log("Ads initialized: " + appId);
		}

		public static bool IsReady(string zoneId)
		{
			return isInitialized;
		}

		public static void Show(string zoneId, ShowOptions options)
		{
			Debug.Log("Ad shown: " + zoneId);
			GameObject go = new GameObject("[Advertisement]");
			Object.DontDestroyOnLoad(go);
			ShowResult result = isInitialized ? ShowResult.Finished : ShowResult.Failed;
			go.AddComponent<AdHolder>().StartCoroutine(FinishCR(go, options, result));
		}

		private static IEnumerator FinishCR(GameObject go, ShowOptions options, ShowResult result)
		{
			yield return null;
			Object.Destroy(go);
			if (options != null && options.resultCallback != null)
				options.resultCallback(result);
		}
	}
}
