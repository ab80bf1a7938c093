/*
 * Drives the in-game HUD for the bubble shooter. At start it subscribes to GSBubbleShoot events,
 * fills the texts and places the star markers from the level layout config. After that, each event
 * handler refreshes the score, goal progress, stars, box indicator or head-to-head fields. In
 * head-to-head mode the standard top and bottom bars are swapped for the nemesis panels. A disable
 * counter shared by the start and win sequences decides whether the canvas group accepts input.
 * The boost buttons spend inventory items or gems and report purchases through SwrveHelper.
 */
using Altitude;
using Torrobex.Game;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIHUD : MonoBehaviour {
  [SerializeField] GameObject boxIndicator;
  [SerializeField] Text textScore;
  [SerializeField] Text textGoal;
  [SerializeField] Text textGoalProgress;
  [SerializeField] UIProgressBar progressBar;
  [SerializeField] RectTransform[] starsOn;
  [SerializeField] RectTransform[] starsOff;
  [SerializeField] Button buttonBomb;
  [SerializeField] Button buttonRainbow;
  [SerializeField] Button buttonFire;
  [SerializeField] Button buttonNeutral;
  [SerializeField] Button buttonMoves;
  [SerializeField] Button buttonPause;

  [SerializeField] AudioClip useBoostSuccess;
  [SerializeField] AudioClip useBoostFail;

  // components specific for nemesis ui
  [SerializeField] Text textNemesisPlayerName;
  [SerializeField] Text textNemesisPlayerTextScore;
  [SerializeField] Text textNemesisOpponentName;
  [SerializeField] Text textNemesisOpponentTextScore;
  [SerializeField] Text textNemesisTimeRemaining;

  /// <summary>
  /// Score last pulled from GSBubbleShoot in OnScoreChanged; it drives the score texts, the
  /// progress bar and the stars.
  /// </summary>
  public int scoreCurr;
  /// <summary>
  /// These defaults stay only if InitProgressBar finds no layout config or progress bar. Otherwise
  /// scoreStar is replaced by the config's array and scoreMax becomes its last entry.
  /// </summary>
  public int[] scoreStar = { 1000, 2000, 3000 };
  public int scoreMax = 5000;

  /// <summary>
  /// Count of outstanding reasons to block input. The canvas group is interactable only while it is
  /// zero, and DisableCountInc keeps it from going negative.
  /// </summary>
  private int disableCount;

  private CanvasGroup canvasGroup;
  private LayoutConfig layoutConfig;


  // Use this for initialization
  void Start() {
    // Subscriptions happen only when the game state exists at Start; otherwise the HUD keeps its
    // initial values. OnDestroy removes the same seven handlers so the event no longer holds
    // delegates into this component.
    if (GSBubbleShoot.Instance != null) {
      GSBubbleShoot.Instance.OnGoalProg += OnGoalProg;
      GSBubbleShoot.Instance.OnScoreChanged += OnScoreChanged;
      GSBubbleShoot.Instance.OnBoxDropped += OnBoxDropped;
      GSBubbleShoot.Instance.OnWinSequence += OnWinSequence;
      GSBubbleShoot.Instance.OnStartSeqOver += OnStartSeqOver;
      GSBubbleShoot.Instance.OnTimerTick += OnTimerTick;
      GSBubbleShoot.Instance.OnOpponentScoreChanged += OnOpponentScoreChanged;
    }

    InitHUDComponents();
    InitTexts();
    InitProgressBar();
    ToggleBoostMove(false);

    if (boxIndicator != null) {
      boxIndicator.SetActive(false);
    }

    // The canvas group must be fetched before DisableCountInc, which does nothing without it. The
    // count of 1 blocks input until OnStartSeqOver brings it back to 0.
    canvasGroup = GetComponent<CanvasGroup>();
    DisableCountInc(1);

    // Disable pause button during tutorial
    if (PlayerData.GetSign() == Horoscope.Sign.Null && buttonPause != null) {
      buttonPause.interactable = false;
    }
  }

  void OnDestroy() {
    if (GSBubbleShoot.Instance != null) {
      GSBubbleShoot.Instance.OnGoalProg -= OnGoalProg;
      GSBubbleShoot.Instance.OnScoreChanged -= OnScoreChanged;
      GSBubbleShoot.Instance.OnBoxDropped -= OnBoxDropped;
      GSBubbleShoot.Instance.OnWinSequence -= OnWinSequence;
      GSBubbleShoot.Instance.OnStartSeqOver -= OnStartSeqOver;
      GSBubbleShoot.Instance.OnTimerTick -= OnTimerTick;
      GSBubbleShoot.Instance.OnOpponentScoreChanged -= OnOpponentScoreChanged;
    }
  }

  void InitProgressBar() {
    // InitTexts runs first and usually loads the config here. A null result leaves the default
    // thresholds in place.
    if (layoutConfig == null) {
      layoutConfig = GameUtilSGX.GetLayoutConfig();
    }

    if (layoutConfig == null) {
      return;
    }

    if (progressBar == null) {
      return;
    }

    RectTransform rectTransformBar = progressBar.GetComponent<RectTransform>();
    float widthBar = rectTransformBar.rect.width;

    // scoreMax is the last threshold, so the bar reaches 1.0 exactly when the final star is
    // earned.
    scoreStar = layoutConfig.scoreStar;
    scoreMax = scoreStar[scoreStar.Length - 1];
    scoreCurr = 0;

    for(int i = 0; i < scoreStar.Length; i++) {
      if (starsOn[i] == null) {
        continue;
      }

      // Example: thresholds 1000, 2000, 3000 on a 300-wide bar with 20-wide stars give x = 100,
      // 200 and 300. The last is clamped to 290 so the star stays inside the bar; the lower bound
      // is 10.
      float percent = (float)scoreStar[i] / (float)scoreMax;
      float xPos = widthBar * percent;
      float xMin = starsOn[i].rect.width * 0.5f;
      float xMax = widthBar - starsOn[i].rect.width * 0.5f;
      xPos = Mathf.Clamp(xPos, xMin, xMax);

      starsOn[i].localPosition = new Vector3(xPos, 0, 0);
      // On-stars start hidden and are revealed only by UpdateStars. Each off-star is moved to the
      // same position so the pair lines up.
      starsOn[i].gameObject.SetActive(false);
      if (starsOff[i] != null) {
        starsOff[i].localPosition = starsOn[i].localPosition;
      }
    }

    progressBar.SetProgress(0);
  }

  void InitTexts() {
    if (layoutConfig == null) {
      layoutConfig = GameUtilSGX.GetLayoutConfig();
    }

    if (layoutConfig == null) {
      return;
    }

    // Without localisation the method returns before writing anything, including the score and
    // nemesis fields, so they keep whatever the prefab holds.
    if (LocConfig.Instance == null) {
      return;
    }

    if (textScore != null) {
      textScore.text = "0";
    }

    if (textGoal != null) {
      textGoal.text = LocConfig.Instance.LevelTypeToLocShort(layoutConfig.levelType);
    }

    if (textGoalProgress != null && GSBubbleShoot.Instance) {
      textGoalProgress.text = GSBubbleShoot.Instance.GetGoalProgessString();
    }

    // Head-to-head texts are set only when a controller exists. The timer shows 99 until
    // OnTimerTick writes the controller's gameTime.
    if (NemesisGameController.Instance != null) {
      if (textNemesisPlayerName != null) {
        if (Nemesis.Data.GameMode == Nemesis.Data.NemesisGameMode.PRACTICE)
          textNemesisPlayerName.text = "Your Score";
        else
          textNemesisPlayerName.text = NemesisGameController.Instance.myName;
      }

      if (textNemesisPlayerTextScore != null) {
        textNemesisPlayerTextScore.text = "0";
      }

      if (textNemesisOpponentName != null) {
        textNemesisOpponentName.text = NemesisGameController.Instance.opponentName;
      }

      if (textNemesisOpponentTextScore != null) {
        textNemesisOpponentTextScore.text = "0";
      }

      if (textNemesisTimeRemaining != null) {
        textNemesisTimeRemaining.text = "99";
      }
    }
  }

  /// <summary>
  /// Each path must exist in the prefab hierarchy: Transform.Find returns null for a missing child,
  /// and the chained gameObject access would then throw.
  /// </summary>
  void InitHUDComponents() {
    /*
      Both scoring models shares some common code so while initializing we have to disable some
      components that are not used for Nemesis game modes
    */
    if (NemesisUtil.IsActive() == true) {
      // disable unused components
      gameObject.transform.Find("PanelBase/TopBar/ImageBGTop").gameObject.SetActive(false);
      gameObject.transform.Find("PanelBase/TopBar/MysteryBoxFound").gameObject.SetActive(false);
      gameObject.transform.Find("PanelBase/TopBar/ScoreProgressBar").gameObject.SetActive(false);
      gameObject.transform.Find("PanelBase/TopBar/GoalProgress").gameObject.SetActive(false);
      gameObject.transform.Find("PanelBase/TopBar/TextScoreTotal").gameObject.SetActive(false);
      gameObject.transform.Find("PanelBase/BottomBar/ImageBGBottom").gameObject.SetActive(false);
      gameObject.transform.Find("PanelBase/BottomBar/PauseButton").gameObject.SetActive(false);
      gameObject.transform.Find("PanelBase/BottomBar/Boosts").gameObject.SetActive(false);
      gameObject.transform.Find("PanelBase/BottomBar/BoostMoves").gameObject.SetActive(false);
      // show nemesis components
      gameObject.transform.Find("PanelBase/TopBar/NemesisUITop").gameObject.SetActive(true);
      gameObject.transform.Find("PanelBase/BottomBar/NemesisUIBottom").gameObject.SetActive(true);
    }

    // This is checked independently of IsActive and hides the opponent name, opponent score and
    // timer inside the nemesis panels.
    if (NemesisUtil.IsPractice() == true) {
      gameObject.transform.Find("PanelBase/TopBar/NemesisUITop/NemesisOpponentName").gameObject.SetActive(false);
      gameObject.transform.Find("PanelBase/TopBar/NemesisUITop/NemesisOpponentTextScoreTotal").gameObject.SetActive(false);

      gameObject.transform.Find("PanelBase/BottomBar/NemesisUIBottom/TimeRemaining").gameObject.SetActive(false);
    }
  }

  //--------------------------------------------------------------------------------
  #region Events
  //--------------------------------------------------------------------------------

  void OnGoalProg() {
    // Re-reads the full progress string from the game state instead of tracking progress here.
    if (textGoalProgress != null && GSBubbleShoot.Instance) {
      textGoalProgress.text = GSBubbleShoot.Instance.GetGoalProgessString();
    }
  }

  void OnScoreChanged() {
    if (GSBubbleShoot.Instance == null) {
      return;
    }

    if (textScore == null) {
      return;
    }

    // Example: a score of 2500 against thresholds 1000, 2000, 3000 writes "2500", sets the bar to
    // about 0.83 and reveals the first two stars.
    scoreCurr = GSBubbleShoot.Instance.Score;
    if (textScore != null) {
      textScore.text = "" + scoreCurr;
    }

    UpdateProgressBar();
    UpdateStars();

    // The same score also feeds the player's head-to-head score text.
    if (textNemesisPlayerTextScore != null) {
      textNemesisPlayerTextScore.text = "" + scoreCurr;
    }

    // Solo play may have no head-to-head controller.
    if (NemesisGameController.Instance != null) NemesisGameController.Instance.Score = scoreCurr;
  }

  void OnOpponentScoreChanged() {
    // The opponent score comes from GSBubbleShoot, not from the head-to-head controller.
    if (textNemesisOpponentTextScore != null) {
      textNemesisOpponentTextScore.text = "" + GSBubbleShoot.Instance.OpponentScore;
    }
  }

  void UpdateStars() {
    // Checks the first three thresholds and only ever turns stars on, so a revealed star stays
    // visible.
    int length = 3;
    for(int i = 0; i < length; i++) {
      if (scoreCurr >= scoreStar[i]) {
        if (starsOn.Length > i && starsOn[i] != null) {
          starsOn[i].gameObject.SetActive(true);
        }
      }
    }
  }

  void OnBoxDropped() {
    if (boxIndicator != null) {
      // Hidden in Start and shown on the first box drop; nothing in this class hides it again.
      boxIndicator.SetActive(true);
    }
  }

  void OnTimerTick() {
    // Runs only when Start subscribed, and copies the controller's remaining gameTime into the
    // timer text.
    int timerLeft = NemesisGameController.Instance.gameTime;
    textNemesisTimeRemaining.text = timerLeft.ToString();
  }
  #endregion

  //--------------------------------------------------------------------------------
  #region Win sequence related
  //--------------------------------------------------------------------------------

  void OnWinSequence(bool isActive) {
    // This direct assignment is immediately recomputed by DisableCountInc, so the counter decides
    // the final state. Example: after the start sequence the count is 0; win true raises it to 1
    // and blocks input, and win false returns it to 0.
    if (canvasGroup != null) {
      canvasGroup.interactable = !isActive;
    }

    DisableCountInc(isActive == true ? 1 : -1);
  }

  void OnStartSeqOver() {
    DisableCountInc(-1);
  }

  void DisableCountInc(int delta) {
    if (canvasGroup == null) {
      return;
    }

    disableCount += delta;
    // Clamping stops extra decrements from banking credit: at 0 a further -1 stays 0, so the next
    // +1 still blocks input.
    if (disableCount < 0) {
      disableCount = 0;
    }

    canvasGroup.interactable = (disableCount == 0);
  }
  #endregion

  //--------------------------------------------------------------------------------
  #region Progress bar
  //--------------------------------------------------------------------------------

  void UpdateProgressBar() {
    if (progressBar == null) {
      return;
    }
    // The ratio passes 1.0 once the score exceeds the top threshold, e.g. 4500 / 3000 = 1.5.
    float percent = (float)scoreCurr / (float)scoreMax;
    progressBar.SetProgress(percent);
  }
  #endregion

  //--------------------------------------------------------------------------------
  #region Boost related
  //--------------------------------------------------------------------------------

  public void OnBoostMoves() {
    // Opens the purchase dialog for the moves boost, passing this component under "source".
    Dictionary<string, object> payload = new Dictionary<string, object>();
    payload.Add("type", "BST_MOVES2");
    payload.Add("source", this);
    UIMgr.Open("UIBoostPurchase", payload);
  }

  public void OnBuyBoostYes(BuyBoostParam param) {
    // Only the moves boost is handled here; any other type is ignored.
    if (param.type != "BST_MOVES2") {
      return;
    }

    StoreConfig storeConfig = StoreConfig.Instance;
    if (storeConfig == null) {
      return;
    }

    StoreConfig.Item item = storeConfig.GetItem(param.type);
    if (item == null) {
      return;
    }

    int quantityPurchased = param.quantity;
    int costTotal = item.cost * quantityPurchased;
    // Example: an item cost of 9 and a quantity of 2 needs 18 gems. With fewer gems the method
    // returns before anything is deducted or granted.
    if (PlayerData.inventory.Get("GEM") < costTotal) {
      return;
    }

    // Update PlayerData.Inventory
    PlayerData.inventory.Inc("GEM", -costTotal);
    // Update gemsSpent & gemsPurchases
    PlayerData.gemsSpent.Increment(costTotal);
    SwrveHelper.Instance.gemsPurchases++;
    SwrveHelper.Instance.gemsSpent += costTotal;

    // Moves are granted only after the gems are deducted and the spend is recorded. The button is
    // then hidden until ToggleBoostMove(true) is called.
    GSBubbleShoot.Instance.OnBuyMoves();
    ToggleBoostMove(false);

    string itemType = "BST_MOVES2";
    SwrveHelper.Instance.Purchase(itemType, "GEM", costTotal, quantityPurchased);

    Dictionary<string, string> payload = new Dictionary<string, string>();
    payload.Add("cost", costTotal + "GEM");
    payload.Add("quantity", quantityPurchased.ToString());
    payload.Add("source", this.name);
    // Both helpers append progress fields to the same payload by reference before the named event
    // is sent.
    GameUtilSGX.AddPayloadProgress(ref payload);
    GameUtilSGX.AddPayloadProgressDungeon(ref payload);
    SwrveHelper.Instance.NamedEvent("Store.Purchase." + itemType, payload);
  }

  public void OnBoostBomb() {
    UseBoost(BubbleType.BstBomb, "BST_BOMB");
  }

  public void OnBoostRainbow() {
    UseBoost(BubbleType.BstRainbow, "BST_RAINBOW");
  }

  public void OnBoostFireball() {
    UseBoost(BubbleType.BstFire, "BST_FIRE");
  }

  public void OnBoostNeutral() {
    UseBoost(BubbleType.BstNeutral, "BST_NEUTRAL");
  }

  /// <summary>
  /// Shared by the four boost buttons; ID serves as both the inventory key and the store item ID.
  /// </summary>
  void UseBoost(BubbleType type, string ID) {
    GSBubbleShoot gameShoot = GSBubbleShoot.Instance;
    if (gameShoot == null) {
      return;
    }

    // When no shots are left, nothing is spent, played or opened.
    if (gameShoot.GetBubblesLeft() <= 0) {
      return;
    }

    // With none owned, plays the fail sound and opens the store on the Bubbles tab for that item
    // instead.
    if (PlayerData.inventory.Get(ID) <= 0) {
      AudioMgrSGX.Instance.PlaySFX(useBoostFail);
      Dictionary<string, object> payload = new Dictionary<string, object>();
      payload.Add("tab", StoreConfig.Item.Type.Bubbles);
      payload.Add("id", ID);
      payload.Add("source", gameObject.name);
      UIMgr.Open("UIStore", payload);
      return;
    }

    // One item is consumed only when the game accepts the pick. A rejected pick plays the fail
    // sound and leaves the inventory unchanged.
    if (gameShoot.SetBoostPicked(type)) {
      AudioMgrSGX.Instance.PlaySFX(useBoostSuccess);
      PlayerData.inventory.Inc(ID, -1);
    } else {
      AudioMgrSGX.Instance.PlaySFX(useBoostFail);
    }
  }

  /// <summary>
  /// Start calls this with false, so the moves button stays hidden until a call with true.
  /// </summary>
  public void ToggleBoostMove(bool isActive) {
    if (buttonMoves != null) {
      buttonMoves.gameObject.SetActive(isActive);
    }
  }

  /// <summary>
  /// Covers the moves button as well as the four boost buttons, but sets only interactivity, not
  /// visibility.
  /// </summary>
  public void ToggleBoostsInteractable(bool isInteractable) {
    if (buttonBomb != null) {
      buttonBomb.interactable = isInteractable;
    }
    if (buttonRainbow != null) {
      buttonRainbow.interactable = isInteractable;
    }
    if (buttonFire != null) {
      buttonFire.interactable = isInteractable;
    }
    if (buttonMoves != null) {
      buttonMoves.interactable = isInteractable;
    }
    if (buttonNeutral != null) {
      buttonNeutral.interactable = isInteractable;
    }
  }
  #endregion
}
