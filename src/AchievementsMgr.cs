/*
 * Tracks achievement progress per event and a list of achievements already unlocked, both held in
 * static state. Report adds to or sets an event's counter. When the social user is signed in,
 * CheckForAccomplish then finds the thresholds reached in AchievementsConfig, records new ones in
 * the done list and reports them to Play Games. Login re-runs that check for every tracked event
 * after authenticating, which catches up on progress made while signed out. The Load and To
 * methods move both collections in and out as plain IDictionary and IList values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Altitude;
using Torrobex.Game;
using GooglePlayGames;
using UnityEngine;

public class AchievementsMgr
{
    public enum ReportType
    {
        Increment,
        Set
    }

    /// <summary>
    /// Holds one counter per event; its keys are the events that Login re-checks.
    /// </summary>
    private static Dictionary<Achievement.Event, int> achievementsProgress = new Dictionary<Achievement.Event, int>();

    /// <summary>
    /// IDs in the form eventType_intValue, such as PopBubble_100, of achievements already unlocked;
    /// an ID already listed is not reported again.
    /// </summary>
    private static List<string> achievementsDone = new List<string>();

    /// <summary>
    /// Replaces both collections with empty ones. LoadProgressDict adds keys, so loading a second
    /// time without a Reset throws on the duplicates.
    /// </summary>
    public static void Reset()
    {
        achievementsProgress=new Dictionary<Achievement.Event, int>();
        achievementsDone=new List<string>();
    }

    public static void Login(Action<bool> callback = null)
    {
        // The auto-login flag follows the result, and OnValuesChanged runs in both cases before
        // the optional callback.
        Social.localUser.Authenticate(delegate(bool success)
        {
            if (success)
            {
                PlayerData.SocialAutoLogin = true;
                CheckAndAwardInProgress();
            }
            else
            {
                PlayerData.SocialAutoLogin = false;
                Log.Warning("Failed to authenticate Google Play");
            }
            PlayerData.OnValuesChanged();
            if (callback != null)
            {
                callback(success);
            }
        });
    }

    public static void Logout()
    {
        // Only the Play Games session ends; the progress and done lists stay as they are.
        PlayGamesPlatform.Instance.SignOut();
        UIMgr.MsgBoxOK(new UIMsgBoxOK.Param
        {
            message = LocConfig.Instance.facebookLogoutSuccess
        });
    }

    public static void CheckAndAwardInProgress()
    {
        if (achievementsProgress == null)
        {
            return;
        }
        Log.Debug("AchievementsMgr: Checking all achievements in progress.");
        foreach (KeyValuePair<Achievement.Event, int> item in achievementsProgress)
        {
            CheckForAccomplish(item.Key, item.Value);
        }
    }

    public static void LoadProgressDict(IDictionary dict)
    {
        if (dict == null)
        {
            Log.Debug("AchievementsMgr: No achievements in progress. Aborting load.");
            return;
        }
        if (achievementsProgress == null)
        {
            achievementsProgress = new Dictionary<Achievement.Event, int>();
        }
        foreach (DictionaryEntry dictionaryEntry in dict)
        {
            // Keys are parsed by enum name and values through their string form, so "PopBubble"
            // with "12" loads as PopBubble = 12. An unknown name or a non-numeric value throws,
            // and Add throws for an event that is already present.
            achievementsProgress.Add((Achievement.Event)Enum.Parse(typeof(Achievement.Event), dictionaryEntry.Key.ToString()), int.Parse(dictionaryEntry.Value.ToString()));
        }
        Log.Debug("AchievementsMgr: ProgressDict loaded");
    }

    public static void LoadDoneList(IList list)
    {
        if (list == null)
        {
            Log.Debug("AchievementsMgr: No achievements done. Aborting load.");
            return;
        }
        if (achievementsDone == null)
        {
            achievementsDone = new List<string>();
        }
        foreach (object current in list)
        {
            // A null element ends the load at that point, while empty strings are skipped.
            if (current == null)
            {
                return;
            }
            string text = Convert.ToString(current);
            if (!string.IsNullOrEmpty(text))
            {
                achievementsDone.Add(text);
            }
        }
        Log.Debug("AchievementsMgr: DoneList loaded");
    }

    public static IDictionary ToProgressDict()
    {
        // Returns the live dictionary rather than a copy, so later reports change what the caller
        // holds.
        return achievementsProgress;
    }

    public static IList ToDoneList()
    {
        return achievementsDone;
    }

    public static void Report(Achievement.Event ae, int value = 1, ReportType reportType = ReportType.Increment)
    {
        if (achievementsProgress == null)
        {
            achievementsProgress = new Dictionary<Achievement.Event, int>();
        }
        // The first report of an event stores value whatever the report type; after that,
        // Increment adds and Set overwrites. For example, Increment 1 twice gives 2, and a
        // following Set 5 gives 5.
        if (!achievementsProgress.ContainsKey(ae))
        {
            achievementsProgress.Add(ae, value);
        }
        else
        {
            switch (reportType)
            {
                case ReportType.Increment:
                    achievementsProgress[ae] += value;
                    break;
                case ReportType.Set:
                    achievementsProgress[ae] = value;
                    break;
            }
        }
        // Progress made while signed out is checked only at the next Login.
        if (Social.localUser.authenticated)
        {
            CheckForAccomplish(ae, achievementsProgress[ae]);
        }
    }

    private static void Accomplish(Achievement a)
    {
        if (a == null)
        {
            return;
        }
        if (achievementsDone == null)
        {
            achievementsDone = new List<string>();
        }
        string id = AchievementToID(a);
        achievementsDone.Add(id);
        Log.Debug("Congratulations! You've accomplished {0} with id {1} and achievId {2}", I2LocUtil.Get(a.locName), id, a.gPlayGamesID);
    }

    private static void CheckForAccomplish(Achievement.Event ae, int value)
    {
        if (achievementsProgress == null)
        {
            return;
        }
        if (!achievementsProgress.ContainsKey(ae))
        {
            return;
        }
        // Reads the stored counter, so every threshold at or below the current progress comes
        // back, including ones already unlocked; the done list filters those out.
        List<Achievement> achievements = AchievementsConfig.Instance.GetAchievements(ae, achievementsProgress[ae]);
        if (achievements == null)
        {
            return;
        }
        if (achievementsDone == null)
        {
            achievementsDone = new List<string>();
        }
        foreach (Achievement item in achievements)
        {
            string id = AchievementToID(item);
            bool isDone = false;
            // The done list is scanned one entry at a time, comparing IDs by string equality.
            foreach (string done in achievementsDone)
            {
                if (!id.Equals(done))
                {
                    continue;
                }
                isDone = true;
                break;
            }
            if (!isDone)
            {
                // The ID is recorded as done before any report. Entries without a Play Games ID
                // are recorded but never reported.
                Accomplish(item);
                if (!string.IsNullOrEmpty(item.gPlayGamesID))
                {
                    ReportProgress(item.gPlayGamesID);
                }
            }
        }
    }

    private static string AchievementToID(Achievement a)
    {
        if (a == null)
        {
            return null;
        }
        return a.eventType + "_" + a.intValue;
    }

    private static void ReportProgress(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return;
        }
        // A progress of 100 marks the achievement as fully unlocked. The result is only logged: a
        // failed report is not retried, and its ID stays in the done list.
        Social.ReportProgress(id, 100.0, delegate(bool success)
        {
            if (success)
            {
                Log.Debug("Reported id {0} success!", id);
            }
            else
            {
                Log.Warning("Failed to report id {0}", id);
            }
        });
    }
}
