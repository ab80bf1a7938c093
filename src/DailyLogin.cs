using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Torrobex.Game;

/// <summary>
/// The player's daily login streak. The first login ever counts 0; each following day adds one,
/// a missed day starts the streak again at 1.
/// </summary>
public class DailyLogin
{
    int loginCount = 0;
    DateTime lastLogin = DateTime.MinValue;
    Dictionary<string, object> outDict = new Dictionary<string, object>();

    public int LoginCount { get { return loginCount; } }

    /// <summary>
    /// Set by a login on a new day; the daily reward screen clears it.
    /// </summary>
    public bool IsNewLogin { get; set; }

    public void ResetLoginCount()
    {
        loginCount = 0;
    }

    /// <summary>
    /// True when today is a new day since the last login (or force is set).
    /// </summary>
    public bool Login(DateTime today, bool force)
    {
        today = today.Date;
        if (!force && today <= lastLogin)
            return false;

        if (lastLogin != DateTime.MinValue)
        {
            if (today == lastLogin.AddDays(1) || force && today == lastLogin)
                loginCount++;
            else
                loginCount = 1;
        }
        lastLogin = today;
        IsNewLogin = true;
        return true;
    }

    public void LoadDictionary(IDictionary dict)
    {
        if (dict == null)
            return;
        string last = null;
        SaveUtil.Assign(dict, "loginCount", ref loginCount);
        SaveUtil.Assign(dict, "lastLogin", ref last);
        if (!string.IsNullOrEmpty(last))
            DateTime.TryParse(last, CultureInfo.InvariantCulture, DateTimeStyles.None, out lastLogin);
    }

    public IDictionary ToDictionary()
    {
        outDict["loginCount"] = loginCount;
        outDict["lastLogin"] = lastLogin.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        return outDict;
    }
}
