/*
 * Runs one bubble-shooting level scene from setup to the return to the map. Start reads the level
 * number and layout config from player data, spawns the doll and background, opens the HUD and
 * hooks the layout and cannon events to handlers here; single-player and the Nemesis modes take
 * separate setup paths. The cannon stays disabled until SetStartSeqOver turns it and the scene
 * colliders on. Layout callbacks then lead either to OnWin or, through OnBubblesEmpty, to the lose
 * and revive flow. A single-player win runs WaitForWinCR, which saves stars and high score, shows
 * the results, horoscope and quest screens in turn, and finally calls ReturnToMap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Altitude;
using Torrobex.Game;
using UnityEngine;

public class GSBubbleShoot : GameState {
    /// <summary>
    /// Payload key; when it is present in a UI payload, OpenAndWaitUICR also waits until
    /// doWaitForAdsDone is cleared before watching the UI close.
    /// </summary>
    private const string WAIT_FOR_ADS_KEY = "waitForAds"; 

    /// <summary>
    /// Set in Awake only while empty, so the first object to wake keeps it; OnDestroy clears it
    /// only when called on that same object.
    /// </summary>
    private static GSBubbleShoot instance;

    new public static GSBubbleShoot Instance {
        get { return instance; }
    }

    [SerializeField]
    private Cannon cannon;
    [SerializeField]
    private Layout layoutNormal;
    [SerializeField]
    private LayoutPivot layoutPivot;
    [SerializeField]
    public List<Animator> pachinkoAnimators;
    [SerializeField]
    private List<Animator> bucketAnimators;
    [SerializeField]
    private List<GameObject> visibleObjects;
    [SerializeField]
    private List<Collider2D> destroyOnCollide;

    [SerializeField]
    private float loseWaitTime = 1f;
    [SerializeField]
    private float winWaitTime = 1f;

    [SerializeField]
    private AudioClip winSting;
    [SerializeField]
    private AudioClip loseSting;

    [SerializeField]
    private GameObject winNotifObj;
    [SerializeField]
    private GameObject loseNotifObj;

    [SerializeField]
    private Transform posZoe;
    [SerializeField]
    private Transform[] posAliens;

    private Animator animatorBG;
    private LayoutConfig layoutConfig;
    private Layout layoutCurr;

    /// <summary>
    /// isWin and isLose gate the lose sequence in OnBubblesEmptyCR and the pause menu in
    /// OnApplicationPause; OnRevive clears isLose.
    /// </summary>
    private bool isWin;
    private bool isLose;
    private int levelNumber;
    private int starsEarned;
    private int coinsEarned;
    private bool isLevel0;
    /// <summary>
    /// Cannon bubble count captured at the moment OnWin runs, before ShootRemaining spends it, and
    /// reported later as movesLeft.
    /// </summary>
    private int bubbleCountWin;
    public BGMParts returnToMap;

    /// <summary>
    /// Polled every frame by WaitForAdsDone; it is never cleared in this class, so other code must
    /// set it false to let that wait end.
    /// </summary>
    public bool doWaitForAdsDone;
    /// <summary>
    /// Set true only on the multiplayer branch of OnWin and exposed through HasFinishedLevel.
    /// </summary>
    private bool hasFinishedLevel;

    #region ON_TIMER_TICK
    public event Action OnTimerTick;

    private int gsGameTime;
    /// <summary>
    /// The setter raises OnTimerTick only when the value actually changes, so assigning the same
    /// time twice fires the event once.
    /// </summary>
    public int GSGameTime {
        get {
            return gsGameTime;
        }
        set {
            if (gsGameTime != value) {
                gsGameTime = value;
                if (this.OnTimerTick != null) {
                    this.OnTimerTick.Invoke(); 
                } 
            } 
        } 
    }
    #endregion

    #region ON_OPPONENT_SCORE
    public event Action OnOpponentScoreChanged;

    private int opponentScore;
    /// <summary>
    /// Same change-only rule as the timer: OnOpponentScoreChanged fires only when the stored value
    /// differs from the new one.
    /// </summary>
    public int OpponentScore {
        get {
            return opponentScore;
        }
        set {
            if (opponentScore != value) {
                opponentScore = value;
                if (this.OnOpponentScoreChanged != null) {
                    this.OnOpponentScoreChanged.Invoke();
                } 
            } 
        } 
    }
    #endregion

    private Animator animatorDoll;

    /// <summary>
    /// Filled by OnQuestComplete while the level plays; GetResultsWinPayload and WinUISequenceCR
    /// read it after a win.
    /// </summary>
    private List<Quest> questsCompleted = new List<Quest>(); 

    #region BOX
    private bool isBoxDropped;
    public bool IsBoxDropped {
        get {
            return isBoxDropped;
        } 
    }
    #endregion
    #region ON_SCORE_CHANGED
    public event Action OnScoreChanged;
    private int score;
    /// <summary>
    /// Change-only like the other properties, so Score = 0 in Start raises OnScoreChanged only if
    /// the score was not already 0.
    /// </summary>
    public int Score {
        get {
            return score;
        }
        set {
            if (score != value) {
                score = value;
                if (this.OnScoreChanged != null) {
                    this.OnScoreChanged.Invoke();
                } 
            } 
        } 
    }
    #endregion
    #region ON_BOX_DROPPED
    public event Action OnBoxDropped;
    #endregion
    #region ON_BOOST_PICKED
    public event Action<BubbleType> OnBoostPicked;
    #endregion

    #region ON_WIN_SEQUENCE
    public event Action<bool> OnWinSequence;
    #endregion
    #region ON_SEQ_START_OVER
    public event Action OnStartSeqOver;
    #endregion
    #region ON_GOAL_PROG
    public event Action OnGoalProg;
    #endregion

    /// <summary>
    /// Chosen in InitLayout as the dungeon or the normal progress; stars, high score and played
    /// flags go through it, so InitLayout must run before any of those.
    /// </summary>
    private LevelProgress levelProgress;

    [SerializeField]
    private float horoscopeUnlockedDelay = 2f;

    /// <summary>
    /// Drops the QuestMgr subscription that Start adds on the single-player path.
    /// </summary>
    new public void OnDestroy() {
        if (instance == this) {
            instance = null;
        }
        QuestMgr.onComplete -= OnQuestComplete; 
    } 

    public override void Awake() {
        base.Awake();

        if (instance == null) {
            instance = this;
        }
    }

    void Start() {
        InitZoe();

        // Every mode except single player takes the Nemesis branch below.
        bool isNemesisGame = true;
        hasFinishedLevel = false;  //initialize it here.

        if (NemesisUtil.IsSinglePlayer()) {
            isNemesisGame = false;
        }
        if (!isNemesisGame) {
            questsCompleted.Clear();
            // Subscribed here and removed either in WinUISequenceCR or in OnDestroy, whichever
            // comes first.
            QuestMgr.onComplete += OnQuestComplete;

            // InitLayout must come first because InitBG reads layoutConfig and InitScoreFX hands
            // its pool to layoutCurr.
            InitLayout();
            InitBG();
            InitScoreFX();

            UIMgr.Open("UIHUD");

            if (layoutCurr != null) {
                layoutCurr.OnBubblesReduced += OnBubblesReduced;
                layoutCurr.OnPostAttach += OnPostAttach;
            }
            if (cannon != null && layoutConfig != null) {
                cannon.SetLayoutConfig(layoutConfig);
                cannon.UpdateTextCount(layoutConfig.bubbleCount);
                // The cannon stays off during the intro sequence; SetStartSeqOver switches it back
                // on.
                cannon.enabled = false;
                cannon.OnNewBubble += OnNewBubble; 

                // The layout is given the same shoot position the cannon uses.
                layoutCurr.ShootPos = cannon.ShootPos;
            }

            Score = 0;

            // isLevel0 is true only on the first level while it has no star yet; a win on it later
            // marks the tutorial intro done.
            if (levelNumber == 0 &&
                levelProgress.GetStar(0) == 0) {
                isLevel0 = true;
            } 

            PlayerData.levelsStarted.Increment(1);
            SwrveHelper.Instance.levelsStartedPlusReplays++;
            // Decremented on every level start, replays included.
            Stats.resultsWinAdCounter--;

            Dictionary<string, string> payload = new Dictionary<string, string>();
            GameUtilSGX.AddPayloadProgress2(ref payload);
            GameUtilSGX.AddPayloadProgressDungeon(ref payload);

            string swrveEvent = "Level.Start.";
            if (PlayerData.IsDungeonActive) {
                swrveEvent = "Dungeon.Start.";
            }
            // The event number is the zero-based level plus one, so levelNumber 4 sends
            // "Level.Start.5", or "Dungeon.Start.5" in a dungeon.
            SwrveHelper.Instance.NamedEvent(swrveEvent + (levelNumber + 1), payload);
            Debug.Log("GSBubbleShoot start called");

            TutorialMgr tutorialMgr = TutorialMgr.Instance;
            if (tutorialMgr != null && !PlayerData.IsDungeonActive) {
                tutorialMgr.TriggerTutorial(Tutorial.Trigger.LevelEnter, levelNumber.ToString());
            }
        } else {
            // Disable the bubbles left ui since this is a pachinko
            GameObject.Find("Cannon/Canvas/BallsLeft/Text").gameObject.SetActive(false);

            // Multiplayer reports the client as loaded; practice sets the controller game time to
            // -10.
            switch (Nemesis.Data.GameMode) {
            case Nemesis.Data.NemesisGameMode.MULTIPLAYER:
                Nemesis.clientLoaded();
                break;
            case Nemesis.Data.NemesisGameMode.PRACTICE:
                NemesisGameController.Instance.gameTime = -10;
                break;
            }

            InitLayout();
            InitBG();

            UIMgr.Open("UIHUD");

            if (layoutCurr != null) {
                layoutCurr.OnBubblesReduced += OnBubblesReduced;
                layoutCurr.OnPostAttach += OnPostAttach;
            }
            // Unlike single player, this path gives the cannon no layout config, does not hook
            // OnNewBubble and builds no score FX pool.
            if (cannon != null && layoutConfig != null) {
                cannon.UpdateTextCount(layoutConfig.bubbleCount);
                cannon.enabled = false;
            }

            // Reset state
            Score = 0;
        }

        // Reset on both paths so stars from an earlier level are not carried into this one.
        PlayerData.levelNewStars = 0; //reset it here
    }

    /// <summary>
    /// Places the doll at posZoe or the world origin; if the pool returns nothing, animatorDoll
    /// stays null and SetAnimTrigger skips it.
    /// </summary>
    void InitZoe() {
        Vector3 posDoll = Vector3.zero;
        if (posZoe != null) {
            posDoll = posZoe.position;
        }

        GameObject go = PrefabPool.Get("Zoe", true);
        if (go == null) {
            return;
        }
        // Detaching from its pool parent lets the world position apply directly and leaves its
        // visibility to ToggleVisibleObjects.
        go.transform.SetParent(null);
        go.transform.position = posDoll;

        animatorDoll = go.GetComponent<Animator>();
        visibleObjects.Add(go);
    }

    /// <summary>
    /// Each guard returns early and leaves animatorBG null, which SetAnimTrigger tolerates.
    /// </summary>
    void InitBG() {
        if (layoutConfig == null) {
            return;
        }

        BGConfig bgConfig = layoutConfig.GetBGConfig();
        if (bgConfig == null) {
            return;
        }

        if (bgConfig.bgPrefab == null) {
            return;
        }

        GameObject goBG = Instantiate<GameObject>(bgConfig.bgPrefab);
        if (goBG == null) {
            return;
        }

        visibleObjects.Add(goBG);
        animatorBG = goBG.GetComponent<Animator>();
    }

    /// <summary>
    /// Dungeons always use dungeonProgress.Current; otherwise a forceCurrentLevel of 0 or more
    /// wins, so a value of 7 loads level 7 whatever the progress, while -1 falls back to
    /// levelProgress.Current.
    /// </summary>
    void InitLayout() {
        layoutCurr = layoutNormal;

        if (PlayerData.IsDungeonActive) {
            levelProgress = PlayerData.dungeonProgress;
            levelNumber = levelProgress.Current;

            layoutConfig = DungeonConfig.Instance.GetLevel(levelNumber);
        } else {
            levelProgress = PlayerData.levelProgress;

            if (PlayerData.forceCurrentLevel >= 0) {
                levelNumber = PlayerData.forceCurrentLevel;
            } else {
                levelNumber = levelProgress.Current;
            }

            layoutConfig = LevelsConfig.GetLayout(levelNumber);
        }


        // SaveGhost levels use the pivot layout, all others the normal one; only the chosen layout
        // is activated here.
        if (layoutConfig != null && layoutConfig.levelType == LevelType.SaveGhost) {
            layoutCurr = layoutPivot;
        }

        layoutCurr.LevelNumber = levelNumber;
        layoutCurr.SetLayoutConfig(layoutConfig);
        layoutCurr.gameObject.SetActive(true);
    }

    /// <summary>
    /// Builds one pool of 60 score effects shared by the layout and by every pachinko animator that
    /// has an AlienBlocker.
    /// </summary>
    void InitScoreFX() {
        GameObject scoreFXPrefab = EffectsConfig.Instance.bubbleScoreFX;
        if (scoreFXPrefab == null) {
            return;
        }

        GameObject goPool = new GameObject("ScoreFXPool");
        if (goPool == null) {
            return;
        }
        ObjectPool objPool = goPool.AddComponent<ObjectPool>();
        if (objPool == null) {
            return;
        }

        objPool.Init(scoreFXPrefab, 60, true);

        if (layoutCurr != null) {
            layoutCurr.scoreFXPool = objPool;
        }

        if (pachinkoAnimators != null) {
            foreach (Animator animator in pachinkoAnimators) {
                AlienBlocker alienBlocker = animator.GetComponent<AlienBlocker>();
                if (alienBlocker == null) {
                    continue;
                }
                alienBlocker.SetScoreFXPool(objPool);
            }
        }
    }

    protected override void Update() {
        base.Update();
    }

    /// <summary>
    /// Refills the cannon, charges reviveGem by adding its negative to the GEM count, records the
    /// spend, plays the revive animation and clears isLose so pause handling works again.
    /// </summary>
    public void OnRevive() {
        GlobalConfig gc = GlobalConfig.Instance;
        if (gc == null) {
            return;
        }

        if (cannon != null) {
            cannon.RefillBubbles(gc.reviveBubbles);
        }

        PlayerData.inventory.Inc("GEM", -gc.reviveGem);
        PlayerData.gemsSpent.Increment(gc.reviveGem);
        SwrveHelper.Instance.gemsPurchases++;
        SwrveHelper.Instance.gemsSpent += gc.reviveGem;

        SetAnimTrigger("Revive");

        isLose = false;
    }

    /// <summary>
    /// The doll and background always get the trigger; pachinko animators skip any name containing
    /// "Bubble", so "PopBubble" and "DetachBubble" reach only the doll and background while "Win"
    /// or "Lose" reach all of them.
    /// </summary>
    void SetAnimTrigger(string name) {
        if (animatorDoll != null) {
            animatorDoll.SetTrigger(name);
        }
        if (animatorBG != null) {
            animatorBG.SetTrigger(name);
        }
        if (pachinkoAnimators == null ||
            name.Contains("Bubble")) {
            return;
        }
        foreach (Animator animator in pachinkoAnimators) {
            if (animator != null) {
                animator.SetTrigger(name);
            }
        }
    }

    #region USE_FULL
    /// <summary>
    /// Returns 0 without a cannon, whereas GetMovesLeft returns -1 in that case.
    /// </summary>
    public int GetBubblesLeft() {
        if (cannon != null) {
            return cannon.GetBubbleCount();
        }
        return 0;
    }
    #endregion

    #region GIVEUP
    public void OnGiveUp() {
        ToggleVisibleObjects(false);
        if (layoutCurr != null) {
            layoutCurr.DestroyAllBubbles();
        }
    }

    #endregion

    #region BOX
    public void SetBoxDropped() {
        isBoxDropped = true;
        if (this.OnBoxDropped != null) {
            this.OnBoxDropped.Invoke();
        } 
        PlayerData.boxesLifetime.Increment(1);
    }
    #endregion

    #region RESTART
    public bool HasFinishedLevel() {
        return hasFinishedLevel; //give a indicator for popup.
    }
    #endregion


    #region BOOST_BUBBLE
    /// <summary>
    /// Returns false without raising OnBoostPicked only when t is already the cannon's current
    /// type. If the current type is a boost, one unit of its item goes back to the inventory before
    /// the event fires; with boost A loaded, picking B returns one A.
    /// </summary>
    public bool SetBoostPicked(BubbleType t) {
        bool pickApplied = false;
        BubbleType pickedBoost = BubbleType.Null;

        if (cannon != null) {
            if (t == cannon.GetCurrentType()) {
                return false;
            } 

            BubbleType currType = cannon.GetCurrentType();
            if (GameUtilSGX.IsBoostBubbleType(currType)) {
                pickApplied = true;
                pickedBoost = currType;
            }
        }

        if (pickApplied && pickedBoost != BubbleType.Null) {
            string itemID = GameUtilSGX.BoostBubbleTypeToID(pickedBoost);
            if (!string.IsNullOrEmpty(itemID)) {
                PlayerData.inventory.Inc(itemID, 1);
            }
        }

        if (this.OnBoostPicked != null) {
            this.OnBoostPicked.Invoke(t);
        }
        return true;
    }
    #endregion

    #region GOAL
    /// <summary>
    /// Returns an empty string when there is no layout or no LocConfig; otherwise the localised
    /// text is built from the level type and the layout's two goal parameters.
    /// </summary>
    public string GetGoalProgessString() {
        if (layoutCurr == null) {
            return string.Empty;
        }
        if (LocConfig.Instance == null) {
            return string.Empty;
        }

        return LocConfig.Instance.LevelProgressToLoc(
            layoutConfig.levelType, 
            layoutCurr.GetGoalProgressParam1(), 
            layoutCurr.GetGoalProgressParam2()
        );
    }
    #endregion

    #region HUD
    /// <summary>
    /// A result of -1 means there is no cannon.
    /// </summary>
    public int GetMovesLeft() {
        int movesLeft = -1;
        if (cannon != null) {
            movesLeft = cannon.GetBubbleCount();
        }
        return movesLeft;
    }
    #endregion
    

    #region CHEAT
    /// <summary>
    /// Cheats run the same paths as real play, so all saving and UI flow still happens.
    /// </summary>
    public void CheatWin() {
        OnWin();
    }

    public void CheatLose() {
        OnBubblesEmpty();
    }
    #endregion

    #region START_SEQ
    //calling this will alow player to input..(at the end of dialogs)
    public void SetStartSeqOver() {
        // Marks the level played before input starts; BubbleUnlockCR later checks this flag for
        // the next level.
        levelProgress.SetPlayed(levelNumber, true);

        if (cannon != null) {
            cannon.enabled = true;
            // Enabled first and then initialised with the current layout; its child colliders are
            // switched on after that.
            cannon.Init(layoutCurr);
            Collider2D[] list = cannon.GetComponentsInChildren<Collider2D>();
            for (int i = 0; i < list.Length; ++i) {
                list[i].enabled = true;
            }
        }

        foreach (Animator animator in bucketAnimators) {
            Collider2D collider = animator.GetComponent<Collider2D>();
            if (collider == null) {
                continue;
            }
            collider.enabled = true;
        }

        foreach (Animator animator in pachinkoAnimators) {
            Collider2D collider = animator.GetComponent<Collider2D>();
            if (collider == null) {
                continue;
            }
            collider.enabled = true;
        }

        foreach (Collider2D collider in destroyOnCollide) {
            collider.enabled = true;
        }

        if (this.OnStartSeqOver != null) {
            this.OnStartSeqOver.Invoke();
        }
    }
    #endregion

    #region VISIBLE_OBJECTS
    /// <summary>
    /// Entries that are null or already destroyed are skipped.
    /// </summary>
    public void ToggleVisibleObjects(bool isActive) {
        foreach (GameObject go in visibleObjects) {
            if (go == null) {
                continue;
            }
            go.SetActive(isActive);
        }
    }
    #endregion

    #region SHOP
    public void OnBuyMoves() {
        if (cannon != null) {
            cannon.OnBuyMoves();
        }
    }
    #endregion
    
    #region ON_BUBBLES
    /// <summary>
    /// Reports both counts to achievements and checks for a win first. Otherwise three or more
    /// detached bubbles play "DetachBubble", any other pop or drop plays "PopBubble", and 0 and 0
    /// plays nothing; popped 3 with detached 2 gives "PopBubble". OnGoalProg fires in every case.
    /// </summary>
    void OnBubblesReduced(int popped, int detached) {
        if (layoutCurr == null) {
            return;
        }

        AchievementsMgr.Report(Achievement.Event.PopBubble, popped, AchievementsMgr.ReportType.Increment);
        AchievementsMgr.Report(Achievement.Event.DropBubble, detached, AchievementsMgr.ReportType.Increment);

        if (layoutCurr.IsLevelWin()) {
            OnWin();
        } else {
            WellNotifConfig.CreateNotifByBubblesDropped(detached);
            if (detached >= 3) {
                SetAnimTrigger("DetachBubble");
            } else if (popped > 0 || detached > 0) {
                SetAnimTrigger("PopBubble");
            }
        }

        if (this.OnGoalProg != null) {
            this.OnGoalProg.Invoke();
        }
    }

    void OnWin() {
        if (cannon != null) {
            // Taken before ShootRemaining below spends the leftover bubbles.
            bubbleCountWin = cannon.GetBubbleCount();
        }

        isWin = true;

        AudioMgrSGX.Instance.PlaySting(winSting);

        if (winNotifObj != null) {
            Instantiate<GameObject>(winNotifObj);
        }

        SetAnimTrigger("Win");

        // Play forces the "Win" state at once, on top of the trigger set just above.
        foreach (Animator animator in pachinkoAnimators) {
            if (animator == null) {
                continue;
            }
            animator.Play("Win");
        }

        if (this.OnWinSequence != null) {
            this.OnWinSequence.Invoke(true);
        }

        // Multiplayer pops every bubble and stops the cannon; the other modes drop the bubbles and
        // fire the remaining shots, which the win coroutines then poll for completion.
        if (NemesisUtil.IsMultiplayer()) {
            layoutCurr.PopAllBubbles();
            cannon.disableCannon();
        } else {
            if (layoutCurr != null) {
                layoutCurr.DetachAllBubbles();
            }
            if (cannon != null) {
                cannon.ShootRemaining();
            }
        }

        // Stars are saved later in WaitForWinCR, so GetStar still returns the pre-win value and
        // FreeSun counts only a first clear of a SaveGhost level.
        if (layoutConfig.levelType == LevelType.SaveGhost && levelProgress.GetStar(levelNumber) <= 0) {
            AchievementsMgr.Report(Achievement.Event.FreeSun, 1, AchievementsMgr.ReportType.Increment);
        }

        // Coroutines are started by name, so renaming a coroutine method breaks these calls
        // without a compile error.
        if (NemesisUtil.IsSinglePlayer()) {
            StartCoroutine("WaitForWinCR");
            if (this.OnGoalProg != null) {
                this.OnGoalProg.Invoke();
            }

            if (SwrveHelper.Instance != null && SwrveHelper.Instance.IsReady &&
            levelNumber < 10) {
                SwrveHelper.Instance.NamedEventTriggerOnce("Tutorial.Win." + (levelNumber + 1));
            }
            SwrveHelper.Instance.levelsFinishedPlusReplays ++;

        } else if (NemesisUtil.IsPractice()) {
            StartCoroutine("WaitForPracticeWinCR");
        } else if (NemesisUtil.IsMultiplayer()) {
            // Disable the cannon
            cannon = null;

            //  Update the score - 200 points for every second left
            Score += NemesisGameController.Instance.gameTime * 200;

            hasFinishedLevel = true; //set the flag here so we know we have finished a level.
            ShowNemesisResults();
        }
    }

    /// <summary>
    /// The earned count is the index plus one of the last threshold met; with thresholds 1000, 2000
    /// and 3000 and a score of 2500 it is 2. Only an increase is reported: 1 star before and 3 now
    /// reports 2.
    /// </summary>
    void SaveStarCount() {
        if (layoutConfig == null) {
            return;
        }

        int numStarsEarned = 0;

        for (int ctStar = 0; ctStar < layoutConfig.scoreStar.Length; ctStar ++) {
            if (score >= layoutConfig.scoreStar[ctStar]) {
                numStarsEarned = ctStar + 1;
            }
        }

        int prevStarCount = levelProgress.GetStar(levelNumber);
        if (!PlayerData.IsDungeonActive) {
            PlayerData.SetLevelStar(levelNumber, numStarsEarned);
        }
        levelProgress.SetStar(levelNumber, numStarsEarned);

        if (numStarsEarned > prevStarCount) {
            AchievementsMgr.Report(Achievement.Event.EarnStars, numStarsEarned - prevStarCount, AchievementsMgr.ReportType.Increment);
        }
        starsEarned = numStarsEarned;
    }

    /// <summary>
    /// Updates the local best when beaten; if not, and the user is logged in, the score is compared
    /// with the leaderboard value. With a local best of 5000, a score of 4000 and a leaderboard
    /// value of 3500, the score is still sent.
    /// </summary>
    void SaveHighScore() {
        int prevHighScore = levelProgress.GetHighScore(levelNumber);

        bool isNewHighScore = false;

        if (score > prevHighScore) {
            levelProgress.SetHighScore(levelNumber, score);

            isNewHighScore = true;
        }

        if (!isNewHighScore && Torrobex.Game.FBHelper.IsLoggedIn) {
            string userID = Torrobex.Game.FBHelper.CurrentUser.userId;
            int highScoreLeaderboard = FlightHelper.GetHighScore(userID, levelNumber);
            if (score > highScoreLeaderboard) {
                isNewHighScore = true;
            }
        }

        if (isNewHighScore) {
            FlightHelper.SendHighScore(levelNumber, score, null);
        }
    }


    void OnBubblesEmpty() {
        StartCoroutine(OnBubblesEmptyCR());
    }

    /// <summary>
    /// Waits until no bubble is flying and then one more second, so a shot still in the air that
    /// clears the board can set isWin first and cancel the loss.
    /// </summary>
    IEnumerator OnBubblesEmptyCR() {
        while (Bubble.countFly > 0) {
            yield return null;
        }

        yield return new WaitForSeconds(1f);

        if (!isWin) {
            SetAnimTrigger("Lose");

            AudioMgrSGX.Instance.PlaySting(loseSting);

            if (loseNotifObj != null) {
                Instantiate<GameObject>(loseNotifObj);
            }

            isLose = true;

            // Opens the revive screen by method name after loseWaitTime.
            Invoke("OpenUIRevive", loseWaitTime);

            //Analytics
            Dictionary<string, string> payload = new Dictionary<string, string>();
            GameUtilSGX.AddPayloadProgress2(ref payload);
            GameUtilSGX.AddPayloadProgressDungeon(ref payload);

            payload.Add("score", score.ToString());
            // Always reports one life lost per failure.
            payload.Add("livesLost", 1.ToString());
            payload.Add("currentLives", PlayerData.GetLife().ToString());

            string swrveEvent = "Level.Failed.";
            if (PlayerData.IsDungeonActive) {
                swrveEvent = "Dungeon.Failed.";
            }
            SwrveHelper.Instance.NamedEvent(swrveEvent + (levelNumber + 1), payload);
        }
    }

    void OpenUIRevive() {
        UIMgr.Open("UIRevive");
    }
    #endregion

    #region IDLE_WAIT
    /// <summary>
    /// Runs after each bubble attaches: goal progress is refreshed first, then an empty cannon
    /// starts the lose check.
    /// </summary>
    public void OnPostAttach() {
        if (this.OnGoalProg != null) {
            this.OnGoalProg.Invoke();
        }
        if (GetBubblesLeft() <= 0) {
            OnBubblesEmpty();
        }
    }
    #endregion

    #region NEMESIS
    /// <summary>
    /// Polls every 0.1 seconds until the cannon finishes its remaining shots, then reports the
    /// finish and shows the Nemesis results.
    /// </summary>
    IEnumerator WaitForMultiplayerWinCR() {
        if (cannon == null) {
            yield break;
        }
        yield return null;

        while (!cannon.IsShootRemainingDone()) {
            yield return new WaitForSeconds(0.1f);
        }

        Nemesis.playerFinishedTheGame();

        ShowNemesisResults();
    }

    /// <summary>
    /// After the remaining shots finish and the toast closes, the practice game time is set to 2.
    /// </summary>
    IEnumerator WaitForPracticeWinCR() {
        if (cannon == null) {
            yield break;
        }
        yield return null;

        while (!cannon.IsShootRemainingDone()) {
            yield return new WaitForSeconds(0.1f);
        }

        Dictionary<string, object> pl = new Dictionary<string, object>();
        pl.Add("message", "Congratulations!");
        yield return StartCoroutine(OpenAndWaitUICR("UILevelGoalToastNemesis", pl));
        NemesisGameController.Instance.gameTime = 2;
    }

    IEnumerator WaitForWinCR() {
        if (cannon == null) {
            yield break;
        }
        yield return null;

        #region Wait for shoot remaining
        // Waits at most 16 seconds of frame time for the remaining shots; on timeout it logs the
        // bubble counts and pauses the editor with Debug.Break.
        float timeout = 16f;
        float time = 0f;

        while (!cannon.IsShootRemainingDone() && time < timeout) {
            time += Time.deltaTime;
            yield return null;
        }

        if (time >= timeout) {
            Log.Error("Cannon shoot remaining timed out. Find out why");
            Log.Error("Bubble.count = {0}\nBubble.countFly = {1}", Bubble.count, Bubble.countFly);
            Debug.Break();
        }
        #endregion

        //Save data used in UIResultsWin
        int prevStars = levelProgress.GetStar(levelNumber);
        // prevStars is read before saving, so ClearedLevel below can tell whether this was the
        // first clear.
        SaveStarCount();
        SaveHighScore();

        yield return new WaitForSeconds(winWaitTime);

        // Win3Stars is raised before the plain Win event.
        if (starsEarned >= 3) {
            QuestMgr.TriggerEvent(QuestEvent.Win3Stars);
        }

        QuestMgr.TriggerEvent(QuestEvent.Win);

        // Level clear and save happen only after the whole results UI sequence is done.
        yield return StartCoroutine(WinUISequenceCR());
        PlayerData.ClearedLevel(levelNumber, prevStars == 0);
        PlayerData.Save();
        
        if (isBoxDropped) {
            yield return StartCoroutine(OpenAndWaitUICR("UIMysteryBoxFound", null));
        }

        // Errors in the event or analytics code are logged so that the rating prompt and
        // ReturnToMap still run.
        try {
            if (this.OnWinSequence != null) {
                this.OnWinSequence.Invoke(false);
            }
            if (isLevel0) {
                PlayerData.SetTutIntroDone();
            }

            Dictionary<string, string> payload = new Dictionary<string, string>();
            GameUtilSGX.AddPayloadProgress2(ref payload);
            GameUtilSGX.AddPayloadProgressDungeon(ref payload);

            payload.Add("movesLeft", bubbleCountWin.ToString());
            payload.Add("score", score.ToString());
            payload.Add("stars", starsEarned.ToString());

            string swrveEvent = "Level.Complete.";
            if (PlayerData.IsDungeonActive) {
                swrveEvent = "Dungeon.Complete.";
            }
            SwrveHelper.Instance.NamedEvent(swrveEvent + (levelNumber + 1), payload);

        } catch (Exception e) {
            Log.Debug("Exception {0}", e.ToString());
        }

        // Incremented on every win; nothing in this class resets it.
        int wins = PlayerPrefs.GetInt("WinsToday", 0) + 1;
        PlayerPrefs.SetInt("WinsToday", wins);

        // AskAfterWin decides whether the rating UI opens; when it does, the scene change waits
        // until it closes.
        if (UIRating.AskAfterWin(wins, starsEarned)) {
            while (UIMgr.IsOpen("UIRating")) {
                yield return null;
            }
        }

        ReturnToMap();
    }

    /// <summary>
    /// Logs a failed login and returns to the map either way.
    /// </summary>
    private void FlightLoginCallback(Flight.FlightResponse fr) {
        if (!String.IsNullOrEmpty(fr.Error)) {
            Log.Debug("GSBubbleShoot: Flight failed to login.");
        }
        ReturnToMap();
    }

    /// <summary>
    /// Cleans up the cannon, fires the exit tutorials outside dungeons, then loads "SevenStars" for
    /// a dungeon and "Map" otherwise.
    /// </summary>
    public void ReturnToMap() {
        if (cannon != null) {
            cannon.CleanUp();
        }

        TutorialMgr tutorialMgr = TutorialMgr.Instance;
        if (tutorialMgr != null && !PlayerData.IsDungeonActive) {
            tutorialMgr.TriggerTutorial(Tutorial.Trigger.LevelExit, levelNumber.ToString());
            // Stars counted up to the following level, since levelNumber is zero-based.
            int starsTillLevel = PlayerData.GetTotalStarsTillLevel(levelNumber + 1);
            tutorialMgr.TriggerTutorial(Tutorial.Trigger.LevelExitWithStars, starsTillLevel.ToString());

            if (!Torrobex.Game.FBHelper.IsLoggedIn) {
                tutorialMgr.TriggerTutorial(Tutorial.Trigger.LevelExitNoFB, levelNumber.ToString());
            }
        }

        AudioMgrSGX.Instance.SetBGMusic(returnToMap, true);
        string sceneName = PlayerData.IsDungeonActive ? "SevenStars" : "Map";
        SceneMgr.Instance.Load(sceneName);
    }


    void ReportHoroscopeAchievement(Quest q) {
        if (q == null) {
            return;
        }
        AchievementsMgr.Report(Achievement.Event.ReadHoroscope, 1, AchievementsMgr.ReportType.Increment);
    }

    /// <summary>
    /// Polls the flag once per frame and then yields one extra frame.
    /// </summary>
    IEnumerator WaitForAdsDone() {
        Log.Debug("Waiting for ads done");
        while (doWaitForAdsDone) {
            yield return null;
        }
        Log.Debug("Ads done");
        yield return null;
    }
    
    /// <summary>
    /// "UIHoroscope" is renamed to "UIHoroscope" plus the horoscope type of the quest's reward, and
    /// the achievement is reported only when a quest was found. One frame passes after opening so
    /// IsOpen reflects the new UI; then it optionally waits for ads and finally until the UI
    /// closes.
    /// </summary>
    IEnumerator OpenAndWaitUICR(string uiName, Dictionary<string, object> payload = null) {
        if (uiName.Equals("UIHoroscope")) {
            Quest q = null;
            if (payload.ContainsKey("questHoroscope")) {
                q = (Quest)payload["questHoroscope"];
            }
            if (q != null) {
                Horoscope.Type horoscopeType = UIHoroscope.GetType(q.rewardType);
                uiName = "UIHoroscope" + horoscopeType.ToString();
            }
            ReportHoroscopeAchievement(q);
        }
        UIMgr.Open(uiName, payload);

        yield return null;

        if (payload != null && 
            payload.ContainsKey(WAIT_FOR_ADS_KEY)) {
            yield return StartCoroutine("WaitForAdsDone");
        }

        while (UIMgr.IsOpen(uiName)) {
            yield return null;
        }
    }

    /// <summary>
    /// Skipped in dungeons and once the next level has been played. Shows the first store item
    /// unlocked after this level, so an item with levelUnlock 5 shows after level index 4; items
    /// with levelUnlock 1 are ignored. The popup stays for horoscopeUnlockedDelay.
    /// </summary>
    IEnumerator BubbleUnlockCR() {
        if (PlayerData.IsDungeonActive) {
            yield break;
        }

        if (PlayerData.levelProgress.GetPlayed(levelNumber + 1)) {
            yield break;
        }

        StoreConfig sc = StoreConfig.Instance;
        if (sc == null) {
            yield break;
        }

        Log.Debug(Log.Func());
        foreach (StoreConfig.Item item in sc.items) {
            if (item.levelUnlock == 1) {
                continue;
            }
            if (item.levelUnlock - 1 != levelNumber) {
                continue;
            }

            Dictionary<string, object> payload = new Dictionary<string, object>();
            if (payload == null) {
                break;
            }

            Log.Debug(item.id);
            payload.Add("id", item.id);

            UIMgr.Open("UIBubbleUnlocked", payload);
            yield return new WaitForSeconds(horoscopeUnlockedDelay);
            UIMgr.Close("UIBubbleUnlocked");
            break;
        }
    }

    /// <summary>
    /// Hides the scene, closes every UI, and shows the bubble unlock and the results before closing
    /// the HUD. Each completed horoscope quest is then shown; the quest list opens only for a
    /// non-horoscope quest when no horoscope was shown.
    /// </summary>
    IEnumerator WinUISequenceCR() {
        ToggleVisibleObjects(false);
        UIMgr.CloseAll(null);
        yield return null;

        yield return StartCoroutine(BubbleUnlockCR());

        Dictionary<string, object> payload = GetResultsWinPayload();
        yield return StartCoroutine(OpenAndWaitUICR("UIResultsWin", payload));
        UIMgr.CloseImmediate("UIHUD");

        bool hasHoroscope = false;
        // Unsubscribing here keeps further completions from being appended while the loop below
        // enumerates the list and yields.
        QuestMgr.onComplete -= OnQuestComplete;
        if (questsCompleted != null) {
            foreach (Quest q in questsCompleted) {
                if (q == null) {
                    continue;
                }
                if (q.reward == Quest.RewardType.Horoscope) {
                    hasHoroscope = true;

                    // show horoscope quests as seen already
                    q.SetIsSeen(true);
                    if (payload != null) {
                        if (payload.ContainsKey("quest")) {
                            payload["quest"] = q;
                        } else {
                            payload.Add("quest", q);
                        }

                        payload["questHoroscope"] = q;
                    }

                    if (PlayerData.GetSign() == Horoscope.Sign.Null) {
                        GlobalConfig gc = GlobalConfig.Instance;
                        if (gc != null) {
                            // Set, not Inc: a player without a sign gets exactly the initial gems
                            // and full lives.
                            PlayerData.inventory.Set("GEM", gc.initialGem);
                            PlayerData.SetLife(gc.maxLife);
                        }

                        Log.Debug("Swrve send Tutorial Sign");
                        if (SwrveHelper.Instance != null && SwrveHelper.Instance.IsReady) {
                            SwrveHelper.Instance.NamedEvent("Tutorial.Sign");
                        }

                        yield return StartCoroutine(OpenAndWaitUICR("UISignChooser", null));

                        yield return null;
                        // "Tutorial.NoSign" is sent once however long the date entry screen stays
                        // open.
                        bool doneOnce = false;
                        while (UIMgr.IsOpen("UIDateEntry")) {
                            if (!doneOnce) {
                                Log.Debug("Swrve sent Tutorial no sign");
                                SwrveHelper.Instance.NamedEvent("Tutorial.NoSign");
                                doneOnce = true;
                            }
                            yield return null;
                        }
                    } else {
                        UIMgr.Open("UIHoroscopeUnlocked", payload);
                        yield return new WaitForSeconds(horoscopeUnlockedDelay);
                        UIMgr.Close("UIHoroscopeUnlocked");
                    }

                    yield return StartCoroutine(OpenAndWaitUICR("UIHoroscope", payload));
                }
            }
        }
        if (payload != null && payload.ContainsKey("questOther") &&
            payload["questOther"] != null && !hasHoroscope) {

            yield return StartCoroutine(OpenAndWaitUICR("UIQuestList", null));
        }
    }

    /// <summary>
    /// At the configured free love level, the HoroLove quest is forced complete and appended if
    /// unseen and not already listed. Only the first list entry fills the payload: a horoscope
    /// quest sets questHoroscope, anything else sets questOther, so a list of a coin quest then a
    /// horoscope gives only questOther.
    /// </summary>
    private Dictionary<string, object> GetResultsWinPayload() {
        Dictionary<string, object> payload = new Dictionary<string, object>();

        Quest horoscopeQuest = null;
        Quest otherQuest = null;

        try {
            if (levelNumber == (GlobalConfig.Instance.freeLoveHoroscopeLevel - 1)) {
                Quest qFreeHoroLove = QuestMgr.list.Find(
                    delegate(Quest q) {
                        return q.id == "HoroLove";
                    } 
                );
                if (qFreeHoroLove != null &&
                    !qFreeHoroLove.IsSeen() &&
                    questsCompleted.IndexOf(qFreeHoroLove) < 0) {

                    qFreeHoroLove.evtCount = qFreeHoroLove.evtTarget;

                    questsCompleted.Add(qFreeHoroLove);
                }
            }

            if (questsCompleted != null) {
                foreach (Quest q in questsCompleted) {
                    if (q.reward == Quest.RewardType.Horoscope) {
                        horoscopeQuest = q;
                        break;
                    } else {
                        otherQuest = q;
                        break;
                    }
                }
            }

        } catch (Exception e) {
            // Errors are logged and the payload is still returned with stars and coins, the quest
            // entries left null.
            Log.Error("Exception {0}", e.ToString());
        }


        payload.Add("stars", starsEarned);
        payload.Add("coins", coinsEarned);
        payload.Add("questHoroscope", horoscopeQuest);
        payload.Add("questOther", otherQuest);

        return payload;
    }

    /// <summary>
    /// Appends every completion as it arrives; duplicates are not filtered here.
    /// </summary>
    private void OnQuestComplete(Quest q) {
        if (questsCompleted == null) {
            return;
        }
        questsCompleted.Add(q);
    }

    public void SetLose() {
        isLose = true;
    }

    new public void OnApplicationPause(bool isPaused) {
        base.OnApplicationPause(isPaused);

        // The pause menu opens only in single player and only while the level is neither won nor
        // lost.
        if (NemesisUtil.IsSinglePlayer() &&
            isPaused &&
            !isWin && !isLose) {
            UIMgr.Open("UIPause");
        }
    }
    #endregion

    /// <summary>
    /// Each new bubble loaded by the cannon ends the layout's turn.
    /// </summary>
    void OnNewBubble() {
        if (layoutCurr != null) {
            layoutCurr.BubblesEndTurn();
        } 
    }

    public void ShowLevelIntro() {
        StartCoroutine("ShowNemesisIntroToastCR");
    }

    IEnumerator ShowNemesisIntroToastCR() {
        Dictionary<string, object> payload = new Dictionary<string, object>();
        payload.Add("message", "Get the highest score to win!");
        yield return StartCoroutine(OpenAndWaitUICR("UILevelGoalToastNemesis", payload));
    }

    public void ShowWaitingForOpponent() {
        StartCoroutine("ShowWaitingForOpponentCR");
    }

    IEnumerator ShowWaitingForOpponentCR() {
        Dictionary<string, object> payload = new Dictionary<string, object>();
        payload.Add("message", "Waiting for opponent to finish...");
        yield return StartCoroutine(OpenAndWaitUICR("UILevelGoalToastNemesisModal", payload));
    }

    public void ShowNemesisResults() {
        StartCoroutine("ShowNemesisResultsCR");
    }

    /// <summary>
    /// With time left and the opponent still playing, a waiting modal shows (except in practice)
    /// and the timer or the opponent finishing is polled every 0.1 seconds. Then "Duel Finished!"
    /// or "Time's Up!" is toasted, the scene hidden and all UIs closed, and the results open with
    /// stars and coins.
    /// </summary>
    IEnumerator ShowNemesisResultsCR() {
        if (NemesisGameController.Instance.gameTime > 0) {
            if (!NemesisGameController.Instance.opponentFinished) {
                if (Nemesis.Data.GameMode != Nemesis.Data.NemesisGameMode.PRACTICE) {
                    ShowWaitingForOpponent();
                }
                while (NemesisGameController.Instance.gameTime > 0 && !NemesisGameController.Instance.opponentFinished) {
                    yield return new WaitForSeconds(0.1f);
                }
                UIMgr.Close("UILevelGoalToastNemesisModal");
            }
            Dictionary<string, object> pl = new Dictionary<string, object>();
            pl.Add("message", "Duel Finished!");
            yield return StartCoroutine(OpenAndWaitUICR("UILevelGoalToastNemesis", pl));
        } else {
            Dictionary<string, object> pl = new Dictionary<string, object>();
            pl.Add("message", "Time's Up!");
            yield return StartCoroutine(OpenAndWaitUICR("UILevelGoalToastNemesis", pl));
        }

        ToggleVisibleObjects(false);
        UIMgr.CloseAll(null);
        yield return null;

        while (UIMgr.IsOpen("UILevelGoalToastNemesis")) {
            yield return null;
        }

        Dictionary<string, object> payload = new Dictionary<string, object>();
        payload.Add("stars", starsEarned);
        payload.Add("coins", coinsEarned);
        Nemesis.playerFinishedTheGame();
        yield return StartCoroutine(OpenAndWaitUICR("UIResultsNemesis", payload));
    }
}
