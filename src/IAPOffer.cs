/*
 * Tracks one timed in-app purchase offer through three states: idle (no resource), pending
 * (resource set by OnRecvMsg but not started) and running (Start called and expire set). OnRecvMsg
 * takes the offer id from the first button action of an incoming message. Start then begins the
 * countdown and opens the offer UI. Update, called each frame, ends the offer at expiry and adds
 * its id to the comma-separated seen list, so that id is not accepted again. LoadDictionary and
 * ToDictionary carry the four fields to and from a save dictionary.
 */
using Swrve.Messaging;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Altitude;
using Torrobex.Game;

/// <summary>
/// Individual IAP offer.
/// </summary>
public class IAPOffer
{
    /// <summary>
    /// Zero ticks means no countdown is running; Reset restores this value.
    /// </summary>
    public DateTime expire = new DateTime(0);
    public string resource;
    /// <summary>
    /// Comma-separated ids of offers that have run to expiry; IsSeen checks incoming ids against
    /// this list.
    /// </summary>
    public string seen;
    public bool started;
    /// <summary>
    /// Seconds of unscaled time until Update next compares the clock with expire. It is not saved
    /// and starts at zero, so the first running frame checks at once.
    /// </summary>
    private float updateInterval;

    public IAPOffer()
    {
    }

    public void LoadDictionary(IDictionary dict)
    {
        if (dict == null)
            return;
        
        // expire is stored as text and parsed only when non-empty. A failed DateTime.TryParse
        // leaves expire at the zero DateTime, so a running offer expires at the next Update check.
        string expireStr = string.Empty;
        SaveUtil.Assign(dict, "expire", ref expireStr);
        SaveUtil.Assign(dict, "resource", ref resource);
        SaveUtil.Assign(dict, "seen", ref seen);
        SaveUtil.Assign(dict, "started", ref started);

        if (!string.IsNullOrEmpty(expireStr))
            DateTime.TryParse(expireStr, out expire);
    }

    /// <summary>
    /// One dictionary is reused, so every ToDictionary call returns the same object, and it
    /// reflects later calls.
    /// </summary>
    private Dictionary<string, object> outDict = new Dictionary<string, object>();

    public IDictionary ToDictionary()
    {
        // Keys are seeded with Add, which throws on a duplicate key; the Count guard limits
        // seeding to the first call.
        if (outDict.Count <= 0)
        {
            InitDictionary();
        }

        outDict["expire"] = expire.ToString(PlayerData.culture);
        outDict["seen"] = seen;
        outDict["resource"] = resource;
        outDict["started"] = started;

        return outDict;
    }

    void InitDictionary()
    {
        outDict.Add("expire",  string.Empty);
        outDict.Add("seen", string.Empty);
        outDict.Add("resource", string.Empty);
        outDict.Add("started", false);
    }

    /// <summary>
    /// Returns false and changes nothing when the offer is already running, none is pending,
    /// GSMap.Instance is null, or the DurationSecs attribute is missing or not positive.
    /// </summary>
    public bool Start()
    {
        if (started)
            return false;
        if (string.IsNullOrEmpty(resource))
            return false;
        if (GSMap.Instance == null)
            return false;
        
        int dur = SwrveHelper.Instance.GetResourceAttribute(resource, "DurationSecs", 0);
        if (dur <= 0)
        {
            Log.Warning("Skipping IAM {0}. DurationSecs is invalid", resource);
            return false;
        }
        
        // Example: DurationSecs 3600 sets expire one hour after TimeMgr.Now. Setting started also
        // makes a second Start return false.
        expire = TimeMgr.Now.AddSeconds(dur);
        started = true;
        UIMgr.Open("UIIAPOffer");

        string eventName = "IAPOffer." + resource;
        GameUtilSGX.NamedEventWithProgress(eventName);

        return true;
    }
    
    #region Core
    
    /// <summary>
    /// Takes the message as the pending offer only if its first button action contains IAPOffer, no
    /// offer is pending or running, and the action is not in seen. Each rejection is logged and
    /// leaves state unchanged.
    /// </summary>
    public void OnRecvMsg(SwrveMessageFormat format)
    {
        Log.Debug("IAM Received");

        if (format == null)
        {
            Log.Warning("Skipping IAM. Invalid format");
            return;
        }
        
        if (format.Buttons.Count <= 0)
        {
            Log.Warning("Skipping IAM. No Buttons");
            return;
        }
        
        // The whole action string becomes the resource id: Start looks up DurationSecs under it,
        // and Reset appends it to seen.
        string res = format.Buttons[0].Action;

        if (res.IndexOf("IAPOffer") < 0)
        {
            Log.Warning("Skipping IAM {0}. No Deep Links", res);
            return;
        }
        if (!string.IsNullOrEmpty(resource))
        {
            Log.Warning("Skipping IAM {0}. Another offer is active", res);
            return;
        }
        if (IsSeen(res))
        {
            Log.Debug("Skipping IAM {0}. offer already seen", res);
            return;
        }

        resource = res;
        started = false;
    }
    
    /// <summary>
    /// Expiry is checked about once per second of unscaled time, so pausing or changing timeScale
    /// does not delay it. Between the real expiry and the next check, GetTimeLeft can be slightly
    /// negative.
    /// </summary>
    public void Update()
    {
        if (!started)
            return;

        if (updateInterval <= 0f)
        {
            if (TimeMgr.Now.CompareTo(expire) >= 0)
                Reset();
            
            updateInterval = 1f;
        }
        else updateInterval -= Time.unscaledDeltaTime;
    }
    
    private bool IsSeen(string res)
    {
        // A null or empty seen list means no offer has expired yet.
        if (string.IsNullOrEmpty(seen))
            return false;

        char[] comma = new char[]{','};
        string[] ss = seen.Split(comma);
        foreach (string s in ss)
        {
            if (Util.StringCompare(res, s, true) == 0)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Called only from Update at expiry. Example: seen A and resource B give pending A,B, which
    /// the loop rejoins into seen A,B. Afterwards the offer is idle, so OnRecvMsg can accept a new
    /// one.
    /// </summary>
    void Reset()
    {
        if (string.IsNullOrEmpty(seen))
        {
            seen = resource;
        }
        else
        {
            string pending = seen +"," + resource;
            
            char[] comma = new char[]{','};
            string[] ss = pending.Split(comma);
            for (int i = 0; i < ss.Length; i++)
            {
                if (i > 0)
                    seen = seen +"," + ss[i];
                else
                    seen = ss[i];
            }
        }

        resource = string.Empty;
        expire = new DateTime(0);
        started = false;
    }
    
    public TimeSpan GetTimeLeft()
    {
        // Returns zero while idle or pending.
        if (!started)
            return new TimeSpan(0);
        if (string.IsNullOrEmpty(resource))
            return new TimeSpan(0);
        
        return expire - TimeMgr.Now;
    }

    public bool HasPending()
    {
        // True only in the pending state, where OnRecvMsg has stored a resource that Start has not
        // yet begun.
        if (started)
            return false;
        if (string.IsNullOrEmpty(resource))
            return false;

        return true;
    }

    #endregion Core
}
