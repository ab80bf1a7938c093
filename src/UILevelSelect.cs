/*
 * Drives the pre-level screen: level number, stars, high score, goal text, leaderboard and boost
 * purchases before play. Awake chooses campaign or dungeon progress and the level index. Start
 * subscribes to ad, player-data and leaderboard events and runs the first Refresh, and OnDestroy
 * removes those subscriptions. Line, moves and shooter boosts bought here are charged at once but
 * recorded in boughtBoosts; OnUIClosing refunds them, and they are reported only when OnPlay or
 * OnRetry loads the game scene. A small tutorial state limits which buttons can be pressed.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Torrobex.Game;

public class UILevelSelect : MonoBehaviour {

    [SerializeField]
    private ThreeStars threeStars;

    [SerializeField]
    private Text textGoal;

    [SerializeField]
    private Text textLevel;

    [SerializeField]
    private Text textLevelDigit;

    [SerializeField]
    private Text textHighScore;

    [SerializeField]
    private Button buttonPlay;

    [SerializeField]
    private Button buttonBuy;

    [SerializeField]
    private Button buttonFacebook;

    [SerializeField]
    private Button buttonAds;


    [Space(10)]
    [SerializeField]
    private Button buttonLongerLine;

    [SerializeField]
    private Button buttonTenBubbles;

    [SerializeField]
    private Button buttonShooter;


    [Space(10)]
    [SerializeField]
    private AudioClip buyBoostSuccess;

    [SerializeField]
    private AudioClip buyBoostFail;


    [Space(10)]
    [SerializeField]
    private Button topButtonBuyLives;

    [SerializeField]
    private Image topButtonBuyLivesPlusImage;


    [SerializeField]
    private GameObject groupLeaderboard;

    [SerializeField]
    private GameObject groupFBReason;

    [SerializeField]
    private UILeaderboard leaderboard;


    /// <summary>
    /// Weighted set of boost ids used for ad rewards; GetAdRewards draws two from it.
    /// </summary>
    [SerializeField]
    private ValWeightSetString boostFromAd;


    /// <summary>
    /// Zero-based level index; displayed values add 1.
    /// </summary>
    int levelNumber;

    /// <summary>
    /// Maps boost id to the gems charged for line, moves and shooter boosts bought on this screen,
    /// kept until play starts or the screen closes.
    /// </summary>
    Dictionary<string, int> boughtBoosts = new Dictionary<string, int>();

    /// <summary>
    /// Only Line and LineDone pick a button in RefreshButtons, so Moves and MovesDone leave every
    /// button non-interactable.
    /// </summary>
    enum TutState
    {
        Null,
        Line,
        LineDone,
        Moves,
        MovesDone
    }

    TutState tutState;

    /// <summary>
    /// Campaign or dungeon progress, chosen once in Awake and read for the level index, stars and
    /// high score.
    /// </summary>
    LevelProgress levelProgress;

    void Awake()
    {
        if(PlayerData.IsDungeonActive)
        {
            levelProgress = PlayerData.dungeonProgress;
        }
        else
        {
            levelProgress = PlayerData.levelProgress;
        }

        levelNumber = levelProgress.Current;
		
        // While a dungeon is active, a copy of this screen whose name lacks "UILevelSelect" shows
        // the dungeon level that was lost instead of the current one.
        if(PlayerData.IsDungeonActive && name.IndexOf("UILevelSelect") == -1)
        {
			// Use the level where the player lost
			levelNumber = PlayerData.dungeonLevelLost;
        }
    }

    void OnDestroy()
    {
        AdsUtil.OnFinishedAd -= OnFinishedAd;
        PlayerData.onChanged -= OnDataChanged;
        FBHelper.OnUserLogin -= OnUserLogin;

        // Pairs with the Register call in Start.
        leaderboard.Unregister();
    }

	void OnGainFocus()
	{
		Refresh();
	}
			
    // Use this for initialization
    void Start() 
    {
        // The tutorial receives the previous index as text, so levelNumber 5 passes "4".
        TutorialMgr.Instance.TriggerTutorial(Tutorial.Trigger.UILevelSelectOpen, (levelNumber - 1).ToString());

        AdsUtil.OnFinishedAd += OnFinishedAd;

        //fb
        leaderboard.Register();
        // Registering first means a high-score update raised by this query reaches the
        // leaderboard. Until Init builds the rows the leaderboard ignores such updates, and
        // Refresh below redraws after Init.
        FlightHelper.QueryHighScores(levelNumber);
        leaderboard.Init(levelNumber);

        // Register for player data changed event
        PlayerData.onChanged += OnDataChanged;
        OnDataChanged();

        Refresh();

        // The line tutorial stays active only if the player owns no line boost yet; otherwise it
        // is ended at once and tutState stays Null.
        if (GameUtilSGX.IsBoostTutorial("BST_LINE"))
        {
            if (PlayerData.inventory.Get("BST_LINE") <= 0)
                tutState = TutState.Line;
            else
            {
                TutorialMgr.Instance.EndTutorial();
            }
        }
    }

    /// <summary>
    /// Redraws the whole screen: the Facebook-dependent groups, texts, buttons, stars, leaderboard
    /// rows and buy-lives state.
    /// </summary>
    public void Refresh(){
		
		if(groupLeaderboard != null)
			groupLeaderboard.SetActive(FBHelper.IsLoggedIn);
		if(groupFBReason != null)
			groupFBReason.SetActive(!FBHelper.IsLoggedIn);
		
		RefreshTexts();
		RefreshButtons();
		RefreshStars();
		
		leaderboard.RefreshScores();
		
		OnDataChanged();
	}



	/// <summary>
	/// On open, only the buttons and buy-lives state are redrawn, not the texts or the leaderboard.
	/// </summary>
	void OnUIOpen()
	{
		RefreshButtons();
		OnDataChanged();

    }

    void OnUIClosing()
    {
        // A boost bought during a tutorial was recorded with cost 0, so closing the screen takes
        // that boost back without returning gems.
        if (boughtBoosts == null || boughtBoosts.Count <= 0)
            return;

        // Refund the gems and take back the boosts since player did not press play
        foreach(KeyValuePair<string, int> kv in boughtBoosts)
        {
            PlayerData.inventory.Inc("GEM", kv.Value);
            PlayerData.inventory.Inc(kv.Key, -1);
            Log.Debug("UILevelSelect: refunding {0}, cost {1}", kv.Key, kv.Value);
        }

    }

    public void OnPlay()
	{
        // Outside dungeons, sends a one-time tutorial event for the first ten levels; levelNumber
        // 0 sends "Tutorial.Start.1".
        if(!PlayerData.IsDungeonActive && SwrveHelper.Instance != null && SwrveHelper.Instance.IsReady)
        {
            if (levelNumber < 10)
            {
                SwrveHelper.Instance.NamedEventTriggerOnce("Tutorial.Start." + (levelNumber + 1).ToString());
            }
        }

        if (boughtBoosts != null)
        {
            // Deferred boost purchases are reported only here, once the level is actually loading.
            foreach (KeyValuePair<string, int> kv in boughtBoosts)
            {
                GameUtilSGX.BuyItemEvent(kv.Key, name);
            }
        }

        SceneMgr.Instance.Load("BubbleShoot");
    }
    

    public void OnRetry()
    {
        // With no lives, retry opens the lives shop instead of loading the level.
        if(PlayerData.GetLife() <= 0)
        {
            UIMgr.Open("UIBuyLives");
            return;
        }

        // Make sure the boosts are bought
        if (boughtBoosts != null)
        {
            foreach (KeyValuePair<string, int> kv in boughtBoosts)
            {
                GameUtilSGX.BuyItemEvent(kv.Key, name);
            }
        }

        SceneMgr.Instance.Load("BubbleShoot");

    }

    public void OnReturnToMap()
    {
        if (GSBubbleShoot.Instance != null)
            GSBubbleShoot.Instance.ReturnToMap();
    }

    public void OnButtonFacebook()
    {
        if (!FBHelper.IsLoggedIn)
        {
            // Subscribes for this login only; OnUserLogin removes the handler after the first
            // result.
            FBHelper.OnUserLogin += OnUserLogin;
            FBHelper.Login();
        }
    }

    void OnUserLogin(bool b)
    {
        FBHelper.OnUserLogin -= OnUserLogin;

        if (b)
        {
            // Only a successful login shows a message; a failed one just drops the handler.
            UIMgr.MsgBoxOK(new UIMsgBoxOK.Param { message = LocConfig.Instance.facebookLoginSuccess });
        }

    }

    public void OnBuyCoins()
    {
        UIMgrHelper.OpenStore(StoreConfig.Item.Type.Coins, gameObject.name);
    }

    public void OnBuyGems()
    {
        UIMgrHelper.OpenStore(StoreConfig.Item.Type.Gems, gameObject.name);
    }

    public void OnBuy()
    {
        UIMgr.Open("UIBuyLives");
    }

    public void OnBuyBoostYes(BuyBoostParam param)
    {
        StoreConfig sc = StoreConfig.Instance;
        if (sc == null) return;

        StoreConfig.Item purchasing = sc.GetItem(param.type);
        if(purchasing == null)
        {
            return;
        }

        int quantity = param.quantity;
        
        // Looks like everything is fine!
        AudioMgrSGX.Instance.PlaySFX(buyBoostSuccess);

        // Example: item cost 20 and quantity 2 charge 40 gems. A boost tutorial charges 0 and
        // records 0 in boughtBoosts.
        int cost = purchasing.cost * quantity;

        // Charge only if this is not tutorial
        if (GameUtilSGX.IsBoostTutorial(param.type))
            cost = 0;

        PlayerData.inventory.Inc("GEM", -cost);
        PlayerData.gemsSpent.Increment(cost);

        PlayerData.inventory.Inc(purchasing.id, quantity);

        if (boughtBoosts == null)
            boughtBoosts = new Dictionary<string, int>();

        // Only these three boosts are deferred and refundable. Add throws if the same id is
        // already recorded, and RefreshButtons disables each of these buttons once the inventory
        // holds one.
        if (0 == Util.StringCompare(purchasing.id, "BST_LINE") ||
            0 == Util.StringCompare(purchasing.id, "BST_MOVES") ||
            0 == Util.StringCompare(purchasing.id, "BST_SHOOTER"))
        {
            boughtBoosts.Add(purchasing.id, cost);
        }
        else
        {
            // Charge it immediately
            GameUtilSGX.BuyItemEvent(param.type, name, quantity);
        }

        // A purchase advances the tutorial step; Line becomes LineDone, which makes Play the only
        // interactable button.
        if (tutState == TutState.Line)
            tutState = TutState.LineDone;
        else if (tutState == TutState.Moves)
            tutState = TutState.MovesDone;

        RefreshButtons();
    }

    public void OnBuyBoost(string type)
    {
        StoreConfig sc = StoreConfig.Instance;
        if (sc == null) return;

        StoreConfig.Item purchasing = sc.GetItem(type);
        if(purchasing == null)
        {
            return;
        }

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("type", type);
        param.Add("source", this);
        // The dialog payload carries the boost type and this component as "source".
        UIMgr.Open("UIBoostPurchase", param);
    }

    public void OnButtonAds()
    {
        if (AdsUtil.IsAvailable(AdsUtil.Type.LevelSelectBoost))
        {
            AdsUtil.WatchAd(AdsUtil.Type.LevelSelectBoost);
        }

        // The ad button is hidden after any press, even when no ad was available.
        if (buttonAds != null)
            buttonAds.gameObject.SetActive(false);

    }

    void OnFinishedAd(bool success)
    {
        if (success)
        {

            // Level select, +1 boost only
            string first = string.Empty;
            string second = string.Empty;
            // Draws two rewards and opens the mystery box with count 1, showClose false and
            // allowAd true.
            GetAdRewards(ref first, ref second);

            Dictionary<string, object> payload = new Dictionary<string, object>();
            payload.Add("type", first);
            payload.Add("typeNext", second);
            payload.Add("count", 1);
            payload.Add("showClose", false);
            payload.Add("allowAd", true);


            UIMgr.Open("UIMysteryBoxFound", payload);

            // Requests the next ad after this one was used.
            AdsUtil.RequestAds();

            RefreshButtons();

        }
        else
        {
            UIMsgBoxOK.Open("Generic/WatchAdFail");
        }

        RefreshButtons();

    }

    void GetAdRewards(ref string first, ref string second)
    {

        // first is a draw from boostFromAd.
        first = boostFromAd.GetRandom();

        for(int i = 0, n = boostFromAd.set.Length; i < n; ++i)
        {
            if(0 == Util.StringCompare(boostFromAd.set[i].val, first))
            {
                // The first pick's weight is set to 0 for the second draw and then restored, so
                // boostFromAd is left unchanged. If first matches no entry, second keeps the empty
                // string passed in by OnFinishedAd.
                uint weight = boostFromAd.set[i].weight;
                boostFromAd.set[i].weight = 0;
                second = boostFromAd.GetRandom();
                boostFromAd.set[i].weight = weight;

                break;
            }
        }
        
    }

    private bool HasLevelBoost()
    {
        if (PlayerData.inventory.Get("BST_LINE") > 0)
            return true;

        if (PlayerData.inventory.Get("BST_MOVES") > 0)
            return true;

        if (PlayerData.inventory.Get("BST_SHOOTER") > 0)
            return true;

        return false;
    }

    private void RefreshButtons()
    {
        // Play and buy-lives buttons are shown by whether the player has a life. The ad button
        // also needs an available ad and no line, moves or shooter boost already owned.
        bool haveLife = PlayerData.GetLife() > 0;

        if (buttonPlay != null)
            buttonPlay.gameObject.SetActive(haveLife);

        if (buttonBuy != null)
            buttonBuy.gameObject.SetActive(!haveLife);

        if (buttonFacebook != null)
            buttonFacebook.gameObject.SetActive(!FBHelper.IsLoggedIn);

        if (buttonAds != null)
        {
            if (haveLife &&
                AdsUtil.IsAvailable(AdsUtil.Type.LevelSelectBoost) &&
                !HasLevelBoost())
            {
                buttonAds.gameObject.SetActive(true);
            }
            else
            {
                buttonAds.gameObject.SetActive(false);
            }
        }

        // Only the tutorial's button stays interactable while a tutorial is running
        Button buttonAfterTutorial = null;
        // Collects every Button under this screen, including the ones handled above.
        Button[] buttons = GetComponentsInChildren<Button>();
        if (tutState == TutState.Null)
        {
            // No tutorial, everything is active by default
            foreach (Button b in buttons)
            {
                if (b == buttonAfterTutorial)
                    continue;
                b.interactable = true;
            }
        }
        else
        {
            // Line leaves only the longer-line button usable and LineDone leaves only Play. Any
            // other non-Null state leaves buttonAfterTutorial null, so every button becomes
            // non-interactable.
            switch (tutState)
            {
                case TutState.Line:
                    buttonAfterTutorial = buttonLongerLine;
                    break;

                case TutState.LineDone:
                    buttonAfterTutorial = buttonPlay;
                    break;
            }

            foreach (Button b in buttons)
            {
                bool interactable = (b == buttonAfterTutorial);
                b.interactable = interactable;
            }
        }

        // Runs after the tutorial pass, so an owned boost's button is disabled even when the
        // tutorial picked it.
        if (PlayerData.inventory.Get("BST_LINE") > 0 && buttonLongerLine != null)
            buttonLongerLine.interactable = false;

        if (PlayerData.inventory.Get("BST_MOVES") > 0 && buttonTenBubbles != null)
            buttonTenBubbles.interactable = false;

        if (PlayerData.inventory.Get("BST_SHOOTER") > 0 && buttonShooter != null)
            buttonShooter.interactable = false;
    }

    private void RefreshStars()
    {
        if (threeStars == null) return;

        // Reads from the progress chosen in Awake, so dungeon and campaign levels use separate
        // records.
        int starCount = levelProgress.GetStar(levelNumber);
        threeStars.Set(starCount);
    }

    private void RefreshTexts()
    {
        LocConfig l = LocConfig.Instance;
        if(l == null)
        {
            Log.Error("Loc config is missing");
            return;
        }

        if (textLevel != null)
        {
			// Index 4 is shown as level "5".
			int levelNum = levelNumber + 1;
            string levelText = I2LocUtil.GetParam(l.levelNumParam, levelNum.ToString());
            textLevel.text = levelText;
        }
		
		if(textLevelDigit != null){
			int levelNum = levelNumber + 1;
			textLevelDigit.text = levelNum.ToString();
		}

        if (textHighScore != null)
        {
            int hs = levelProgress.GetHighScore(levelNumber);
            textHighScore.text = hs.ToString();
        }

        // Set goal according to level type
        LevelType levelType = LevelType.PopAll;
        LayoutConfig lc = GameUtilSGX.GetLayoutConfig();
        if(lc != null)
        {
            levelType = lc.levelType;
        }

        if (textGoal != null)
            textGoal.text = LocConfig.Instance.LevelTypeToLoc(levelType);

    }


    void OnDataChanged()
    {
        int maxLives = GlobalConfig.Instance.maxLife;
        // At or above maxLife, the top buy-lives button and its plus image are disabled. With
        // maxLife 5, having 5 lives disables them and having 4 enables them.
        bool isMax = PlayerData.GetLife() >= maxLives;

        if (topButtonBuyLives != null)
        {
            topButtonBuyLives.interactable = !isMax;
        }

        if(topButtonBuyLivesPlusImage != null)
        {
            topButtonBuyLivesPlusImage.gameObject.SetActive(!isMax);
        }
    }



}
