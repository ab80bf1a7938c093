/*
 * Shows the gate of a map zone: the star and level conditions, star progress, the gem reward, and
 * a zodiac animation. When the UI opens, OnUIOpening takes the current chunk from GSMap, lets a
 * "chunk" payload replace it together with the next chunk, and Init fills the texts and picks the
 * animator and buttons. OnUIOpen then sets the progress bar and spawns the zodiac prefab, and
 * reads the glow sprite of the next chunk's prefab for later. Accepting grants the gem reward,
 * marks the zone as bought, advances the level, refreshes the map, starts the map unlock animation
 * and closes the screen.
 */
using Torrobex.Game;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIMapZoneGate : MonoBehaviour {

    [Header("Text")]
    [SerializeField]
    Text title;

    [SerializeField]
    Text subtitle;

    [SerializeField]
    Text rewardAmt;

    [SerializeField]
    Text textCondStars;

    [SerializeField]
    Text textCondLevel;

    [SerializeField]
    Text textStarsLeft;

    [SerializeField]
    [Tooltip("The one outside the progress bar")]
    Text starFraction;

    [I2Term]
    [SerializeField]
    string locCondStars;

    [I2Term]
    [SerializeField]
    string locCondLevel;

    [I2Term]
    [SerializeField]
    string locStarsLeft;

    [Space(20)]
    [SerializeField]
    GameObject rewardGroup;

    [SerializeField]
    Torrobex.Game.UIProgressBar progressBar;

    [SerializeField]
    AudioClip sfxUnlock;

    [SerializeField]
    Button buttonAccept;

    [SerializeField]
    Button buttonClose;

    [SerializeField]
    UIOnOff starCondStars;

    [SerializeField]
    UIOnOff starCondLevel;

    [SerializeField]
    RuntimeAnimatorController animatorNormal;

    [SerializeField]
    RuntimeAnimatorController animatorUnlock;

    [SerializeField]
    Transform zodiacParent;

    MapChunk chunk;

    MapChunk chunkNext;

    /// <summary>
    /// True when the zone's conditions are met and its inventory item has not yet been bought; it
    /// chooses between the accept and close buttons.
    /// </summary>
    bool canUnlock;

    int chunkStars;

    int currentStars;

    /// <summary>
    /// Glow sprite read from the next chunk's zodiac prefab in SetupZodiacAnim and passed to the
    /// map unlock animation.
    /// </summary>
    Sprite zodiacGlowSprite;

    public void OnButtonAccept()
    {
        if (chunk == null)
            return;
        
        // Report achievement
        AchievementsMgr.Report(
            chunk.GetOnClearAchievementEventReport(), 
            1, 
            AchievementsMgr.ReportType.Increment
        );
        
        // Inventory keys use the chunk name without the "(Clone)" suffix, matching the isPurchased
        // check in Init.
        PlayerData.inventory.Inc("GEM", chunk.GetGemRewardValue());
        PlayerData.inventory.Set(chunk.name.Replace("(Clone)", string.Empty), 1);
        PlayerData.levelProgress.Current++;
        PlayerData.levelAdvanced = true;
        GSMap.Instance.RefreshLevels(false);

        TriggerMapUnlock(); // the unlock close animation's event (UIMgr plays no animation)
        UIMgr.Close(name);
    }

    public void TriggerMapUnlock()
    {
        // Needs chunkNext from the payload; when it is null the map unlock animation is not
        // started.
        if(chunkNext != null)
            GSMap.Instance.SetChunkAnimateUnlock(chunk, zodiacGlowSprite);
    }

    void Init()
    {
        if (chunk == null)
            return;

        Animator animator = GetComponent<Animator>();

        // Shown to the player as the chunk's last level plus one.
        int levelMax = chunk.GetLevelMax() + 1;
        int starsNeeded = chunk.GetStarsNeeded();
        string prefabName = chunk.name.Replace("(Clone)", string.Empty);
        bool isPurchased = PlayerData.inventory.Get(prefabName) > 0;
        // An already bought zone never shows the accept button again, even though its conditions
        // are still met.
        canUnlock = chunk.IsZoneUnlocked() && !isPurchased;

        if (animator != null)
        {
            // The unlock controller is used only when the accept button will be shown.
            animator.runtimeAnimatorController = canUnlock ? 
                animatorUnlock : animatorNormal;
            animator.SetBool ("Open", true);
        }

        if (buttonAccept != null)
            buttonAccept.gameObject.SetActive(canUnlock);

        if (buttonClose != null)
            buttonClose.gameObject.SetActive(!canUnlock);

        int firstLevel = chunk.GetLevelMin();
        int lastLevel = chunk.GetLevelMax();
        currentStars = PlayerData.CountStars (firstLevel, lastLevel);
        chunkStars = chunk.GetStarsNeeded();

        // Prevent overflow
        if (currentStars > chunkStars)
        {
            // For example 30 stars collected against 25 needed shows "25/25" and hides the
            // stars-left text.
            currentStars = chunkStars;
        }

        string strTitle = I2LocUtil.Get(chunk.zoneName);

        if(title != null)
            title.text = strTitle;
        
        if(subtitle != null)
            subtitle.text = I2LocUtil.Get(chunk.zoneSubtitle);

        if (starFraction != null)
        {
            starFraction.text = currentStars + "/" + chunkStars;
        }

        if(rewardAmt != null)
            rewardAmt.text = chunk.GetGemRewardValue().ToString();

        if(rewardGroup != null)
            rewardGroup.SetActive(!isPurchased);

        // Each condition text gets its number through a localized parameter term, and each star
        // icon is toggled by the chunk's own check.
        if(textCondStars != null)
            textCondStars.text = I2LocUtil.GetParam(locCondStars, new string[] {starsNeeded.ToString()});

        if(textCondLevel != null)
            textCondLevel.text = I2LocUtil.GetParam(locCondLevel, new string[] {levelMax.ToString()});

        if(starCondStars != null)
            starCondStars.Toggle(chunk.IsMeetStarReq());

        if(starCondLevel != null)
            starCondLevel.Toggle(chunk.IsMeetLevelReq());

        if (textStarsLeft != null)
        {
            if (currentStars < chunkStars)
            {
                // The level range is shown one above the chunk's min and max values, next to the
                // stars still missing.
                int firstLevelShown = chunk.GetLevelMin() + 1;
                int lastLevelShown = chunk.GetLevelMax() + 1;
                textStarsLeft.text = I2LocUtil.GetParam (locStarsLeft, new string[]
                    {
                        (chunkStars - currentStars).ToString(),
                        firstLevelShown.ToString(),
                        lastLevelShown.ToString()
                    }
                );
                textStarsLeft.gameObject.SetActive (true);
            }
            else
            {
                textStarsLeft.gameObject.SetActive (false);
            }
        }
    }

    void SetupZodiacAnim()
    {
        if (zodiacParent == null)
            return;

        if (chunk == null)
            return;

        string path = chunk.GetZoneGateZodiacPath();
        if (string.IsNullOrEmpty(path))
            return;

        // The zodiac prefab is instantiated under zodiacParent and named "Zodiac".
        GameObject prefab = Resources.Load<GameObject>(path);
        GameObject go = Instantiate<GameObject>(prefab);
        go.transform.SetParent(zodiacParent);
        go.transform.ResetLocal();
        go.name = "Zodiac";

        // The animator is rebound after the new child is added, then forced into the "Open" state.
        Animator zoAnim = GetComponent<Animator>();
        if (zoAnim != null)
        {
            zoAnim.Rebind();
            zoAnim.SetBool("Open", true);
            zoAnim.Play("Open");
        }

        // Only the sprite of the next chunk's "Decal Glow1" child is kept; nothing from that
        // prefab is instantiated.
        if (chunkNext != null)
        {
            path = chunkNext.GetZoneGateZodiacPath ();
            GameObject prefabNext = Resources.Load<GameObject>(path);
            if (prefabNext != null)
            {
                GameObject decal_glow1 = Util.Find (prefabNext, "Decal Glow1");
                if (decal_glow1 != null)
                {
                    Image imgGlow = decal_glow1.GetComponent<Image> ();
                    if (imgGlow != null)
                    {
                        zodiacGlowSprite = imgGlow.sprite;
                    }
                }
            }
        }
    }

    void SetupProgressBar(bool doTween=true)
    {
        if (progressBar == null)
            return;

        // Clamped again so the bar never gets a value above its maximum.
        if (currentStars > chunkStars)
        {
            currentStars = chunkStars;
        }

        progressBar.SetProgress(
            currentStars,
            chunkStars,
            doTween
        );
    }

    void CheckForPayload()
    {
        UIHelper helper = GetComponent<UIHelper>();
        if (helper == null)
        {
            return;
        }

        Dictionary<string, object> payload = helper.GetPayload();
        if (payload == null)
        {
            return;
        }

        // Without a "chunk" key the chunk from GSMap is kept and chunkNext is left unchanged.
        if (!payload.ContainsKey("chunk"))
        {
            return;
        }

        chunk = (MapChunk)payload ["chunk"];
        // Once "chunk" is present, "chunkNext" is read as well.
        chunkNext = (MapChunk)payload ["chunkNext"];
    }

    void OnUIOpening()
    {
        // The current map chunk is the default, which a payload can override in CheckForPayload.
        if (GSMap.Instance != null)
        {
            chunk = GSMap.Instance.GetChunkCurrent ();
        }

        if (progressBar != null)
        {
            progressBar.SetOverlayText (string.Empty);
        }

        // The payload has to be read before Init, which works from the final chunk.
        CheckForPayload ();
        Init ();
    }

    void OnUIOpen()
    {
        // Runs after OnUIOpening, using the star counts Init computed.
        SetupProgressBar ();
        SetupZodiacAnim();
    }
}
