using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Torrobex.Game;

/// <summary>
/// The map's timed chest: while the TimedReward cooldown runs it shows the time left; once done, a
/// watched ad (which restarts the cooldown) opens the chest's prize in UIMysteryBoxFound.
/// </summary>
public class UITimedReward : MonoBehaviour
{
    [SerializeField] private Text textTimeLeft;
    [SerializeField] private GameObject buttonAd;

    void Start()
    {
        AdsUtil.OnFinishedAd += OnFinishedAd;
        StartCoroutine("UpdateCR");
    }

    void OnDestroy()
    {
        AdsUtil.OnFinishedAd -= OnFinishedAd;
    }

    IEnumerator UpdateCR()
    {
        Appointment appt = PlayerData.appointments.Get(AppointmentSet.Type.TimedReward);
        while (true)
        {
            if (textTimeLeft != null)
                textTimeLeft.text = UIMap.GetTimeSpanStrShort(appt.TimeLeft);
            if (buttonAd != null)
                buttonAd.SetActive(AdsUtil.IsAvailable(AdsUtil.Type.TimedReward));
            yield return new WaitForSeconds(1.0f);
        }
    }

    public void OnButtonAd()
    {
        if (!AdsUtil.IsAvailable(AdsUtil.Type.TimedReward))
            return;
        AdsUtil.WatchAd(AdsUtil.Type.TimedReward);
    }

    void OnFinishedAd(bool success)
    {
        if (success)
            UIMgr.Open("UIMysteryBoxFound");
        else
            UIMsgBoxOK.Open("Generic/WatchAdFail");
    }
}
