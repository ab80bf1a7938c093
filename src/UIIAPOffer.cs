/*
 * Fills each item slot once from the running offer's resource and slot index. Every frame it then
 * redraws the countdown and closes the screen when no time is left.
 */
using UnityEngine;
using UnityEngine.UI;
using Torrobex.Game;

/// <summary>
/// The started limited-time offer (PlayerData.iapOffer): its items and countdown; closes when it
/// runs out.
/// </summary>
public class UIIAPOffer : MonoBehaviour
{
    [SerializeField] private UIIAPOfferItem[] items;
    [SerializeField] private Text textTime;

    private void Start()
    {
        if (items == null)
            return;
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i] != null)
                items[i].Init(PlayerData.iapOffer.resource, i);
        }
    }

    private void Update()
    {
        System.TimeSpan left = PlayerData.iapOffer.GetTimeLeft();
        if (left.TotalSeconds <= 0)
        {
            UIMgr.Close(name);
            return;
        }
        // Hours come from TotalHours, so a day or more shows in full, such as 26:05:09 instead of
        // 02:05:09.
        if (textTime != null)
            textTime.text = string.Format("{0:00}:{1:00}:{2:00}", (int)left.TotalHours, left.Minutes, left.Seconds);
    }

    public void OnButtonClose()
    {
        UIMgr.Close(name);
    }
}
