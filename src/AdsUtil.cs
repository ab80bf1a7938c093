/*
 * Wraps Unity Ads rewarded video for the game. Init asks the ad service to start, IsAvailable
 * combines service readiness with per-type cooldowns kept in PlayerData.appointments, and WatchAd
 * shows the video, logs an analytics event and restarts that type's cooldown. The outcome arrives
 * later through HandleShowResult, which raises onFinishedAd with true only for a fully watched
 * video. All state is static, and Advertisement must be initialized before IsAvailable can return
 * true.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System.Collections.Generic;
using System.Globalization;

// Client utility for managing rewarded video ads.
public static class AdsUtil
{
    /// <summary>
    /// Only TimedReward, AdChest and AdFreeLife have cooldowns; Null and the other values skip the
    /// cooldown check entirely.
    /// </summary>
    public enum Type
    {
        Null,
        TimedReward = 1,
        AdChest = 2,
		AdFreeLife = 3,
        AdResultsWin = 4,
        LevelSelectBoost = 5,
    };

    public static event System.Action<bool> onFinishedAd;
    /// <summary>
    /// Forwards to the same delegate as onFinishedAd, so subscribers added through either name
    /// receive the same calls.
    /// </summary>
    public static event System.Action<bool> OnFinishedAd { add { onFinishedAd += value; } remove { onFinishedAd -= value; } }

    public static void Init()
    {
        // request Unity to init ads.
        string gameId = "YOUR_UNITY_GAME_ID"; // Unity game ID.
        // On platforms without ad support nothing is initialized, which leaves IsAvailable always
        // returning false there.
        if (Advertisement.isSupported)
        {
            Advertisement.Initialize(gameId);
            Debug.Log("Unity ads initialize");
        }
    }

    public static bool IsAvailable(Type t)
    {
        // check if Unity init.
        if (!Advertisement.isInitialized)
        {
            return false;
        }

        // check if the Unity ad is ready.
        if (!Advertisement.IsReady(zoneId))
        {
            return false;
        }

        // check the time if the type of ad worth watching a video.
        bool timeLimit = false;
        AppointmentSet appointments = PlayerData.appointments;
        if (appointments != null)
        {
            // The switch maps to AppointmentSet.Type by name because the numbers differ by one
            // (AdChest is 2 here, 1 there). For example, AdChest whose cooldown is not yet done
            // gives timeLimit false, so the method returns false.
            switch (t)
            {
                case Type.TimedReward: timeLimit = appointments.Get(AppointmentSet.Type.TimedReward).IsDone; break;
                case Type.AdChest: timeLimit = appointments.Get(AppointmentSet.Type.AdChest).IsDone; break;
                case Type.AdFreeLife: timeLimit = appointments.Get(AppointmentSet.Type.AdFreeLife).IsDone; break;
                default: timeLimit = true; break;
            }
        }
        else
        {
            // Without saved appointments no cooldown applies, so a ready ad counts as available.
            timeLimit = true;
        }

        if (!timeLimit)
        {
            return false;
        }

        return true;
    }

    public static void RequestAds()
    {
        // do nothing as Unity ads automatically request.
    }

    public const string zoneId = "rewardedVideo";
    public static void WatchAd(Type t)
    {
        // check if the rewarded video is ready before playing the ad.
        if (!Advertisement.IsReady(zoneId))
        {
            return;
        }

        var options = new ShowOptions();
        // The result arrives asynchronously in HandleShowResult once the video closes, not before
        // Show returns.
        options.resultCallback = HandleShowResult;

        Advertisement.Show(zoneId, options);

        // track how many Unity ads watched.
        Dictionary<string, string> eventDic = new Dictionary<string, string>();
        // The value joins the prefix with the current level, so a Current of 12 gives "Unity12".
        eventDic.Add("AdsType", "Unity" + PlayerData.levelProgress.Current);
        Torrobex.Game.SwrveHelper.Instance.NamedEvent("WatchAd", eventDic);

        // reset the time of the awarded ad.
        AppointmentSet appointments = PlayerData.appointments;
        // The cooldown restarts as soon as Show is called, before the result is known, so a
        // skipped or failed video still starts a new wait.
        if (appointments != null)
        {
            switch (t)
            {
                case Type.TimedReward: appointments.Get(AppointmentSet.Type.TimedReward).Reset(); break;
                case Type.AdChest: appointments.Get(AppointmentSet.Type.AdChest).Reset(); break;
                case Type.AdFreeLife: appointments.Get(AppointmentSet.Type.AdFreeLife).Reset(); break;
            }
        }
    }

    private static void HandleShowResult(ShowResult result)
    {
        // Only Finished reports true; Skipped, Failed and any other result report false, and with
        // no subscribers the outcome is only logged.
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("Video completed.");
                if (onFinishedAd != null) onFinishedAd(true);
                break;

            case ShowResult.Skipped:
                Debug.LogWarning("Video was skipped.");
                if (onFinishedAd != null) onFinishedAd(false);
                break;

            case ShowResult.Failed:
                Debug.LogError("Video failed to show.");
                if (onFinishedAd != null) onFinishedAd(false);
                break;

            default:
                if (onFinishedAd != null) onFinishedAd(false);
                break;
        }
    }

    /// <summary>
    /// One shared en-US culture, created when the class is first used.
    /// </summary>
    public static CultureInfo culture = new CultureInfo("en-US");
}
