/*
 * Keeps one player's game state in static fields (inventory, lives, lifetime counters, level and
 * dungeon progress, tutorials, gates, horoscope signs and difficulty) and converts it to and from
 * a flat key/value dictionary. Load reads the encrypted save through SaveMgr, then either resets
 * to defaults or restores the state through LoadDictionary. After that it subscribes change
 * handlers, runs the daily login and clears inactive dungeon data. Save does nothing until Load
 * has run; it then builds the dictionary with ToDictionary and writes it locally, and also online
 * when asked. Update is meant to run every frame: it refills lives on a timer based on the
 * timePrevLife timestamp and turns the valuesChanged flag into one onChanged call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Ionic.Zlib;
using UnityEngine;
using Altitude;
using Torrobex.Game;

/// <summary>
/// Every member is static, so all callers share one copy of this state, and whatever they change is
/// what the next Save writes.
/// </summary>
public static class PlayerData {
  #region User Data

  /// <summary>
  /// UpdateLife runs from Update at most once per this many unscaled seconds instead of on every
  /// frame.
  /// </summary>
  const float UPDATE_LIFE_INTERVAL = 2f;
  /// <summary>
  /// 7 is binary 111, so this mask covers the three lowest bits; the next two masks are the single
  /// bits 8 and 16 above them.
  /// </summary>
  const int LEVEL_STAR_MASK = 7;
  const int LEVEL_PLAYED_MASK = 8;
  const int LEVEL_UNLOCK_MASK = 16;

  /// <summary>
  /// Reset replaces this object with a new Inventory built from the same item ids.
  /// </summary>
  public static Inventory inventory = new Inventory(
    new string[] {
      "GEM", "COIN",
      "BST_FIRE", "BST_RAINBOW", "BST_BOMB", "BST_LINE", "BST_MOVES"
    });

  public static DailyLogin dailyLogin = new DailyLogin();

  /// <summary>
  /// Private so that outside code goes through SetLife, which clamps; UpdateLife and LoadDictionary
  /// set it directly.
  /// </summary>
  static SecureInt life = new SecureInt(5);
  /// <summary>
  /// These counters are saved and loaded as plain ints under keys of the same names.
  /// </summary>
  public static SecureInt coinsLifetime = new SecureInt(0),
                   gemsLifetime = new SecureInt(0),
                   boxesLifetime = new SecureInt(0),
                   coinsSpent = new SecureInt(0),
                   gemsSpent = new SecureInt(0),
                   livesBought = new SecureInt(0),
                   sessionCount = new SecureInt(0),
                   firstIAPSession = new SecureInt(0),
                   levelsStarted = new SecureInt(0);

  /// <summary>
  /// A fixed culture means that timestamps written with ToString(culture) and read back with
  /// DateTime.Parse(..., culture) share one format whatever the device locale is.
  /// </summary>
  public static CultureInfo culture = new CultureInfo("en-US");
  /// <summary>
  /// An empty dateAskLife means no ask is recorded; timePrevLife holds the start of the current
  /// refill period and is empty when lives are full; an empty timeGateUnlock means no gate timer.
  /// </summary>
  public static string dateAskLife = string.Empty,
                       timePrevLife = DateTime.Now.ToString(culture),
                       timeGateUnlock = null;

  /// <summary>
  /// levelCleared stays at -1 until ClearedLevel runs; levelNewStars holds the star change from the
  /// last SetLevelStar.
  /// </summary>
  public static int timeGateWaitSeconds = 0,
                    levelNewStars = 0,
                    levelCleared = -1;

  /// <summary>
  /// Counts down to the next UpdateLife. Because it starts at 0, the first Update after
  /// initialization refills lives at once.
  /// </summary>
  static float updateLifeInterval = 0f;
  /// <summary>
  /// Refill period in seconds; -1 means it hasn't been computed yet. UpdateLife or
  /// GetSecondsToNextLife fills it once from config and then keeps it.
  /// </summary>
  static int refillLifeSeconds = -1;

  /// <summary>
  /// loadDone turns on Save; the other flags are written by ToDictionary and restored by
  /// LoadDictionary.
  /// </summary>
  static bool tutIntroDone = false,
              tutMBoxDone = false,
              loadDone = false,
              flightFirstLoginDone = false,
              ratingDone = false,
              timedChestActive = false;
  
  /// <summary>
  /// levelAdvanced is recomputed by every ClearedLevel call.
  /// </summary>
  public static bool levelAdvanced = false, dungeonCompleted = false;
  public static int dungeonClaimed = 0;
  public static bool dungeonShowPopup = true,
      dungeonShowPopupToday = true;
  public static bool sevenStarsAvailableAll = false;

  static bool socialAutoLogin = true;
  static private bool isInitialized = false;
  
  public static int dungeonLevelLost = 0;

  /// <summary>
  /// Null means no sign is chosen; both signs are stored by enum name.
  /// </summary>
  static Horoscope.Sign sign = Horoscope.Sign.Null,
                        otherSign = Horoscope.Sign.Null;

  // Achievements
  static Dictionary<Achievement.Event, int> achievementsProgress;
  static List<string> achievementsDone;

  /// <summary>
  /// Update raises this at most once per call when valuesChanged is set; IAPSuccessCR raises it
  /// directly on every counting tick.
  /// </summary>
  public static Action onChanged;

  // Level progression
  public static LevelProgress levelProgress = new LevelProgress();
  public static LevelProgress dungeonProgress = new LevelProgress();

  // Tutorials
  static List<string> tutorialsDone = new List<string>();
  /// <summary>
  /// Returns the live list, so anything a caller changes in it also changes the saved tutorial
  /// state.
  /// </summary>
  public static List<string> TutorialsDone { get { return tutorialsDone; } }

  // Gates
  class Gate {
    public string name;
    public int    level;
  };
  /// <summary>
  /// Kept only in memory: neither ToDictionary nor LoadDictionary reads or writes this list.
  /// </summary>
  static List<Gate> gates = new List<Gate>();

  // Geocoding
  public static string GeocodeCountry {
    // Stored straight in PlayerPrefs rather than in the save dictionary, so PlayerPrefs.DeleteAll
    // in Reset erases it.
    get { return PlayerPrefs.GetString("GeocodeCountry", string.Empty); }
    set { PlayerPrefs.SetString("GeocodeCountry", value); }
  }

  public static string GeocodeLocality {
    get { return PlayerPrefs.GetString("GeocodeLocality", string.Empty); }
    set { PlayerPrefs.SetString("GeocodeLocality", value); }
  }

  // Appointments
  public static AppointmentSet appointments = new AppointmentSet();

  // IAP
  public static int gemDisplay = -1;
  public static IAPOffer iapOffer = new IAPOffer();

  // Unlimited lives
  // Default expire date is the earliest possible date so lives start as expired
  public static DateTime unliLivesExpire = new DateTime(0);
  
  // Difficulty
  static int diffCurr = 2;

  // Flags
  public static bool RatingDone {
    get { return ratingDone; }
    set { ratingDone = value; }
  }

  public static bool SocialAutoLogin {
    get { return socialAutoLogin; }
    set { socialAutoLogin = value; }
  }

  public static bool TimedChestActive {
    get { return timedChestActive; }
    set { timedChestActive = value; }
  }
  
  public static int DiffCurr {
    get {
      // The dungeon setting wins while a dungeon is active. Otherwise the stored value applies
      // only from diffStartLevel on. For example, with diffStartLevel 10 and Current 3 the result
      // is 4 whatever diffCurr holds.
      if(IsDungeonActive && DungeonConfig.Instance != null) {
        return DungeonConfig.Instance.diffSetting;
      } else if (levelProgress.Current >= DiffConfig.Instance.diffStartLevel) {
        return diffCurr;
      }
      return 4;
    }
  }

  #endregion User Data

  #region Tools

  /// <summary>
  /// Wipes every in-memory value and all PlayerPrefs, then writes a fresh local save. Load sets
  /// loadDone before it calls this, so the Save at the end is not skipped on that path. It also
  /// sets isInitialized, which lets Update start running.
  /// </summary>
  public static void Reset() {
    GlobalConfig config = GlobalConfig.Instance;

    // Data
    inventory = new Inventory(new string[] { "GEM", "COIN", "BST_FIRE", "BST_RAINBOW", "BST_BOMB", "BST_LINE", "BST_MOVES" });
    // Without config, life keeps its previous value.
    if(config != null) {
      life.Set(config.initialLife);
    }
    appointments.ForceDone();
    achievementsProgress = null;
    achievementsDone = null;
    achievementsProgress = new Dictionary<Achievement.Event, int>();
    achievementsDone = new List<string>();
    AchievementsMgr.Reset();

    // Init boosters
    inventory.Set("BST_FIRE", 0);
    inventory.Set("BST_RAINBOW", 0);
    inventory.Set("BST_BOMB", 0);
    inventory.Set("BST_NEUTRAL", 0);
    
    coinsLifetime.Set(0);
    gemsLifetime.Set(0);
    boxesLifetime.Set(0);
    coinsSpent.Set(0);
    gemsSpent.Set(0);
    livesBought.Set(0);
    sessionCount.Set(0);
    firstIAPSession.Set(0);
    levelsStarted.Set(0);

    levelProgress.Clear();
    dungeonProgress.Clear();
    tutorialsDone.Clear();
    tutIntroDone = false;
    tutMBoxDone = false;
    flightFirstLoginDone = false;
    ratingDone = false;

    socialAutoLogin = true;

    timedChestActive = false;

    FlightHelper.Logout();
    ClearGateTime();

    sign = Horoscope.Sign.Null;
    otherSign = Horoscope.Sign.Null;
    
    // Quest
    QuestMgr.Reset();
    
    // Message
    MessageMgr.Reset();
    
    // DeleteAll also clears the geocode keys and the per-day and sign flags used elsewhere here.
    // BGM and SFX are set afterwards so that they come back as 1.
    PlayerPrefs.DeleteAll();
    PlayerPrefs.SetInt("BGM", 1);
    PlayerPrefs.SetInt("SFX", 1);

    PlayerPrefs.Save();

    // Save returns early while loadDone is false, so this write happens only once Load has run.
    Save(saveOnline: false);
    isInitialized = true;

    // Runs after the save, so the dungeon flag doesn't affect the dictionary that was just
    // written.
    IsDungeonActive = false;
  }

  /// <summary>
  /// The same dictionary is reused for every save. ToDictionary overwrites its entries in place and
  /// returns this instance, so an earlier result changes with the next call.
  /// </summary>
  static Dictionary<string, object> outDict = new Dictionary<string, object>();
  /// <summary>
  /// Set by OnValuesChanged, SetLevelStar and SetLevelPlayed; Update clears it after raising
  /// onChanged.
  /// </summary>
  static bool valuesChanged = false;

  /// <summary>
  /// Dictionary.Add throws on a duplicate key, so this must run only while outDict is empty;
  /// ToDictionary checks Count for that reason. Entries added as null here are filled in by
  /// ToDictionary.
  /// </summary>
  public static void InitDictionary() {
    outDict.Add("inventory", null);
    outDict.Add("quest", null);
    outDict.Add("message", null);
    outDict.Add("appointments", null);
    outDict.Add("dailyLogin2", null);
    outDict.Add("iapOffer", null);

    outDict.Add("achievementsProgress", achievementsProgress);
    outDict.Add("achievementsDone", achievementsDone);

    outDict.Add("coinsLifetime", coinsLifetime.Get());
    outDict.Add("gemsLifetime", gemsLifetime.Get());
    outDict.Add("boxesLifetime", boxesLifetime.Get());
    outDict.Add("coinsSpent", coinsSpent.Get());
    outDict.Add("gemsSpent", gemsSpent.Get());
    outDict.Add("livesBought", livesBought.Get());
    outDict.Add("sessionCount", sessionCount.Get());
    outDict.Add("firstIAPSession", firstIAPSession.Get());
    outDict.Add("levelsStarted", levelsStarted.Get());

    outDict.Add("life", life.Get());
    outDict.Add("timePrevLife", timePrevLife);
    outDict.Add("dateAskLife", dateAskLife);

    // Progress
    outDict.Add("levelProg", null);
    outDict.Add("levelHighScore", null);
    outDict.Add("dungeonProgress", null);

    // Tutorial
    outDict.Add("tutorialsDone", tutorialsDone);
    outDict.Add("tutIntroDone", tutIntroDone);
    outDict.Add("tutMBoxDone", tutMBoxDone);

    // Daily horoscope
    outDict.Add("horoscopeSign", sign.ToString());
    outDict.Add("otherHoroscopeSign", otherSign.ToString());

    // Gate time wait
    outDict.Add("timeGateUnlock", timeGateUnlock);
    outDict.Add("timeGateWaitSeconds", timeGateWaitSeconds);

    // First login with Flight
    outDict.Add("flightFirstLoginDone", flightFirstLoginDone);

    // In-App rating
    outDict.Add("ratingDone", ratingDone);

    // The field socialAutoLogin is stored under a different key; LoadDictionary must read the same
    // key name.
    outDict.Add("socialLoggedInOnce", socialAutoLogin);

    // Timed Chest
    outDict.Add("timedChestActive", timedChestActive);

    // Unlimited Lives
    outDict.Add("unliLivesExpire", unliLivesExpire.ToString(culture));
    
    // Difficulty setting
    outDict.Add("diffCurr", null);
    outDict.Add("diffWinCounter", null);
    outDict.Add("diffLossCounter", null);
    
    // Dungeon
    outDict.Add("dungeonCompleted", dungeonCompleted);
    outDict.Add("dungeonClaimed", dungeonClaimed);
    outDict.Add("dungeonShowPopup", dungeonShowPopup);
  }

  /// <summary>
  /// A null dict leaves every value as it was, including isInitialized. Sub-systems load first.
  /// Scalar values are read into locals that start at 0 and are copied into the SecureInt fields
  /// only at the end. UpdateLife then credits the lives earned while the game was closed.
  /// </summary>
  public static void LoadDictionary(IDictionary dict) {
    if (dict == null) {
      return;
    }

    IList list = SaveUtil.Get<IList>(dict, "inventory");
    inventory.LoadList(list);

    IList queList = SaveUtil.Get<IList>(dict, "quest");
    QuestMgr.LoadList(queList);

    IList msgList = SaveUtil.Get<IList>(dict, "message");
    MessageMgr.LoadList(msgList);

    IList appList = SaveUtil.Get<IList>(dict, "appointments");
    // A save without appointments is handled the same way as Reset handles them.
    if (appList != null) {
      appointments.LoadList(appList);
    } else {
      appointments.ForceDone();
    }

    IDictionary achProg = SaveUtil.Get<IDictionary>(dict,
                                                    "achievementsProgress");
    IList achList = SaveUtil.Get<IList>(dict, "achievementsDone");
    // Clearing first means the loaded progress and done lists start from an empty state rather
    // than merging with the current one.
    AchievementsMgr.Reset();
    AchievementsMgr.LoadProgressDict(achProg);
    AchievementsMgr.LoadDoneList(achList);

    IDictionary dailyDict = SaveUtil.Get<IDictionary>(dict, "dailyLogin2");
    dailyLogin.LoadDictionary(dailyDict);

    IDictionary iapDict = SaveUtil.Get<IDictionary>(dict, "iapOffer");
    iapOffer.LoadDictionary(iapDict);

    int coinsLifetimeValue = 0, gemsLifetimeValue = 0, boxesLifetimeValue = 0;
    int coinsSpentValue = 0, gemsSpentValue = 0, livesBoughtValue = 0;
    int sessionCountValue = 0, firstIAPSessionValue = 0, levelsStartedValue = 0;
    int levelCurrent = 0, currentLife = 0;

    SaveUtil.Assign<int>(dict, "coinsLifetime", ref coinsLifetimeValue);
    SaveUtil.Assign<int>(dict, "gemsLifetime", ref gemsLifetimeValue);
    SaveUtil.Assign<int>(dict, "boxesLifetime", ref boxesLifetimeValue);
    SaveUtil.Assign<int>(dict, "coinsSpent", ref coinsSpentValue);
    SaveUtil.Assign<int>(dict, "gemsSpent", ref gemsSpentValue);
    SaveUtil.Assign<int>(dict, "livesBought", ref livesBoughtValue);
    SaveUtil.Assign<int>(dict, "sessionCount", ref sessionCountValue);
    SaveUtil.Assign<int>(dict, "firstIAPSession", ref firstIAPSessionValue);
    SaveUtil.Assign<int>(dict, "levelsStarted", ref levelsStartedValue);
    // levelCurrent is used only by the legacy progress path below.
    SaveUtil.Assign<int>(dict, "levelCurrent", ref levelCurrent);
    SaveUtil.Assign<int>(dict, "life", ref currentLife);

    SaveUtil.Assign<string>(dict, "timePrevLife", ref timePrevLife);
    SaveUtil.Assign<string>(dict, "dateAskLife", ref dateAskLife);

    SaveUtil.Assign<bool>(dict, "tutIntroDone", ref tutIntroDone);
    SaveUtil.Assign<bool>(dict, "tutMBoxDone", ref tutMBoxDone);

    SaveUtil.Assign<bool>(dict, "flightFirstLoginDone", ref flightFirstLoginDone);

    SaveUtil.Assign<bool>(dict, "ratingDone", ref ratingDone);
    SaveUtil.Assign<bool> (dict, "socialLoggedInOnce", ref socialAutoLogin);
    
    SaveUtil.Assign<bool>(dict, "timedChestActive", ref timedChestActive);
    SaveUtil.Assign<bool>(dict, "dungeonCompleted", ref dungeonCompleted);
    SaveUtil.Assign<int>(dict, "dungeonClaimed", ref dungeonClaimed);
    SaveUtil.Assign<bool>(dict, "dungeonShowPopup", ref dungeonShowPopup);

    SaveUtil.Assign<int>(dict, "timeGateWaitSeconds", ref timeGateWaitSeconds);
    SaveUtil.Assign<String>(dict, "timeGateUnlock", ref timeGateUnlock);

    SaveUtil.Assign<int>(dict, "diffCurr", ref diffCurr);
    SaveUtil.Assign<int>(dict, "diffWinCounter", ref diffWinCounter);
    SaveUtil.Assign<int>(dict, "diffLossCounter", ref diffLossCounter);

    string unliLivesExpireString = string.Empty;
    SaveUtil.Assign<string>(dict, "unliLivesExpire", ref unliLivesExpireString);
    // If parsing fails, TryParse sets the out value to DateTime.MinValue, which makes unlimited
    // lives count as expired.
    DateTime.TryParse(unliLivesExpireString, culture, DateTimeStyles.None, out unliLivesExpire);

    // A missing key keeps the current sign; a present key is cast directly to string.
    if(dict.Contains("horoscopeSign")) {
      string signName = (string)dict["horoscopeSign"];
      sign = Horoscope.GetSign(signName);
    }
    if(dict.Contains("otherHoroscopeSign")) {
      string otherSignName = (string)dict["otherHoroscopeSign"];
      otherSign = Horoscope.GetSign(otherSignName);
    }

    IList levelProgList = SaveUtil.Get<IList>(dict, "levelProg"),
          highScoreList = SaveUtil.Get<IList>(dict, "levelHighScore");
    // The legacy format needs both lists plus levelCurrent. On that path dungeonProgress is not
    // loaded and keeps its current contents.
    if(levelProgList != null &&  highScoreList != null) {
      levelProgress.LoadLegacy(levelProgList, highScoreList, levelCurrent);
    } else {
      IDictionary progDict = SaveUtil.Get<IDictionary>(dict, "levelProgress");
      levelProgress.Load(progDict);
      progDict = SaveUtil.Get<IDictionary>(dict, "dungeonProgress");
      dungeonProgress.Load(progDict);
    }

    IList tutorialsDoneList = SaveUtil.Get<IList>(dict, "tutorialsDone");
    LoadTutorialsDone(tutorialsDoneList);

    // Life is set before UpdateLife so the refill catch-up starts from the saved count.
    life.Set(currentLife);
    coinsLifetime.Set(coinsLifetimeValue);
    gemsLifetime.Set(gemsLifetimeValue);
    boxesLifetime.Set(boxesLifetimeValue);
    coinsSpent.Set(coinsSpentValue);
    gemsSpent.Set(gemsSpentValue);
    livesBought.Set(livesBoughtValue);
    sessionCount.Set(sessionCountValue);
    firstIAPSession.Set(firstIAPSessionValue);
    levelsStarted.Set(levelsStartedValue);

    UpdateLife();

    isInitialized = true;
  }

  public static IDictionary ToDictionary() {
    // The first call builds every key slot; later calls only overwrite values.
    if(outDict.Count <= 0) {
      InitDictionary();
    }
    
    outDict["inventory"] = inventory.ToList();
    outDict["quest"] = QuestMgr.ToList();
    outDict["message"] = MessageMgr.ToList();
    outDict["appointments"] = appointments.ToList();
    outDict["dailyLogin2"] = dailyLogin.ToDictionary();
    outDict["iapOffer"] = iapOffer.ToDictionary();

    outDict["achievementsProgress"] = AchievementsMgr.ToProgressDict();
    outDict["achievementsDone"] = AchievementsMgr.ToDoneList();

    outDict["coinsLifetime"] = coinsLifetime.Get();
    outDict["gemsLifetime"] = gemsLifetime.Get();
    outDict["boxesLifetime"] = boxesLifetime.Get();
    outDict["coinsSpent"] = coinsSpent.Get();
    outDict["gemsSpent"] = gemsSpent.Get();
    outDict["livesBought"] = livesBought.Get();
    outDict["sessionCount"] = sessionCount.Get();
    outDict["firstIAPSession"] = firstIAPSession.Get();
    outDict["levelsStarted"] = levelsStarted.Get();

    outDict["life"] = life.Get();
    outDict["timePrevLife"] = timePrevLife;
    outDict["dateAskLife"] = dateAskLife;

    outDict["levelProgress"] = levelProgress.ToDictionary();
    // Written for readers of the save; LoadDictionary restores progress from levelProgress and
    // does not read this key.
    outDict["levelReached"] = levelProgress.Reached;
    outDict["dungeonProgress"] = dungeonProgress.ToDictionary();

    outDict["tutorialsDone"] = tutorialsDone;
    outDict["tutIntroDone"] = tutIntroDone;
    outDict["tutMBoxDone"] = tutMBoxDone;

    outDict["horoscopeSign"] = sign.ToString();
    outDict["otherHoroscopeSign"] = otherSign.ToString();

    outDict["timeGateUnlock"] = timeGateUnlock;
    outDict["timeGateWaitSeconds"] = timeGateWaitSeconds;

    outDict["flightFirstLoginDone"] = flightFirstLoginDone;

    outDict["ratingDone"] = ratingDone;

    outDict["socialLoggedInOnce"] = socialAutoLogin;

    outDict["timedChestActive"] = timedChestActive;

    outDict["unliLivesExpire"] = unliLivesExpire.ToString(culture);
    
    outDict["diffCurr"] = diffCurr;
    outDict["diffWinCounter"] = diffWinCounter;
    outDict["diffLossCounter"] = diffLossCounter;
    
    outDict["dungeonCompleted"] = dungeonCompleted;
    outDict["dungeonClaimed"] = dungeonClaimed;
    outDict["dungeonShowPopup"] = dungeonShowPopup;

    return outDict;
  }

  // Encryption is enabled
  public static void Save() {
    // Local save only; no online write.
    Save(false);
  }

  public static void Save(bool saveOnline) {

    // Stops a save of default values from overwriting the stored data before Load has read it.
    if(!loadDone) {
      return;
    }
    
    IDictionary dict = ToDictionary();

    if(saveOnline) {
      FlightHelper.Save(dict, null);
      
      // The sign is sent while the SignSentToFlight PlayerPrefs value is still 0 and a sign has
      // been chosen.
      if(PlayerPrefs.GetInt("SignSentToFlight", 0) == 0 && sign != Horoscope.Sign.Null) {
        FlightHelper.SendSign(sign.ToString(), true);
      }
    }

    // The local save is always encrypted; the online copy gets the same dictionary object.
    SaveMgr.encrypt = true;
    SaveMgr.Save(dict);

    if(SwrveHelper.Instance != null && SwrveHelper.Instance.IsReady) {
      SwrveHelper.Instance.TryUserUpdateLocation();
    }
  }

  // Encryption is enabled
  public static void Load() {
    // Reset and Save depend on loadDone, which is set right after reading and before either of
    // them runs.
    Log.Debug(Log.Func());

    SaveMgr.encrypt = true;
    IDictionary dict = SaveMgr.Load();
    loadDone = true;

    if(dict == null) {
      Reset();
      Save(false);
    } else {
      LoadDictionary(dict);
    }

    // Subscribed after loading, so the Set calls made during load don't raise valuesChanged.
    inventory.OnChanged += OnValuesChanged;
    life.OnChanged += OnValuesChanged;
    levelProgress.OnChanged += OnValuesChanged;
    dungeonProgress.OnChanged += OnValuesChanged;


    // Falls back to 7 rewards without config. The login count wraps once it reaches the reward
    // count: with 7 rewards, a count of 7 goes back to the start before today's login.
    int rewardCount = 7;
    if(DailyLoginConfig.Instance != null && DailyLoginConfig.Instance.rewards != null) {
      rewardCount = DailyLoginConfig.Instance.rewards.Length;
    }

    if (dailyLogin != null) {
      if(dailyLogin.LoginCount >= rewardCount) {
        dailyLogin.ResetLoginCount();
      }
      // When Login reports a new login, the per-day PlayerPrefs counters are reset to zero.
      if(dailyLogin.Login(TimeMgr.Today, false)) {
        PlayerPrefs.SetInt("RatingAskedToday", 0);
        PlayerPrefs.SetInt("WinsToday", 0);
        Log.Debug("New login for today");
      }
    }

    // Runs last, so dungeon progress loaded from the save is dropped if the event is no longer
    // active.
    DungeonPostLoad();
  }

  /// <summary>
  /// Does nothing until Reset or LoadDictionary has set isInitialized. Life checks are throttled:
  /// at 60 frames per second with a 2 s interval, UpdateLife runs about once every 120 frames. Many
  /// changes within one frame produce a single onChanged call.
  /// </summary>
  public static void Update() {
    if(!isInitialized) {
      return;
    }
    if (updateLifeInterval <= 0f) {
      UpdateLife();
      updateLifeInterval = UPDATE_LIFE_INTERVAL;
    } else {
      updateLifeInterval -= Time.unscaledDeltaTime;
    }

    if(iapOffer != null) {
      iapOffer.Update();
    }

    if (valuesChanged) {
      if (onChanged != null) {
        onChanged();
      }
      valuesChanged = false;
    }
  }

  public static int GetGemDisplay() {
    // A value of -1 means no purchase animation is running, so the real balance is shown.
    if(gemDisplay == -1) {
      return inventory.Get("GEM");
    }
    return gemDisplay;
  }

  /// <summary>
  /// Shows the purchase fanfare and waits 2.5 s, then counts gemDisplay up from gemStart to gemEnd.
  /// The real balance is set to gemEnd before the count begins. Example: 50 gems gives a duration
  /// of 5 s, capped to 1.5 s, and a step of (int)(50 / 1.5 * 0.1) = 3, so there are 16 ticks of 3
  /// and a final tick of 2, each 0.1 s apart.
  /// </summary>
  public static IEnumerator IAPSuccessCR(string productID,
                                          int gemStart, int gemEnd) {
    // Make and display the fanfare
    Dictionary<string, object> payload = new Dictionary<string, object>();

    if (payload != null) {
      payload.Add("id", productID);
      payload.Add("gems", (gemEnd - gemStart));
      UIMgr.Open("UIBuyFanfare", payload);
    }

    yield return new WaitForSeconds(2.5f);

    // The inventory holds the true balance from here on; only the displayed value is animated.
    inventory.Set("GEM", gemEnd);

    gemDisplay = gemStart;

    // Temporary vars
    int count = gemEnd - gemStart;
    float duration = (float) count / 10f;
    float delay = 0.1f;
    AudioClip sfx = null;

    if(duration > 1.5f) {
      duration = 1.5f;
    }

    int step = (int) ((float) count / duration * delay);

    if(EffectsConfig.Instance != null) {
      sfx = EffectsConfig.Instance.iapIncGem;
    }

    while (gemDisplay < gemEnd) {
      int stepCurr = step;
      // Small purchases can give a step of 0, for example 5 gems gives (int)(5 / 0.5 * 0.1) = 1
      // but 3 gems gives 0; raising it to 1 keeps the loop moving.
      if(stepCurr <= 0) {
        stepCurr = 1;
      }

      // The last tick is clipped so the display lands exactly on gemEnd.
      if(gemDisplay + stepCurr > gemEnd) {
        stepCurr = gemEnd - gemDisplay;
      }

      AudioMgrSGX.Instance.PlaySFX(sfx, 0.5f, 1f);

      gemDisplay += stepCurr;
      if (onChanged != null) {
        onChanged();
      }
      yield return new WaitForSeconds(delay);
    }
    // Hands GetGemDisplay back to the inventory value.
    gemDisplay = -1;
  }

  /// <summary>
  /// Credits one life for each full refill period since timePrevLife and moves timePrevLife forward
  /// by one period per life, so leftover time carries over. Example: period 1800 s, 4000 s elapsed,
  /// life 2 of 5: life goes to 3, then 4, and 400 s remain toward the next life. The comparison is
  /// strict, so exactly 1800 s doesn't count yet.
  /// </summary>
  public static void UpdateLife() {
    GlobalConfig config = GlobalConfig.Instance;

    if(config == null) {
      return; // Configs aren't prepped. Ignore
    }

    if(refillLifeSeconds < 0) {
      // Converts hours to seconds once, for example 0.5 h becomes 1800 s; later config changes
      // don't affect the cached value.
      refillLifeSeconds = (int) (config.refillLifeHours * 60f * 60f);
    }

    // An empty timestamp marks full lives; SetLife starts a new timer when life next drops.
    if (life.Get() >= config.maxLife) {
      // Life is maxed, restore to default values
      timePrevLife = string.Empty;
    } else {
      DateTime prevTime = DateTime.Parse(timePrevLife, culture);
      DateTime currTime = DateTime.Now;
      TimeSpan diff = currTime - prevTime;

      while ((int) diff.TotalSeconds > refillLifeSeconds) {
        life.Increment(1);
        prevTime += new TimeSpan(0, 0, refillLifeSeconds);
        timePrevLife = prevTime.ToString(culture);
        // Stops crediting at the cap and clears the timer, even if more periods have passed.
        if (life.Get() >= config.maxLife) {
          timePrevLife = string.Empty;
          break;
        }

        diff = currTime - prevTime;
      }
    }
  }

  #region Tutorial Stage

  public static bool IsTutIntroDone() {
    return tutIntroDone;
  }

  public static void SetTutIntroDone() {
    tutIntroDone = true;
  }

  public static bool IsTutMBoxDone() {
    return tutMBoxDone;
  }

  public static void SetTutMBoxDone() {
    tutMBoxDone = true;
  }

  public static bool IsFlightFirstLoginDone() {
    return flightFirstLoginDone;
  }

  /// <summary>
  /// Defaults to true; passing false marks the first login as not done again.
  /// </summary>
  public static void SetFlightFirstLoginDone(bool toStatus = true) {

    Log.Debug("PlayerData: SetFlightFirstLoginDone called");

    flightFirstLoginDone = toStatus;
  }  

  #endregion Tutorial Stage

  #region Value Handlers

  /// <summary>
  /// Load subscribes this to the inventory, life and progress change events. Notification waits for
  /// Update so that listeners run once per frame and not once per change.
  /// </summary>
  public static void OnValuesChanged() {
    // Tag values as changed so that Update will call
    // onChanged event
    valuesChanged = true;
  }

  public static int GetLife() {
    return life.Get();
  }

  public static int GetLifeMax() {
    GlobalConfig config = GlobalConfig.Instance;
    if (config == null) {
      // Matches life's starting value when config isn't ready.
      return 5;
    }

    return config.maxLife;
  }

  /// <summary>
  /// Clamps to 0..maxLife and does nothing at all without config. If no timer is running, it starts
  /// one now: for example, with life at max and timePrevLife empty, SetLife(4) starts the refill
  /// clock. Raising life to max doesn't clear the timer here; the next UpdateLife does that.
  /// </summary>
  public static void SetLife(int value) {
    GlobalConfig config = GlobalConfig.Instance;

    if(config == null) {
      return;
    }

    int newLife = value;
    if (newLife > config.maxLife) {
      newLife = config.maxLife;
    }
    if (newLife < 0) {
      newLife = 0;
    }

    life.Set(newLife);

    if (timePrevLife == string.Empty) {
      // This assumes life expired just now. When player's life is below 5.
      timePrevLife = DateTime.Now.ToString(culture);
    }
  }

  /// <summary>
  /// Goes through SetLife and gets its clamping: at 0 lives, IncLife(-1) stays at 0.
  /// </summary>
  public static void IncLife(int delta) {
    int lifeAfter = GetLife() + delta;
    SetLife(lifeAfter);
  }

  /// <summary>
  /// True while the expiry is still ahead of TimeMgr.Now.
  /// </summary>
  public static bool IsUnliLife() {
    return GetUnliLivesTimeLeft().TotalSeconds > 0;
  }

  public static Horoscope.Sign GetSign() {
    return sign;
  }

  public static void SetSign(string signName) {
    SetSignInternal(signName);
  }

  public static Horoscope.Sign GetTempSign() {
    return otherSign;
  }

  public static void SetTempSign(string signName) {
    SetSignInternal(signName, true);
  }

  /// <summary>
  /// A permanent sign rejects both Null and Count; a temporary sign accepts Null, which clears it,
  /// and rejects only Count. Only the permanent sign is sent online.
  /// </summary>
  private static void SetSignInternal(string signName, bool tempSign = false) {
    Horoscope.Sign tempDailySign = Horoscope.GetSign(signName);

    if(!tempSign && (tempDailySign == Horoscope.Sign.Null || tempDailySign == Horoscope.Sign.Count)
    || tempSign && tempDailySign == Horoscope.Sign.Count) {
      Log.Error("Sign given is invalid!");
      return;
    }

    if(tempSign) {
      otherSign = tempDailySign;
    } else {
      sign = tempDailySign;

      FlightHelper.SendSign(tempDailySign.ToString(), false);
    }
  }

  #endregion Value Handlers

  #region Progression

  /// <summary>
  /// In a dungeon, the lost level is recorded and the config is told even when lives are unlimited.
  /// Unlimited lives skip both the life loss and the difficulty counting. Example: with a loss
  /// threshold of 3, the third counted loss moves diffCurr from 2 to 3 and resets the counter. The
  /// win counter is left as it is.
  /// </summary>
  public static void LoseLevel() {
    if(IsDungeonActive) {
      dungeonLevelLost = dungeonProgress.Current;
      DungeonConfig dc = DungeonConfig.Instance;
      if(dc != null) {
        dc.OnLose(dungeonProgress.Current);
      }
    }

    if(IsUnliLife()) {
      return;
    }

    // Reduce life
    IncLife(-1);

    if(levelProgress.Current >= DiffConfig.Instance.diffStartLevel) {
      diffLossCounter += 1;
      if(diffLossCounter >= DiffConfig.Instance.diffLossThreshold) {
        diffCurr += 1;
        diffLossCounter = 0;
        diffCurr = Mathf.Clamp(diffCurr, 0, 4);
      }
    }
  }

  
  /// <summary>
  /// Works on dungeon progress while a dungeon is active, otherwise on normal progress. The player
  /// advances only on a first clear of the level just before Reached whose next level hasn't been
  /// played. Example: Reached 10, Current 9, first clear, level 10 unplayed: Current becomes 10. An
  /// uncleared gate on the cleared level blocks the advance outside dungeons.
  /// </summary>
  public static void ClearedLevel(int level, bool firstClear) {
    LevelProgress levelProg = levelProgress;
    if(IsDungeonActive) {
      DungeonConfig dc = DungeonConfig.Instance;
      if(dc != null) {
        dc.OnWin(level);
      }
      levelProg = dungeonProgress;
    }
    levelCleared = level;
    levelAdvanced = false;
    int levelNext = levelProg.Reached; // Next level to play
    bool atLastLevel = levelProg.Current == (levelNext - 1);
    bool reachedNextPlayed = levelProg.GetPlayed(levelNext);
    if(SwrveHelper.Instance != null && SwrveHelper.Instance.IsReady && !IsDungeonActive && firstClear) {
      // Event names count from one: clearing level 0 sends "Level.FirstClear.1".
      SwrveHelper.Instance.NamedEvent("Level.FirstClear."+(level+1));
    }
    if (atLastLevel && !reachedNextPlayed && firstClear) {
      levelAdvanced = true;
    }

    if(!IsDungeonActive) {
      // Gates are looked up only in this class's in-memory gate list.
      if (levelAdvanced && GateLevelCheck(level) && !GateIsCleared(level)) {
        // Current level is a gate and has not been cleared
        // NOTE: Automatically figures where this gate is since
        // its in PlayerData only and not in the config.
        levelAdvanced = false;
      }

      if (levelAdvanced) {
        FlightHelper.SendLevelReached(levelNext, null);

        AchievementsMgr.Report(Achievement.Event.ReachLevel,
                               levelNext,
                               AchievementsMgr.ReportType.Set);

        if (levelAdvanced) {
          levelProg.Current = levelNext;
        }
      }

      // Checks Current after any advance. Example: with a win threshold of 5, the fifth counted
      // win lowers diffCurr by one and resets the counter; the loss counter is untouched.
      if(levelProg.Current >= DiffConfig.Instance.diffStartLevel) {
        diffWinCounter += 1;
        if(diffWinCounter >= DiffConfig.Instance.diffWinThreshold) {
          diffCurr -= 1;
          diffWinCounter = 0;
          diffCurr = Mathf.Clamp(diffCurr, 0, 4);
        }
      }
    } else {
      // levelAdvanced already requires atLastLevel, so dungeon advance depends on the same
      // first-clear rule but skips the gate and difficulty handling.
      if(atLastLevel && levelAdvanced) {
        levelProg.Current = levelNext;
      }
    }


  }

  /// <summary>
  /// Returns 0 when lives are exactly at max, when no timer is running or when config is missing.
  /// Example: period 1800 s with 500 s elapsed gives 1300. An overdue value is clamped to 0 until
  /// UpdateLife credits the life.
  /// </summary>
  public static int GetSecondsToNextLife() {
    int life = GetLife();
    int maxLife = GetLifeMax();
    if (maxLife == life) {
      return 0;
    }

    if (timePrevLife == string.Empty) {
      return 0;
    }

    GlobalConfig config = GlobalConfig.Instance;

    if(config == null) {
      return 0;
    }

    if(refillLifeSeconds < 0) {
      refillLifeSeconds = (int) (config.refillLifeHours * 60f * 60f);
    }

    DateTime prevTime = DateTime.Parse(timePrevLife, culture);
    DateTime currTime = DateTime.Now;
    TimeSpan diff = currTime - prevTime;

    // Compute for seconds needed to pass
    int nextLifeSeconds = refillLifeSeconds - (int)diff.TotalSeconds;
    if(nextLifeSeconds < 0) {
      nextLifeSeconds = 0;
    }

    return nextLifeSeconds;
  }

  /// <summary>
  /// Adds the time to the next life to one full period for each further missing life. Example: life
  /// 2 of 5, 1300 s to the next life, period 1800 s: 1300 + 2 × 1800 = 4900 s.
  /// </summary>
  public static int GetSecondsToFullLives() {
    int life = GetLife();
    int maxLife = GetLifeMax();
    if (life >= maxLife) {
      return 0;
    }

    // Get seconds to next life (already filled)
    int nextLife = GetSecondsToNextLife();
    if (life + 1 == maxLife) {
      // If they need 1 more life only, just
      // return how many seconds to next life
      return nextLife;
    }

    // Remaining lives
    int lifeLeft = maxLife - life - 1;
    // Compute for full refill seconds
    int refillSeconds = 30*60; // default
    if (GlobalConfig.Instance != null) {
      refillSeconds = (int) (GlobalConfig.Instance.refillLifeHours * 60f * 60f);
    }
    refillSeconds = lifeLeft * refillSeconds;

    // Return total time needed for full refill
    return nextLife + refillSeconds;
  }

  public static bool HasGateStartTime() {
    // Either a start time or a positive wait counts as a gate timer being set.
    return !string.IsNullOrEmpty(timeGateUnlock) || timeGateWaitSeconds > 0;
  }

  public static void SetGateTime(string startTime, int waitSeconds) {
    // Null is ignored but an empty string is accepted; the new values are saved right away
    // (locally, and only after Load).
    if(startTime == null) {
      return;
    }

    Log.Debug("PlayerData::SetGateStartTime: overriding timeGateUnlock = " + timeGateUnlock + " with time = " + startTime);
    Log.Debug("PlayerData::SetGateStartTime: overriding timeGateWaitSeconds = " + timeGateWaitSeconds + " with time = " + waitSeconds);
    timeGateUnlock = startTime;
    timeGateWaitSeconds = waitSeconds;
    Save();
  }

  /// <summary>
  /// Doesn't save on its own; the next Save persists the cleared values.
  /// </summary>
  public static void ClearGateTime() {
    timeGateUnlock = string.Empty;
    timeGateWaitSeconds = 0;
  }

  /// <summary>
  /// Example: a 3600 s wait started 1000 s ago gives 2600; a finished wait gives 0.
  /// </summary>
  public static int GetSecondsToGateUnlock() {
    if(string.IsNullOrEmpty(timeGateUnlock)) {
      return 0;
    }

    DateTime prevTime = DateTime.Parse(timeGateUnlock, culture);
    DateTime currTime = DateTime.Now;
    TimeSpan diff = currTime - prevTime;

    // Compute for seconds needed to pass
    int timeLeft = timeGateWaitSeconds - (int)diff.TotalSeconds;
    if(timeLeft < 0) {
      timeLeft = 0;
    }

    return timeLeft;
  }

  #endregion Progression

  #region Tutorial Data

  /// <summary>
  /// Linear scan using the same Util.StringCompare mode as IsTutorialDone, so a name already
  /// present is not added twice.
  /// </summary>
  public static void SetTutorialDone(string name) {
    for (int i = 0; i < tutorialsDone.Count; i++) {
      if (Util.StringCompare(name, tutorialsDone[i], false) == 0) {
        return;
      }
    }
    tutorialsDone.Add(name);
  }

  public static bool IsTutorialDone(string name) {
    for (int i = 0; i < tutorialsDone.Count; i++) {
      if (Util.StringCompare(name, tutorialsDone[i], false) == 0) {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// A null list keeps the current entries; otherwise they are replaced. Each element is cast to
  /// string, and a non-string element throws InvalidCastException.
  /// </summary>
  private static void LoadTutorialsDone(IList list) {
    if (list == null) {
      return;
    }

    tutorialsDone.Clear();
    foreach (object o in list) {
      tutorialsDone.Add((string)o);
    }
  }

  #endregion Tutorial Data

  #region Items

  /// <summary>
  /// Treats -1 from Get as an id the inventory doesn't hold yet and registers it; otherwise it
  /// increments the existing count.
  /// </summary>
  public static void AddItem(string id, int amt) {
    if (inventory == null) {
      return;
    }
    if (string.IsNullOrEmpty(id)) {
      return;
    }
    int prevAmt = inventory.Get(id);
    if (prevAmt == -1) {
      inventory.AddItem(id, amt, 0);
    } else {
      inventory.Inc(id, amt);
    }
  }

  /// <summary>
  /// -1 here means there is no inventory or no id. Any other count at or below zero, including -1
  /// for an unknown id, is reported as 0.
  /// </summary>
  public static int HasInInventory(string id) {
    if (inventory == null) {
      return -1;
    }
    if (string.IsNullOrEmpty(id)) {
      return -1;
    }

    int quan = inventory.Get(id);
    if(quan <= 0) {
      quan = 0;
    }

    return quan;
  }

  #endregion Items

  #region Levels

  public static void SetLevelStar(int level, int stars) {
    // The difference is taken from the passed star count and not read back after SetStar: going
    // from 1 to 3 stars gives 2, and a lower count gives a negative value.
    int prevStarCount = levelProgress.GetStar(level);
    levelProgress.SetStar(level, stars);
    valuesChanged = true;

    levelNewStars = stars - prevStarCount;
  }

  public static int GetLevelStar(int level) {
    return levelProgress.GetStar(level);
  }

  /// <summary>
  /// Sums levels 0 to level - 1 and leaves out the given level: level 3 adds the stars of levels 0,
  /// 1 and 2.
  /// </summary>
  public static int GetTotalStarsTillLevel(int level) {
    if (level < 0) {
      return 0;
    }

    int tStars = 0;
    for (int i = 0; i < level; i++) {
      tStars += levelProgress.GetStar(i);
    }

    return tStars;
  }

  public static int CountStars(int levelStart, int levelEnd) {
    return levelProgress.CountStars(levelStart, levelEnd);
  }
  
  public static void SetLevelPlayed(int level, bool isPlayed) {
    levelProgress.SetPlayed(level, isPlayed);
    valuesChanged = true;
  }

  public static bool GetLevelPlayed(int level) {
    return levelProgress.GetPlayed(level);
  }

  #endregion Level

  #region Lives

  /// <summary>
  /// Allows one ask per calendar day: only the date part of the stored value is compared with
  /// today.
  /// </summary>
  public static bool CanAskLife() {
    if (string.IsNullOrEmpty(dateAskLife)) {
      return true;
    }
    if (DateTime.Compare(DateTime.Parse(dateAskLife, culture).Date, DateTime.Today) < 0) {
      return true;
    }
    return false;
  }

  public static void SetAskedLife() {
    // Stores today's date at midnight, in the fixed culture's format.
    dateAskLife = DateTime.Today.ToString(culture);
  }

  #endregion Lives

  #region Gate

  /// <summary>
  /// Empty names and levels at or below zero are ignored. An existing name has its level replaced
  /// instead of being added a second time.
  /// </summary>
  public static void GateAdd(string name, int level) {
    if(string.IsNullOrEmpty(name)) {
      return;
    }
    if(level <= 0) {
      return;
    }

    for(int i = 0; i < gates.Count; i++) {
      if(Util.StringCompare(gates[i].name, name, false) == 0) {
        gates[i].level = level;
        return;
      }
    }

    Gate tmpGate = new Gate();
    tmpGate.name = name;
    tmpGate.level = level;
    gates.Add(tmpGate);
  }

  public static int GateGetLevel(string name) {
    for(int i = 0; i < gates.Count; i++) {
      if(Util.StringCompare(gates[i].name, name, false) == 0) {
        return gates[i].level;
      }
    }
    return -1;
  }

  // Return gate that is AFTER the provded level, else -1 if none
  public static int GateGetLevel(int levelBeforeGate) {
    for(int i = 0; i < gates.Count; i++) {
      if(gates[i].level > levelBeforeGate) {
        return gates[i].level;
      }
    }
    return -1;
  }

  public static bool GateIsCleared(string name) {
    // GateUnlockAll sets this count to 1 for every gate.
    return (inventory.Get(name) > 0);
  }

  public static bool GateIsCleared(int level) {
    // The first gate registered for the level decides.
    for(int i = 0; i < gates.Count; i++) {
      if(gates[i].level == level) {
        return GateIsCleared(gates[i].name);
      }
    }
    return false;
  }

  public static bool GateLevelCheck(int level) {
    for(int i = 0; i < gates.Count; i++) {
      if(gates[i].level == level) {
        return true;
      }
    }
    return false;
  }

  public static void GateUnlockAll() {
    for(int i = 0; i < gates.Count; i++) {
      inventory.Set(gates[i].name, 1);
    }
  }

  #endregion Gate

  // ------ Unlimited Lives ------
  public static TimeSpan GetUnliLivesTimeLeft() {
    // Uses TimeMgr.Now, while the life and gate timers above use DateTime.Now.
    if (TimeMgr.Now.CompareTo(unliLivesExpire) >= 0) {
      return new TimeSpan(0);
    }
    return unliLivesExpire - TimeMgr.Now;
  }
  
  // ------ Difficulty ------
  public static int diffWinCounter = 0,
                    diffLossCounter = 0;

  public static int forceCurrentLevel = -1;

  /// <summary>
  /// When the dungeon is no longer active, its progress is cleared; the completed, claimed and
  /// popup state is reset only if it was marked completed. The daily popup flag is turned back on
  /// every time this runs.
  /// </summary>
  public static void DungeonPostLoad() {
    DungeonConfig dungeon = DungeonConfig.Instance;

    if(dungeon == null) {
      return;
    }
    bool isActive = dungeon.IsActive();

    if(!isActive) {
      dungeonProgress.Clear();
    }

    if(!isActive && dungeonCompleted) {
      dungeonCompleted = false;
      dungeonClaimed = 0;
      dungeonShowPopup = true;
    }

    dungeonShowPopupToday = true;
  }

  // ------ Dungeon ------
  public static bool IsDungeonActive { get; set; }

  #endregion Tools
}
