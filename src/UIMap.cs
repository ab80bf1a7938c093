/*
 * Keeps the world-map HUD in step with player data: the life button, unlimited-lives timer, inbox
 * badge, quest badge, zone progress, and the timed-reward, offer and dungeon buttons. Awake
 * subscribes to the static message and player-data events, Start fills everything once and then
 * starts four coroutines that poll their timers every 0.5 or 1 second for as long as the object
 * lives. Button handlers open other screens by name through UIMgr, load a scene or show dialogs.
 * Zone progress is pushed in from outside through SetZoneProgress and IncZoneProgress, which share
 * the stored progCurr, progMax and progChunk fields.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Torrobex.Game;

public class UIMap : MonoBehaviour
{
    [SerializeField]
    Button lifeButton;

    [SerializeField]
    Image lifePlus;

    [SerializeField]
    Image inboxNotif;

    [SerializeField]
    Image imageQuest;

    [SerializeField]
    Text inboxCount;

    [SerializeField]
    Text textUnliLives;

    [SerializeField]
    Text textLives;

    [SerializeField]
    GameObject newQuestGroup;

    [Header("Zone Progress")]
    [SerializeField]
    List<Image> zoneIcons;

    [SerializeField]
    List<Text> zoneProgressFractions;

    [SerializeField]
    GameObject zoneProgressGroup;

    [Space(10)]
    [SerializeField]
    Button rewardButton;

    [SerializeField]
    Text rewardTimeLeft;

    [SerializeField]
    Button offerButton;

    [SerializeField]
    Text offerTimeLeft;

    [SerializeField]
    Button dungeonButton;

    [SerializeField]
    Text dungeonTimeLeft;

    [SerializeField]
    Button moreGamesButton;

    /// <summary>
    /// Cap on lives when GlobalConfig.Instance is null; otherwise Start overwrites it with maxLife
    /// before the first OnDataChanged call compares against it.
    /// </summary>
    int lifeMax = 5;

    public GameObject starsDest;

    //-------------------------------------------------------------------------
    void Awake()
    {
        // Both events are static, so the handlers stay registered beyond this object unless
        // OnDestroy removes them.
        MessageMgr.OnMessagesUpdate += OnMessagesUpdate;
        PlayerData.onChanged += OnDataChanged;
    }

    //-------------------------------------------------------------------------
    void OnDestroy()
    {
        // Removes the same handlers added in Awake so the static events no longer call into a
        // destroyed component.
        MessageMgr.OnMessagesUpdate -= OnMessagesUpdate;
        PlayerData.onChanged -= OnDataChanged;
    }

    //-------------------------------------------------------------------------
    void Start()
    {
        // This must run before OnDataChanged below, since the life-button state depends on
        // lifeMax.
        if (GlobalConfig.Instance != null)
        {
            lifeMax = GlobalConfig.Instance.maxLife;
        }

        // Called directly once so the widgets show current values without waiting for the first
        // event.
        OnDataChanged();
        OnMessagesUpdate();
        // Coroutines are started by name; each loops forever with its own wait and ends only when
        // the object is disabled or destroyed.
        StartCoroutine("UpdateRewardTimeCR");
        StartCoroutine("UpdateIAPOfferCR");
        StartCoroutine("UpdateUnliLivesCR");
        StartCoroutine("UpdateDungeonCR");

        // If player has played the game enough to reach
        // the minimum level to unlock timed reward,
        // then we activate it.
        if(!PlayerData.TimedChestActive && GlobalConfig.Instance != null &&
            PlayerData.levelProgress.Reached >= GlobalConfig.Instance.timedRewardLevel)
        {
            // The flag is only ever set to true here, so once the reached level passes the
            // threshold the reward button stays shown on later visits.
            PlayerData.TimedChestActive = true;
        }

        if(rewardButton != null)
            rewardButton.gameObject.SetActive(PlayerData.TimedChestActive);

        // More Games
        if (moreGamesButton != null)
        {
            // The button is shown only when the inventory holds at least one "MoreGames" item.
            int qty = PlayerData.inventory.Get("MoreGames");
            bool isActive = qty > 0;
            moreGamesButton.gameObject.SetActive(isActive);
        }
    }

    //-------------------------------------------------------------------------
    IEnumerator UpdateUnliLivesCR()
    {
        // Without the countdown text the coroutine ends at once and textLives keeps whatever
        // visibility it had.
        if (textUnliLives == null)
            yield break;

        while(true)
        {
            TimeSpan ts = PlayerData.GetUnliLivesTimeLeft();
            // The two texts swap: while unlimited lives remain the countdown is shown and the
            // normal lives text is hidden, and the reverse once the time is up.
            if(ts.TotalSeconds <= 0)
            {
                textUnliLives.gameObject.SetActive(false);
                
                if(textLives != null)
                    textLives.gameObject.SetActive(true);
            }
            else
            {
                textUnliLives.gameObject.SetActive(true);
                textUnliLives.text = GetTimeSpanStrShort(ts);

                if(textLives != null)
                    textLives.gameObject.SetActive(false);
            }

            // Polled once per second, so the countdown text changes at most once per second.
            yield return new WaitForSeconds(1.0f);
        }
    }

    //-------------------------------------------------------------------------
    IEnumerator UpdateIAPOfferCR()
    {
        while (true)
        {
            // The offer button is visible only while time is left; GetTimeSpanStrShort gives an
            // empty string at zero or below, so the text is cleared too.
            TimeSpan ts = PlayerData.iapOffer.GetTimeLeft();

            if (offerTimeLeft != null)
                offerTimeLeft.text = GetTimeSpanStrShort(ts);

            if (offerButton != null)
                offerButton.gameObject.SetActive(ts.TotalSeconds > 0);

            yield return new WaitForSeconds(1.0f);
        }
    }

    //-------------------------------------------------------------------------
    IEnumerator UpdateRewardTimeCR()
    {
        // The appointment is looked up once; if none exists the coroutine ends and neither the
        // timer text nor the pulse animation is ever updated.
        Appointment appt = PlayerData.appointments.Get(AppointmentSet.Type.TimedReward);
        if (appt == null)
            yield break;

        while (true)
        {
            // While the button is hidden the loop waits an extra 0.1 s before carrying on with the
            // update anyway.
            if (rewardButton != null && !rewardButton.gameObject.activeInHierarchy)
            {
                yield return new WaitForSeconds (0.1f);
            }

            SetTimedRewardTime();

            if (rewardButton != null)
            {
                // The button's normalTrigger doubles as stored state so the animator trigger fires
                // only on a change: done with "Normal" switches to "NormalPulse", and not done
                // with anything else switches back to "Normal".
                string triggerPrev = rewardButton.animationTriggers.normalTrigger;
                bool isDone = appt.IsDone;
                // Trigger start
                if (isDone && triggerPrev == "Normal")
                {
                    string trigger = "NormalPulse";
                    rewardButton.animationTriggers.normalTrigger = trigger;
                    rewardButton.animator.SetTrigger(trigger);
                }
                // Trigger end
                else if (!isDone && triggerPrev != "Normal")
                {
                    string trigger = "Normal";
                    rewardButton.animationTriggers.normalTrigger = trigger;
                    rewardButton.animator.SetTrigger (trigger);
                }
            }

            // The reward timer and pulse state are refreshed twice a second.
            yield return new WaitForSeconds (0.5f);
        }
    }

    //-------------------------------------------------------------------------
    IEnumerator UpdateDungeonCR()
    {
        DungeonConfig dc = DungeonConfig.Instance;
        if(dc == null)
            yield break;

        while(true)
        {
            // The dungeon button follows DungeonConfig.IsActive each second; the time text is only
            // rewritten while active and keeps its last value otherwise.
            bool isActive = dc.IsActive();
            if(dungeonButton != null)
                dungeonButton.gameObject.SetActive(isActive);
            
            if(dungeonTimeLeft != null && isActive)
            {
                TimeSpan ts = dc.GetTimeLeft();
                dungeonTimeLeft.text = GetTimeSpanStrShort(ts);
            }

            yield return new WaitForSeconds(1.0f);
        }
    }

    //-------------------------------------------------------------------------
    void OnGainFocus()
    {
        // Refreshes the life controls, then recounts quest badges and may request friend level
        // data.
        OnDataChanged();
        
        UpdateNewQuestGroup();
        CheckOnLevelReachedUpdate();
    }

    //-------------------------------------------------------------------------
    void OnDataChanged()
    {
        // For example with lifeMax 5 and 5 lives the life button is disabled and the plus icon
        // hidden; at 4 lives both are enabled again.
        bool isMax = PlayerData.GetLife() >= lifeMax;

        if(lifeButton != null)
            lifeButton.interactable = !isMax;

        if(lifePlus != null)
            lifePlus.gameObject.SetActive(!isMax);

        // Sign.Null means no sign chosen; the quest image then keeps whatever sprite it already has.
        if(imageQuest != null && PlayerData.GetSign() != Horoscope.Sign.Null)
            imageQuest.sprite = HoroscopeConfig.Instance.GetSprite(PlayerData.GetSign());
    }

    //-------------------------------------------------------------------------
    void OnMessagesUpdate()
    {
        int count_all = MessageMgr.messages.Count;
        // The badge number is capped at 9: with 12 messages the badge is shown with "9", and with
        // 0 it is hidden.
        int count_max = count_all > 9 ? 9 : count_all;

        if (inboxNotif != null)
            inboxNotif.gameObject.SetActive (count_all > 0);

        if(inboxCount != null)
            inboxCount.text = count_max.ToString();
    }

    //-------------------------------------------------------------------------
    public void OnExitButton()
    {
        UIMsgBoxYesNo.Param p = new UIMsgBoxYesNo.Param ();
        if (LocConfig.Instance != null)
        {
            p.message = LocConfig.Instance.quitConfirm;
        }

        // The data is saved before quitting; if LocConfig.Instance is null the dialog keeps its
        // default message.
        p.onYes = delegate {

            PlayerData.Save();
            Application.Quit();
        };

        UIMgr.MsgBoxYesNo(p);
    }

    //-------------------------------------------------------------------------
    public void OnCoinsBtn()
    {
        UIMgrHelper.OpenStore(StoreConfig.Item.Type.Coins, "UIMap");
    }

    //-------------------------------------------------------------------------
    public void OnGemsBtn()
    {
        UIMgrHelper.OpenStore(StoreConfig.Item.Type.Gems, "UIMap");
    }

    //-------------------------------------------------------------------------
    public void OnZoneProgressBtn()
    {
        UIMgr.Open("UIMapZoneGate");
    }

    //-------------------------------------------------------------------------
    public void OnFriendMatchBtn()
    {
        UIMgr.Open ("UIFriendMatch");
    }

    //-------------------------------------------------------------------------
    public void OnRewardBtn()
    {
        UIMgr.Open ("UITimedReward");
    }

    //-------------------------------------------------------------------------
    public void OnMoreGamesBtn()
    {
        UIMgr.Open("UIPromo");
    }

    //-------------------------------------------------------------------------
    public void OnAchievementBtn()
    {
        // Authenticated users get the platform achievements UI and a tracked visit event;
        // otherwise only a login attempt is made.
        if (Social.localUser.authenticated)
        {
            // Show the default achievements UI.
            Social.ShowAchievementsUI();
            GameUtilSGX.NamedEventWithProgress("Achievements.Visit");
        }
        else
        {
            // Try to login.
            AchievementsMgr.Login(null);
        }
    }

    //-------------------------------------------------------------------------
    public void OnDungeonBtn()
    {
        // The analytics payload is filled with general and dungeon progress before the visit event
        // is sent, then the dungeon scene is loaded.
        Dictionary<string, string> payload = new Dictionary<string, string>();
        GameUtilSGX.AddPayloadProgress(ref payload);
        GameUtilSGX.AddPayloadProgressDungeon(ref payload);
        SwrveHelper.Instance.NamedEvent("Dungeon.Visit", payload);

        // Load Dungeon
        SceneMgr.Instance.Load("SevenStars");
    }

    //-------------------------------------------------------------------------
    public void IncZoneProgress()
    {
        // Passing null keeps the chunk stored by an earlier SetZoneProgress call, and the
        // increment starts from the stored unclamped progCurr.
        SetZoneProgress(progCurr + 1, progMax, null);
    }

    //-------------------------------------------------------------------------
    int progCurr;

    //-------------------------------------------------------------------------
    int progMax;

    //-------------------------------------------------------------------------
    MapChunk progChunk;

    //-------------------------------------------------------------------------
    public void SetZoneProgress(int curr, int max, MapChunk chunk)
    {
        // A null chunk keeps the previous one, so later calls may update only the numbers.
        if (chunk != null)
        {
            progChunk = chunk;
        }
        // The raw values are stored before clamping, so IncZoneProgress keeps counting past max.
        progCurr = curr;
        progMax = max;

        // Only the displayed value is clamped: curr 7 with max 5 shows "5/5" while progCurr stays
        // 7.
        curr = Mathf.Clamp(curr, 0, max);

        string strFrac = string.Empty;
        // Once the chunk's zone is unlocked the localized completion text replaces the fraction.
        if (progChunk != null && progChunk.IsZoneUnlocked())
        {
            strFrac = I2LocUtil.Get("UIWell/LevelComplete");
        }
        else
        {
            strFrac = curr + "/" + max;
        }

        if (zoneProgressFractions != null)
        {
            foreach (Text text in zoneProgressFractions)
            {
                if (text == null)
                    continue;

                text.text = strFrac;
            }
        }

        Sprite spriteZoneIcon = null;
        if (progChunk != null)
        {
            spriteZoneIcon = progChunk.GetMapIconSprite();
        }

        // The icons keep their current sprite when there is no chunk or the chunk has no map icon.
        if (spriteZoneIcon != null && zoneIcons != null)
        {
            foreach (Image image in zoneIcons)
            {
                if (image == null)
                    continue;

                image.sprite = spriteZoneIcon;
            }
        }
    }

    //-------------------------------------------------------------------------
    public void ToggleZoneProgress(bool isActive)
    {
        if (zoneProgressGroup != null)
        {
            zoneProgressGroup.SetActive(isActive);
        }
    }

    //-------------------------------------------------------------------------
    public Sprite GetZoneSprite()
    {
        if (zoneIcons == null)
            return null;

        if (zoneIcons.Count <= 0)
            return null;

        // All icons get the same sprite in SetZoneProgress, so the first one stands for the zone.
        return zoneIcons[0].sprite;
    }

    //-------------------------------------------------------------------------
    void UpdateNewQuestGroup()
    {
        if (newQuestGroup == null)
            return;

        // The quest list can be null; hide the group then.
        if (QuestMgr.list == null)
        {
            newQuestGroup.SetActive(false);
            return;
        }

        // A quest counts if it is active and unseen, or seen but complete and unclaimed with a
        // reward other than Horoscope.
        int count_unseen = 0;
        foreach (Quest quest in QuestMgr.list)
        {
            if (!quest.IsActive())
                continue;
            
            bool isSeen = quest.IsSeen();
            bool hasClaim = !quest.IsClaimed() && quest.IsComplete();
            bool isHoroscope = quest.reward == Quest.RewardType.Horoscope;

            if (!isSeen)
            {
                ++count_unseen;
            }
            else if (hasClaim && !isHoroscope)
            {
                ++count_unseen;
            }
        }

        // With no counted quests the badge is hidden; otherwise the first Text under the group
        // shows the count.
        if (count_unseen == 0)
        {
            newQuestGroup.SetActive(false);
        }
        else
        {
            newQuestGroup.SetActive(true);

            Text text = newQuestGroup.GetComponentInChildren<Text>();
            if (text != null)
            {
                text.text = count_unseen.ToString();
            }
        }
    }

    //-------------------------------------------------------------------------
    void CheckOnLevelReachedUpdate()
    {
        GSMap gsmap = GSMap.Instance;
        if (gsmap == null)
            return;

        // The level-reached query runs only while the map has not yet updated its friend markers.
        if (gsmap.FriendMarkersUpdated)
            return;

        FlightHelper.QueryLevelReached();
    }

    //-------------------------------------------------------------------------
    void OnUserLogin (bool isSuccess)
    {
        // The handler removes itself on its first call, so each subscription handles one login
        // result.
        FBHelper.OnUserLogin -= OnUserLogin;

        if (isSuccess == true)
        {
            UIMsgBoxOK.Open (LocConfig.Instance.facebookLoginSuccess, delegate
            {
                UIMgr.Open("UIFriendMatch");
            });
        }
    }

    //-------------------------------------------------------------------------
    void SetTimedRewardTime()
    {
        Appointment appt = PlayerData.appointments.Get(AppointmentSet.Type.TimedReward);
        if (appt == null)
            return;

        if (rewardTimeLeft == null)
            return;

        // The text is written only when the formatted value changes, and cleared once the time
        // left reaches zero.
        TimeSpan timeLeft = appt.TimeLeft;
        if (timeLeft.TotalSeconds > 0)
        {
            string strTimeLeft = GetTimeSpanStrShort(timeLeft);
            if (Util.StringCompare(rewardTimeLeft.text, strTimeLeft) != 0)
                rewardTimeLeft.text = strTimeLeft;
        }
        else
        {
            if (!string.IsNullOrEmpty(rewardTimeLeft.text))
                rewardTimeLeft.text = string.Empty;
        }
    }

    //-------------------------------------------------------------------------
    public static string GetTimeSpanStrShort(TimeSpan ts)
    {
        // Zero or negative spans give an empty string, which callers use to blank their timer
        // texts.
        if (ts.TotalSeconds <= 0)
            return string.Empty;

        string strFormat = string.Empty;
        string strTimeLeft = string.Empty;

        // The largest non-zero unit picks a localized format with two fields, the second
        // zero-padded: 1 day 5 hours gives "1" and "05", and 1 hour 3 minutes gives "1" and "03".
        if (ts.Days > 0)
        {
            // TotalDays is cast to int, dropping the fraction, so 2.9 days shows as 2.
            int days = (int)ts.TotalDays;
            strFormat = I2LocUtil.Get("Generic/TimeFormatDH");
            strTimeLeft = string.Format(strFormat, 
                days.ToString(),
                ts.Hours.ToString("00")
            );
        }
        else if (ts.Hours > 0)
        {
            // Reached only below one day: for 3 h 7 min the fields are "3" and "07".
            strFormat = I2LocUtil.Get("Generic/TimeFormatHM");
            strTimeLeft = string.Format(strFormat, 
                ts.Hours.ToString(),
                ts.Minutes.ToString("00")
            );
        }
        else if (ts.Minutes > 0)
        {
            strFormat = I2LocUtil.Get("Generic/TimeFormatMS");
            strTimeLeft = string.Format(strFormat, 
                ts.Minutes.ToString(),
                ts.Seconds.ToString("00")
            );
        }
        else
        {
            // Below one minute only seconds are shown, unpadded: 45 s gives "45".
            strFormat = I2LocUtil.Get("Generic/TimeFormatS");
            strTimeLeft = string.Format(strFormat, 
                ts.Seconds.ToString()
            );
        }

        return strTimeLeft;
    }
}
