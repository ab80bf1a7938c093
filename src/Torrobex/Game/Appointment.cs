/*
 * Tracks a cooldown as a single end time compared against TimeMgr.Now. Reset moves the end
 * duration seconds ahead, and ForceDone moves it to the earliest DateTime so the cooldown counts
 * as done. The end time round-trips through a save dictionary as an ISO 8601 string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Torrobex.Game {
/// <summary>
/// Cooldown: after Reset it is not done for the duration, then done until the next Reset.
/// </summary>
public class Appointment
{
    public string SwrveUID;
    public string SwrveAttr;

    int duration;
    DateTime end = new DateTime(0);
    Dictionary<string, object> outDict = new Dictionary<string, object>();

    public Appointment(int durationSeconds)
    {
        duration = durationSeconds;
    }

    public bool IsDone
    {
        get { return TimeMgr.Now.CompareTo(end) >= 0; }
    }

    /// <summary>
    /// Zero once done.
    /// </summary>
    public TimeSpan TimeLeft
    {
        get { return IsDone ? TimeSpan.Zero : end - TimeMgr.Now; }
    }

    public void Reset()
    {
        end = TimeMgr.Now.AddSeconds(duration);
    }

    public void ForceDone()
    {
        end = new DateTime(0);
    }

    public void LoadDictionary(IDictionary dict)
    {
        string endStr = null;
        SaveUtil.Assign(dict, "end", ref endStr);
        // An unparseable string leaves end at DateTime's earliest value, so the cooldown reads as
        // done.
        if (!string.IsNullOrEmpty(endStr))
            DateTime.TryParse(endStr, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out end);
    }

    public IDictionary ToDictionary()
    {
        // The same dictionary is refilled and returned on every call.
        outDict["end"] = end.ToString("o", CultureInfo.InvariantCulture);
        return outDict;
    }
}
}
