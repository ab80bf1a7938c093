using UnityEngine;
using System.Collections;

// The loader of the Title scene: makes the boot calls once, then sends the splash away.
public class UITitle : MonoBehaviour
{
	public static bool IsDone = false;

	private IEnumerator Start()
	{
		// The splash and its sting start first.
		yield return null;

		if (!IsDone)
		{
			// The horoscope download: its root from the config, a relative one under the program's folder.
			HoroscopeLoader.Instance.URLRoot = new System.Uri(new System.Uri(System.AppContext.BaseDirectory), HoroscopeConfig.Instance.urlRoot).AbsoluteUri;
			HoroscopeLoader.Instance.Download(false);
			IsDone = true;
		}

		GameObject splash = GameObject.Find("UISplash");
		if (splash != null)
		{
			splash.SendMessage("OnUIClose");
		}
	}
}
