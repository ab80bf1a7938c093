/*
 * Holds one cooldown timer per Type, created in enum order so each Type's numeric value is its
 * index in the list. Durations come from GlobalConfig when its instance exists, otherwise from
 * fixed second counts. LoadList and ToList convert the timers from and to a list of dictionaries,
 * matched by position.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AppointmentSet
{
    public enum Type
    {
        TimedReward,
        AdChest,
        AdFreeLife,
    }

    /// <summary>
    /// Indexed by (int)Type; the constructor's order keeps this true, so entries must not be
    /// reordered or removed.
    /// </summary>
    List<Torrobex.Game.Appointment> set = new List<Torrobex.Game.Appointment>();
    /// <summary>
    /// Reused by ToList, so each call clears and refills the list returned by the previous call.
    /// </summary>
    List<IDictionary> outList = new List<IDictionary>();

    public AppointmentSet()
    {
        foreach (Type t in System.Enum.GetValues(typeof(Type)))
        {
            Torrobex.Game.Appointment a = new Torrobex.Game.Appointment(GetDefaultDuration(t));

            if (a != null)
            {
                // Every timer shares one identifier and carries its type's name, such as
                // "AdChest", as attribute.
                a.SwrveUID = "Appointment";
                a.SwrveAttr = t.ToString();
            }

            set.Add(a);
        }
    }

    int GetDefaultDuration(Type t)
    {
        switch (t)
        {
            case Type.TimedReward:  if (GlobalConfig.Instance != null) return GlobalConfig.Instance.timedRewardInterval; else return 14400; // 4 hours
            case Type.AdChest:      if (GlobalConfig.Instance != null) return GlobalConfig.Instance.adsSecondsInterval; else return 3600; // 1 hour
            case Type.AdFreeLife:   return 86400; // 24 hours
            // Zero is reached only for values outside the enum.
            default:                return 0;
        }
    }

    public Torrobex.Game.Appointment Get(Type t)
    {
        int i = (int)t;
        // Out-of-range values return null instead of throwing, so callers must handle null.
        if (i >= set.Count) return null;
        if (i < 0) return null;

        return set[i];
    }

    public void ForceDone() 
    {
    	foreach (Torrobex.Game.Appointment a in set)
        {
        	if (a == null) continue;
        	a.ForceDone();
        }
    }

    public void LoadList(IList list)
    {
        if (list == null) return;
        if (set == null) return;

        int i = -1;
        // Entries match timers by position: entry 0 loads TimedReward, entry 1 AdChest; null
        // entries keep that timer's state and extra entries are ignored.
        foreach (object o in list)
        {
            ++i;
            if (o == null) continue;
            if (i >= set.Count) break;
            if (i < 0) continue;
            if (set[i] == null) continue;
            set[i].LoadDictionary((IDictionary)o);
        }
    }

    public IList ToList()
    {
        outList.Clear();

        foreach (Torrobex.Game.Appointment a in set)
        {
            outList.Add(a.ToDictionary());
        }

        return outList;
    }
}
