using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A countdown shown as separate days, hours, minutes and seconds digits; a past time shows zeros.
/// </summary>
public class UITimerGroup : MonoBehaviour
{
    [SerializeField] private Text textDays;
    [SerializeField] private Text textHours;
    [SerializeField] private Text textMinutes;
    [SerializeField] private Text textSeconds;

    public void SetTimeValue(TimeSpan ts)
    {
        if (ts < TimeSpan.Zero)
            ts = TimeSpan.Zero;
        if (textDays != null)
            textDays.text = ts.Days.ToString();
        if (textHours != null)
            textHours.text = ts.Hours.ToString("00");
        if (textMinutes != null)
            textMinutes.text = ts.Minutes.ToString("00");
        if (textSeconds != null)
            textSeconds.text = ts.Seconds.ToString("00");
    }
}
