/*
 * Fetches the horoscope asset bundle at most once per calendar day through a lazily created
 * singleton component that survives scene loads. A caller sets URLRoot, calls Download, then polls
 * IsDone and Error. The coroutine reads a date saved in PlayerPrefs to decide whether to skip the
 * network. It then tries a download under the next cache version and falls back to the previous
 * version on failure. Finally it passes the bundle to Horoscope.LoadToday, saves today's date and
 * unloads the bundle.
 */
using UnityEngine;
using System.Collections;
using System.Globalization;
using Altitude;
using Torrobex.Game;

public class HoroscopeLoader : MonoBehaviour {
    private static HoroscopeLoader instance;

    private const string PREF_HOROSCOPE_LAST_DL = "HoroscopeLastDownload";
    public static CultureInfo culture = new CultureInfo("en-US");


    public static HoroscopeLoader Instance {
        get {
            // A new hidden GameObject is built only when no instance exists; OnDestroy clears the
            // static so the next access builds another.
            if (instance == null) {
                GameObject obj = new GameObject("[HoroscopeLoader]");
                instance = obj.AddComponent<HoroscopeLoader>();
                GameObject.DontDestroyOnLoad(obj);
            }

            return instance;
        }
    }

    public void OnDestroy() {
        if (instance == this) {
            instance = null;
        }
    }

    private string urlRoot;
    public string URLRoot {
        get { return urlRoot; }
        set { urlRoot = value; }
    }

    private bool isDone = false;
    public bool IsDone { get { return isDone; } }

    private string error = null;
    public string Error { get { return error; } }

    public void Download(bool force) {
        isDone = false;
        // With force true the saved date is ignored and a network attempt always happens.
        StartCoroutine("DownloadCR", force);
    }

    public IEnumerator DownloadCR(bool force = false) {
        bool skipDownload = false;
        bool loadFromCache = false;

        if (!force) {
            string lastDownload = PlayerPrefs.GetString(PREF_HOROSCOPE_LAST_DL, string.Empty);

            if (!string.IsNullOrEmpty(lastDownload)) {
                // Parsed with the same en-US culture used when saving at the end, so the stored
                // format matches whatever the device locale is.
                System.DateTime date = System.DateTime.Parse(lastDownload, HoroscopeLoader.culture);

                // Both sides come from DateTime.Today, which has a zero time part, so equality
                // means the same day.
                if (date.CompareTo(System.DateTime.Today) == 0) {
                    // we already got it today, treat as cached download
                    skipDownload = true;
                    loadFromCache = true;
                    Log.Debug("Already checked for horoscope today");
                }
                else
                {
                    GameUtilSGX.IsRefreshPhotos=true;
                }
            }
        }

        isDone = false;
        error = null;

        int version = Horoscope.GetABVersion();
        string file = Horoscope.GetABFile();
        // Nothing is inserted between urlRoot and the platform name, so URLRoot must end with its
        // own separator.
        string url = urlRoot + Util.GetPlatformName() + "/" + file;

        WWW www = null;
        if (!skipDownload) {
                        // try to download, bumping cache version (automatically removes old cached bundles)
            www = WWW.LoadFromCacheOrDownload(url, version + 1);
            yield return www;

            // load it for current version, or load from new version cache if failed
            if (string.IsNullOrEmpty(www.error) && www.assetBundle != null) {
                // download success, remember version
                Horoscope.IncABVersion();
            } else {
                // A download error or a missing bundle falls back to the older cached version.
                loadFromCache = true;
            }
        }

        if (loadFromCache) {
                        // try to load old version cache (even though version number incremented)
            if (www != null) www.Dispose();
            // If this version is not in the cache, LoadFromCacheOrDownload downloads it instead.
            www = WWW.LoadFromCacheOrDownload(url, version);
            yield return www;

            if (!string.IsNullOrEmpty(www.error)) {
                error = www.error;
                isDone = true;
                Log.Error(error);
                yield break;
            }

            if (www.assetBundle == null) {
                error = "No asset bundle in " + url;
                isDone = true;
                Log.Error(error);
                yield break;
            } else {
                Log.Debug("Got cached horoscope asset bundle");
            }
        }

        if (www != null) {
                 Log.Debug("Got {0} with version {1}", file, version);
                Horoscope.LoadToday(www.assetBundle);
                isDone = true;
                // The date is saved only after a successful load, so a failed run tries again on
                // the next call.
                PlayerPrefs.SetString(PREF_HOROSCOPE_LAST_DL, System.DateTime.Today.ToString(culture));
                // Unload(true) also destroys objects already loaded from the bundle.
                www.assetBundle.Unload(true);
        }
    }
}
