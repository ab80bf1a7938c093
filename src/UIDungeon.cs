/*
 * Runs the dungeon screen. On Start it lists the dungeon prizes, starts a once-per-second
 * countdown of the time left, and shows either the cleared or the not-cleared group based on
 * PlayerData.dungeonCompleted. Only a cleared dungeon creates the share scene and sets the share
 * button from GlobalConfig. Sharing hands the share camera's render texture to SocialUtil. A FB
 * share while logged out subscribes OnUserLogin, starts a login and returns; OnUserLogin then
 * unsubscribes itself and refreshes the share user card. OnDestroy drops that subscription and
 * destroys the share scene it created.
 */
using Altitude;
using Torrobex.Game;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIDungeon : MonoBehaviour
{
    [SerializeField]
    private GameObject groupCleared;

    [SerializeField]
    private GameObject groupNotCleared;

    [SerializeField]
    private Text textTimeLeft;

    [SerializeField]
    private GameObject sharePrefab;

    [SerializeField]
    private GameObject fbShare;

    // Dungeon Achievement Reward Display
    [SerializeField]
    private GameObject prizeItem;

    [SerializeField]
    private Transform prizeParent;

    /// <summary>
    /// These three stay null unless the dungeon was already completed when Start ran.
    /// </summary>
    private UIDungeonShare share = null;
    private RenderTexture shareRT = null;
    private GameObject shareGroup = null;

    ////// PUBLIC METHODS ///////////////////////////////////
        
    /// <summary>
	//  Call this when the scene is loaded.
	/// </summary>
    public void Awake()
    {
        // The template stays hidden; InitPrizes activates each clone on its own.
        if (prizeItem != null) {
            prizeItem.SetActive(false);
        }
    }

    /// <summary>
    //  Call this for setup.
    /// </summary>     
    private void Start()
    {
        // Initialize the prize display.
        InitPrizes();
        // Start time processing
        StartCoroutine("UpdateTimeCr");
        // Fork different states
        bool isCompleted = PlayerData.dungeonCompleted;
        if (groupCleared != null) {
            groupCleared.SetActive(isCompleted);
        }
        if (groupNotCleared != null) {
            groupNotCleared.SetActive(!isCompleted);
        }
        // Display share stuff if necessary.
        if (isCompleted) {
            InitSharePrefab();
            InitFBButton();
        }
    }

    ////// Lifecycle events /////////////////////
    
    private void OnDestroy()
    {
        // Removing a handler that is not subscribed does nothing. This line stops a late login
        // callback from reaching a destroyed screen.
        FBHelper.OnUserLogin -= OnUserLogin;
        if (shareGroup != null) {
            // shareGroup was instantiated without a parent, so it is not a child of this screen
            // and has to be destroyed explicitly.
            Destroy(shareGroup);
        }
    }

    ////// UI Event handlers ///////////////////////////////////
    
    public void OnBackBtn()
    {
        SceneMgr.Instance.Load("Map");
    }

    public void OnGemsBtn()
    {
        UIMgrHelper.OpenStore(StoreConfig.Item.Type.Gems, "UIDungeon");
    }

    public void OnButtonShare(bool isFB)
    {
        if (isFB && !FBHelper.IsLoggedIn) {
            // The flow retries share once login is done from here.
            FBHelper.OnUserLogin += OnUserLogin; // deregisters self after being called.
            // In this path the press only starts a login. OnUserLogin refreshes the share card but
            // never calls Share, so the player must press share again.
            FBHelper.Login();
            return;
        }
        // Parameters for sharing.
        SocialUtil.ShareParam param = new SocialUtil.ShareParam(); 
        param.useFB = isFB;
        // shareRT is null if no share camera was found or the dungeon was not completed at Start.
        param.renderTexture = shareRT;
        if (LocConfig.Instance != null) {
            param.locSubject = LocConfig.Instance.shareSubject;
            param.locMessage = LocConfig.Instance.shareMessage;
            param.locError = LocConfig.Instance.shareError;
            param.locSuccess = "Generic/ShareSuccess"; 
        }
		SocialUtil.Share(param);
        // Log the event
        string eventName = isFB ? "Dungeon.FBShare" : "Dungeon.Universal";
        Dictionary<string, string> payload = new Dictionary<string, string>();
        GameUtilSGX.AddPayloadProgress(ref payload);
        GameUtilSGX.AddPayloadProgressDungeon(ref payload);
        // The event name tells the two share paths apart, and the payload carries both general and
        // dungeon progress.
        SwrveHelper.Instance.NamedEvent(eventName, payload);
    }
    
    private void OnUserLogin(bool b)
    {
        // Unsubscribing first means the handler runs once per login attempt, whatever the result.
        // A failed login shows nothing.
        FBHelper.OnUserLogin -= OnUserLogin;
        if (b) {
            // Failed login is handled later - pressing the button again.
            UIMgr.MsgBoxOK(new UIMsgBoxOK.Param { 
                message = LocConfig.Instance.facebookLoginSuccess
            });
            FillShareUI();
        }
    }

    ////// ROUTINES ///////////////////////////////////

    private IEnumerator UpdateTimeCr()
    {
        DungeonConfig dc = DungeonConfig.Instance;
        if (dc == null) {
            // Without a config the coroutine ends at once, and the time text keeps whatever it
            // had.
            yield break;
        }
        while (true) {
            bool isActive = dc.IsActive();
            // The text updates only while the dungeon is active. After that the last value stays
            // on screen while the loop keeps polling every second.
            if (textTimeLeft != null && isActive) {
                TimeSpan ts = dc.GetTimeLeft();
                textTimeLeft.text = UIMap.GetTimeSpanStrShort(ts);
            }
            yield return new WaitForSeconds(1.0f);
        }
    }

    ////// AUX ///////////////////////////////////

    private void InitSharePrefab()
    {
        if (sharePrefab == null) {
            return;
        }
        // Created without a parent, so it lives at the scene root outside this UI.
        shareGroup = GameObject.Instantiate(sharePrefab);
        if (shareGroup == null) {
            return;
        }
        share = shareGroup.GetComponentInChildren<UIDungeonShare>();
        // Obtain screenshot render texture
        Camera camShare = shareGroup.GetComponentInChildren<Camera>();
        if (camShare != null) {
            // The share camera's target texture is later passed to SocialUtil as the
            // renderTexture.
            shareRT = camShare.targetTexture;
        }
        GameUtilSGX.FixTextsIfChinese(shareGroup, 50);
        FillShareUI();
    }

    private void InitFBButton()
    {
        bool enableFB = GlobalConfig.Instance.fbEnableShare;
        if (fbShare != null) {
            fbShare.SetActive(enableFB);
        }
    }

    private void FillShareUI()
    {
        if (share != null && share.user != null) {
            share.user.Fill(FBHelper.CurrentUser);
        }
    }

    private void InitPrizes()
    {
        if (prizeItem == null) {
            return;
        }
        if (prizeParent == null) {
            return;
        }
        DungeonConfig dc = DungeonConfig.Instance;
        if (dc == null) {
            return;
        }
        // Prizes are listed only while a dungeon is active.
        if (!PlayerData.IsDungeonActive) {
            return;
        }
        for (int i = 0; i < dc.prizes.Count; i++) {
            Prize prize = dc.prizes[i];
            if (prize == null) {
                continue;
            }
            GameObject obj = GameObject.Instantiate(prizeItem);
            if (obj == null) {
                continue;
            }
            obj.transform.SetParent(prizeParent);
            obj.transform.localScale = Vector3.one;
            UIPrizeItem prizeComp = obj.GetComponent<UIPrizeItem>();
            if (prizeComp == null) {
                continue;
            }
            Sprite sprite = IconConfig.Instance.GetIcon(prize.TypeID);
            // Every prize except the last gets a dash. With three prizes, indices 0 and 1 get one.
            bool hasDash = (i != dc.prizes.Count - 1);
            prizeComp.Fill(sprite, prize.Count, hasDash);
            obj.SetActive(true);
        }
    }
}
