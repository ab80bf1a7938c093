/*
 * Lets the player pick a birth month and day with up and down buttons that wrap at each end, and
 * shows the matching horoscope sign as text and as a sprite. Every change goes through
 * RefreshText, which recomputes the sign, so sign always matches the date on screen. OnNext stores
 * that sign in PlayerData, saves and closes the screen.
 */
using UnityEngine;
using UnityEngine.UI;
using Torrobex.Game;

/// <summary>
/// UI for entering the birthday of the player.
/// </summary>
public class UIDateEntry : MonoBehaviour
{
    [SerializeField]
    private Text textMonth;

    [SerializeField]
    private Text textDay;
    
    [SerializeField]
    private Text textSign;

    [SerializeField]
    private Image imageSign;
    
    private int month;
    private int day;
    
    /// <summary>
    /// Indexed by month - 1. February allows 29 days because no year is chosen.
    /// </summary>
    private int[] daysOfMonth = {
        31, 29, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31
    };
    
    private Horoscope.Sign sign;
    
    ////// Lifecycle /////////////////////
    
    private void Start()
    {
        // Starts from January
        month = 1;
        day = 1;
        RefreshText();        
    }

    ////// Actions /////////////////////

    public void OnNext()
    {
        // Swrve:
        // Tutorial - Birthdate (Info) (Basic.Tutorial.5)
        SwrveHelper.Instance.NamedEventTriggerOnce("Tutorial.Bday");
        // Set internal data
        PlayerData.SetSign(sign.ToString());
        PlayerData.Save();
        UIMgr.Close(name);
    }

    public void OnMonthUp()
    {
        if (month >= 12) {
            month = 1;
        }
        else {
            month++;
        }
        // Changing the month keeps the day, so the day is clamped first. For example, going down
        // from March 31 gives February 29.
        ClampDay();
        RefreshText();
    }
    
    public void OnMonthDown()
    {
        if (month <= 1) {
            month = 12;
        }
        else {
            month--;
        }
        ClampDay();
        RefreshText();
    }

    // Call this after month is changed.
    // Don't let day hit 31 on June.
    private void ClampDay()
    {
        // month stays between 1 and 12, so the index stays between 0 and 11.
        int max = daysOfMonth[month - 1];
        if (day < 1) {
            day = 1;
        }
        if (day > max) {
            day = max;
        }
    }

    public void OnDayUp()
    {
        int max = daysOfMonth[month - 1];
        // The day wraps within the current month. For example, up from April 30 gives April 1, and
        // down from 1 gives 30.
        if (day >= max) {
            day = 1;
        }
        else {
            day++;
        }
        RefreshText();
    }
    
    public void OnDayDown()
    {
        int max = daysOfMonth[month - 1];
        if (day <= 1) {
            day = max;
        }
        else {
            day--;
        }
        RefreshText();
    }

    private void RefreshText()
    {
        textMonth.text = month.ToString();
        textDay.text = day.ToString();
        OnCheckSign();
    }

    private void OnCheckSign()
    {
        // Recomputed on every date change, so OnNext always saves the sign that is shown.
        sign = Horoscope.GetSign(month, day);
        // Refresh sign ui.
        if (imageSign != null) {
            imageSign.sprite = HoroscopeConfig.Instance.GetSprite(sign);
        }
        if (textSign != null) {
            textSign.text = Horoscope.GetLoc(sign);
        }
    }
}
