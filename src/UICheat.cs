/*
 * Builds and drives a debug cheat panel. When OnUIOpening runs, it fills a stats panel with text
 * rows cloned from the panel's first Text child. It then clones a button prefab under
 * buttonsParent once per configured tutorial and once per configured UI path, and wires each clone
 * to start that tutorial or open that UI. The other public handlers write straight into
 * PlayerData, game-state singletons or Application and QualitySettings, and several of them close
 * the panel through UIMgr by this GameObject's name. textTemplate is the one piece of shared
 * state: it is found once and reused for every row AddToList creates.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using Altitude;
using Torrobex.Game;

/// <summary>
/// 
/// Please set the following objects in inspector:
///  statsPanel: A canvas renderer is piped in that represents the panel 
///    where the players' stats will be drawn. A stats panel prefab instance is 
///    placed under Default Canvas already. Let it point at its CanvasRenderer 
///    in the hierarchy. 
/// 
/// </summary> 
public class UICheat : MonoBehaviour
{
    /// <summary>
    /// Its transform becomes the parent of every stats row, and its first Text child becomes the
    /// template for those rows.
    /// </summary>
    [SerializeField]
    private CanvasRenderer statsPanel;

    /// <summary>
    /// Cloned once per tutorial and once per UI path. A clone's caption is set only if it has a
    /// Text child, and its click handler only if it has a Button.
    /// </summary>
    [SerializeField]
    private Button buttonPrefab;

    /// <summary>
    /// Receives the cloned buttons; if it is null, neither button list is built.
    /// </summary>
    [SerializeField]
    private Transform buttonsParent;

    /// <summary>
    /// Found lazily in PopulateStatsPanel. While it is null, AddToList creates no rows.
    /// </summary>
    private Text textTemplate = null;

    public UICheat()
    {
    }

    ////// UI events /////////////////////////////////////

    private void OnUIOpening()
    {
        // Each step bails out on its own missing reference without stopping the others. Every call
        // adds new buttons and rows, and nothing here removes ones made by an earlier call.
        PopulateStatsPanel();
        PopulateTutorials();
        PopulateUI();
    }

    ////// CHEAT: Tutorials //////////////////////////////

    private void PopulateTutorials()
    {
        // Without a prefab or a parent there is nothing to clone or attach to, so the tutorial
        // list is skipped.
        if (buttonPrefab == null) {
            return;
        }
        if (buttonsParent == null) {
            return;
        }
        TutorialConfig tc = TutorialConfig.Instance;
        if (tc == null) {
            return;
        }
        foreach (Tutorial t in tc.tutorials) {
            // SetParent keeps the world position by default, which can change the clone's local
            // scale, so localScale is reset to one right after.
            GameObject go = GameObject.Instantiate(buttonPrefab.gameObject);
            go.transform.SetParent(buttonsParent);
            go.transform.localScale = Vector3.one;
            // The object name doubles as the tutorial key: the click handler reads it back and
            // strips the prefix. For example, a tutorial named Intro gives the name 'Tutorial
            // Intro' and is started as 'Intro'.
            go.name = "Tutorial " + t.name;
            go.SetActive(true);
            Text text = go.GetComponentInChildren<Text>();
            if (text != null) {
                text.text = "Tutorial " + t.name;
            }
            Button button = go.GetComponent<Button>();
            if (button != null) {
                // The lambda captures this iteration's button, so each click passes that clone's
                // own name.
                button.onClick.AddListener(()=>{
                    OnTutorialClick(button.name);
                });
            }
        }
    }

    public void OnTutorialClick(string tutName)
    {
        // Turns the button name back into the tutorial name by deleting the prefix that
        // PopulateTutorials added.
        tutName = tutName.Replace("Tutorial ", string.Empty);
        TutorialMgr.Instance.StartTutorialByName(tutName, true);
        // After the tutorial starts, the panel closes itself under its own GameObject name, the
        // same key the private Close helper uses.
        UIMgr.Close(name);
    }

    ////// CHEAT: UI //////////////////////////////

    private void PopulateUI()
    {
        if (buttonPrefab == null) {
            return;
        }
        if (buttonsParent == null) {
            return;
        }
        UIListConfig uilc = UIListConfig.Instance;
        if (uilc == null) {
            return;
        }
        foreach (string path in uilc.paths) {
            // Null or empty paths produce no button.
            if (string.IsNullOrEmpty(path)) {
                continue;
            }
            // Only the last path segment is used. For example, 'UI/Popups/UIStore' gives the
            // object name 'OpenUIUIStore', the caption 'Open UIStore' and a call to
            // UIMgr.Open('UIStore'). A path ending in a separator has an empty file name and is
            // skipped.
            string uiName = System.IO.Path.GetFileName(path);
            if (string.IsNullOrEmpty(uiName)) {
                continue;
            }
            GameObject go = GameObject.Instantiate(buttonPrefab.gameObject);
            go.transform.SetParent(buttonsParent);
            go.transform.localScale = Vector3.one;
            go.name = "OpenUI" + uiName;
            go.SetActive(true);
            Text text = go.GetComponentInChildren<Text>();
            if (text != null) {
                text.text = "Open " + uiName;
            }
            Button button = go.GetComponent<Button>();
            if (button != null) {
                // uiName is declared inside the loop body, so each lambda keeps its own value.
                button.onClick.AddListener(()=>{
                    OnUIClick(uiName);
                });
            }
        }
    }

    public void OnUIClick(string uiName)
    {
        // Opens the UI by its bare file name, not by the full configured path.
        UIMgr.Open(uiName);
    }

    ////// CHEAT: Stats //////////////////////////////

    private void PopulateStatsPanel()
    {
        if (statsPanel == null) {
            return;
        }
        // The first Text found under the panel is cached as the template. If the panel has none,
        // no stats are shown.
        if (textTemplate == null) {
            textTemplate = statsPanel.GetComponentInChildren<Text>();
        }
        if (textTemplate == null) {
            return;
        }
        Transform parent = statsPanel.transform;
        
        // Rows are only collected here and are parented in the final loop. Each SetParent appends
        // the row as the last child, so list order becomes display order.
        List<Text> list = new List<Text>();

        // Personal stats first.
        list = AddToList(list, "Sign", PlayerData.GetSign().ToString(), 5, ":");
        // Each row reads label, delimiter, the given number of tab characters, then the value. For
        // example, levelReached 12 with four tabs gives 'levelReached:' plus four tabs plus '12'.
        list = AddToList(list, "levelReached", PlayerData.levelProgress.Reached.ToString(), 4, ":");
        list = AddToList(list, "levelCurrent", PlayerData.levelProgress.Current.ToString(), 4, ":");
        list = AddToList(list, "diffCurr", PlayerData.DiffCurr.ToString(), 4, ":");
        list = AddToList(list, "diffWinCounter", PlayerData.diffWinCounter.ToString(), 4, ":");
        list = AddToList(list, "diffLossCounter", PlayerData.diffLossCounter.ToString(), 4, ":");
        // A spacer is a row whose text is empty, which separates the groups.
        list = AddSpacer(list);
        list = AddToList(list, "flight-ready", Flight.FlightSDK.IsReady.ToString(), 4, ":");
        list = AddToList(list, "flightFirstLoginDone", PlayerData.IsFlightFirstLoginDone().ToString(), 2, ":");
        list = AddSpacer(list);
        list = AddToList(list, "Country, Locality", PlayerData.GeocodeCountry + ", " + PlayerData.GeocodeLocality, 4, ":");

        // Tutorials done
        List<string> tuts = PlayerData.TutorialsDone;
        // A null tutorial list adds nothing. Otherwise each completed tutorial gets its own row,
        // all under the same label.
        if (tuts != null) {
            for (int i = 0; i < tuts.Count; i++) {
                list = AddToList(list, "TutorialsDone", tuts[i], 4, ":");
            }
        }
        list = AddSpacer(list);

        // Inventory.
        IList invenList = PlayerData.inventory.ToList();
        // If the inventory converts to null, the method returns before the parenting loop. None of
        // the rows built so far are then attached or shown, and no achievement rows are built.
        if (invenList == null) {
            return;
        }
        for (int i = 0; i < invenList.Count; i++) {
            // Each inventory entry is read as a dictionary with id, amount and max keys. Its row
            // has no label, delimiter or tabs, for example 'ID: COIN || Amount: 50 || Max: 999'.
            Dictionary<string, object> dict = invenList[i] as Dictionary<string, object>;
            string text = "ID: " + dict["id"] + " || Amount: " + dict["amount"] + " || Max: " + dict["max"];
            list = AddToList(list, string.Empty, text, 0, string.Empty);
        }
        list = AddSpacer(list);
        
        // Achievements
        IDictionary achProgDict = AchievementsMgr.ToProgressDict();
        IList achDoneList = AchievementsMgr.ToDoneList();
        // Each achievement group gets a header row with an empty value and then one row per entry.
        // A null dictionary or list skips both the header and the rows.
        if (achProgDict != null) { 
            list = AddToList(list, "Achievements in Progress", string.Empty, 4, ":");
            foreach (DictionaryEntry pair in achProgDict) {
                list = AddToList(list, "AProg - " + pair.Key.ToString(), pair.Value.ToString(), 4, ":");
            }
        }
        list = AddSpacer(list);
        if (achDoneList != null) { 
            list = AddToList(list, "Achievements Done", string.Empty, 4, ":");
            foreach (object item in achDoneList) {
                // List items are untyped objects; Convert.ToString turns a null item into an empty
                // string.
                list = AddToList(list, "ADone", System.Convert.ToString(item), 4, ":");
            }
        }

        // Add all to the panel.
        for (int i = 0; i < list.Count; i++) {
            // Passing false for worldPositionStays keeps the template's local layout values
            // instead of recomputing them to hold the world position. Rows are activated last
            // because each clone copies the template's active state.
            list[i].transform.SetParent(parent, false);
            list[i].alignment = TextAnchor.MiddleLeft;
            list[i].gameObject.SetActive(true);
        }
    }

    private List<Text> AddSpacer(List<Text> tArg)
    {
        return AddToList(tArg, string.Empty, string.Empty, 0, string.Empty);
    }

    /// <summary>
    /// Clones textTemplate, sets its text and appends it to tArg, then returns the same list so
    /// callers can chain calls by reassignment. A null list, label or text, or a missing template,
    /// returns tArg unchanged and creates nothing. Clones are not parented here; the caller does
    /// that.
    /// </summary>
    private List<Text> AddToList(List<Text> tArg, string label, string text, int tabs = 4, string delimiter = ":")
    { 
        if (tArg == null || label == null || text == null) {
            return tArg;
        }
        if (textTemplate == null) {
            return tArg;
        }

        // A tabs value of zero or less adds no tab characters.
        string tabsStr = string.Empty;
        for (int i = 0; i < tabs; i++) {
            tabsStr += "\t";
        }
        // Instantiate on a component clones its whole GameObject and returns the matching
        // component on the copy.
        Text t = GameObject.Instantiate(textTemplate);
        t.text = label + delimiter + tabsStr + text;
        t.resizeTextForBestFit = true;
        tArg.Add(t);
        return tArg;
    }

    ////// CHEAT: Reset //////////////////////////////

    public void OnResetData()
    {
        // Steps run in this order: clear stored data, log out, reset the title flag, close the
        // panel, and restart last, so every earlier change is in place when the restart happens.
        PlayerData.Reset();
        FlightHelper.Logout();
        UITitle.IsDone = false;
        Close();
        GameUtilSGX.Restart();
    }

    ////// CHEAT: Cury and Inventory /////////////////////

    public void OnAddCoin(int delta)
    {
        // delta may be negative to remove coins. Only gains feed the lifetime counter, so this
        // method never lowers it.
        PlayerData.inventory.Inc("COIN", delta);
        if (delta > 0) {
            PlayerData.coinsLifetime.Increment(delta);
        }
    }

    public void OnAddGem(int delta)
    {
        // Follows the coin pattern; gains also add to SwrveHelper's gemsCollected.
        PlayerData.inventory.Inc("GEM", delta);
        if (delta > 0) {
            PlayerData.gemsLifetime.Increment(delta);
            SwrveHelper.Instance.gemsCollected += delta;
        }
    }

    public void OnAddItem10(string id)
    {
        PlayerData.inventory.Inc(id, 10);
    }

    public void OnAddLife(int delta)
    {
        PlayerData.IncLife(delta);
    }

    public void OnClearAllLevels()
    {
        // Mark all levels as played.
        PlayerData.levelProgress.SetAllPlayed(LevelsConfig.Instance.layouts.Count);
        // After the levels are marked played, every gate is unlocked. The map refreshes only when
        // a GSMap instance exists.
        PlayerData.GateUnlockAll();
        if (GSMap.Instance != null) {
            GSMap.Instance.RefreshLevels(true);
        }
        Close();
    }

    public void OnSetCurrentZoneStars(int stars)
    {
        // Stars are limited to the range 0 to 3. For example, 5 becomes 3 and -1 becomes 0.
        stars = Mathf.Clamp(stars, 0, 3);
        int currLevel = PlayerData.levelProgress.Current;
        int gateLevel = PlayerData.GateGetLevel(currLevel);
        Log.Debug("currLevel = {0}, gatelevel = {1}", currLevel, gateLevel);
        // Every level from the current one up to its gate level, inclusive, is marked played with
        // the given stars. For example, current 7 with gate 9 sets levels 7, 8 and 9. A gate level
        // below the current level runs the loop zero times.
        for (int i = currLevel; i <= gateLevel; i++) {
            PlayerData.levelProgress.SetPlayed(i, true);
            PlayerData.levelProgress.SetStar(i, stars);
        }
        // Current moves to the gate level only when that level is non-negative; otherwise the
        // current level is left as it is.
        if (gateLevel >= 0) PlayerData.levelProgress.Current = gateLevel;
        if (GSMap.Instance != null) {
            GSMap.Instance.Reload();
        }
        Close();
    }

    ////// CHEAT: In-game  Functions /////////////////////

    public void OnWin()
    {
        // When there is no GSBubbleShoot instance, nothing happens and the panel stays open.
        if (GSBubbleShoot.Instance == null) {
            return;
        }
        GSBubbleShoot.Instance.CheatWin();
        Close();
    }

    public void OnLose()
    {
        if (GSBubbleShoot.Instance == null) {
            return;
        }
        GSBubbleShoot.Instance.CheatLose();
        Close();
    }

    ////// CHEAT: Miscellaneous //////////////////////////

    public void OnTimedRewardDone()
    {
        // Only the timed reward appointment is touched; if none exists, nothing happens.
        Appointment app = PlayerData.appointments.Get(AppointmentSet.Type.TimedReward);
        if (app == null) {
            return;
        }
        app.ForceDone();
    }

    public void OnTimedRewardReset()
    {
        Appointment app = PlayerData.appointments.Get(AppointmentSet.Type.TimedReward);
        if (app == null) {
            return;
        }
        app.Reset();
    }

    ////// CHEAT: Flight/ //////////////////////

    public void OnFlightLogin(bool forcePrompt)
    {
        FlightHelper.LoginWithFB(null, forcePrompt);
    }

    public void OnFlightLogout()
    {
        FlightHelper.Logout();
    }

    ////// CHEAT: Framerate /////////////////////

    public void OnAddToFramerate(int delta = 10)
    {
        // Avoid invalid values
        if (delta + Application.targetFrameRate <= 0) {
            // Refuses any change that would leave the rate at zero or below. For example, a target
            // of 30 with delta -30 is refused. With Unity's default target of -1, a delta of 10
            // gives 9.
            return;
        }
        // Turn off vSnyc
        if (QualitySettings.vSyncCount != 0) {
            // Unity ignores targetFrameRate while vSyncCount is above zero, so vSync is switched
            // off before the rate changes.
            QualitySettings.vSyncCount = 0; 
        }
        Application.targetFrameRate += delta;
        Log.Debug("Target framerate is now " + Application.targetFrameRate);
    }

    public void OnSetFramerate(int rate)
    {
        // Rates of zero or below are ignored, which leaves vSync and the target unchanged.
        if (rate <= 0) {
            return;
        }
        QualitySettings.vSyncCount = 0; 
        Application.targetFrameRate = rate;
        Log.Debug("Set target framerate to " + rate);
    }

    public void OnResetFramerate()
    {
        // Goes through OnSetFramerate, so vSync is also turned off here rather than restored.
        OnSetFramerate(60);
    }

    ////// CHEAT: Dungeon /////////////////////

    public void OnClearMapLevel()
    {
        // Uses the dungeon's progress while a dungeon is active and the map's progress otherwise;
        // the same flag decides which screen is refreshed.
        LevelProgress prog = PlayerData.levelProgress;
        if (PlayerData.IsDungeonActive) {
            prog = PlayerData.dungeonProgress;
        }
        int curr = prog.Current;
        // The current level gets 3 stars and is marked played, then Current jumps to Reached. For
        // example, current 4 with reached 10 leaves current at 10.
        prog.SetStar(curr, 3);
        prog.SetPlayed(curr, true);
        prog.Current = prog.Reached;
        if (GSMap.Instance != null && !PlayerData.IsDungeonActive) {
            GSMap.Instance.RefreshLevels(true);
        }
        if (GSDungeon.Instance != null && PlayerData.IsDungeonActive) {
            GSDungeon.Instance.RefreshLevels();
        }
    }

    ////// CHEAT: Localization  /////////////////////

    public void OnChangeLanguage(string language)
    {
        GameUtilSGX.InitLanguage(language);
        HoroscopeLoader.Instance.Download(false);
    }

    ////// CHEAT: IAP Offers  /////////////////////

    public void OnIAPOffer(string resource)
    {
        // Resets the offer for the given resource to not started, with expire at zero ticks, which
        // is DateTime.MinValue.
        PlayerData.iapOffer.resource = resource;
        PlayerData.iapOffer.started = false;
        PlayerData.iapOffer.expire = new DateTime(0);
    }

    ////// CHEAT: Seven Star Levels /////////////////////

    public void OnToggleLevelsSevenStar()
    {
        // Invert state.
        PlayerData.sevenStarsAvailableAll = !PlayerData.sevenStarsAvailableAll;
    }

    ////// CHEAT: Utility  Functions /////////////////////

    private void Close()
    {
        // Closes the panel by this GameObject's name.
        UIMgr.Close(name);
    }

    public void OnClearDungeon()
    {
        // Gives 3 stars to dungeon levels 0 through levels.Length - 1. Unlike OnClearMapLevel, it
        // does not mark them played, refresh a screen or close the panel.
        DungeonConfig config = DungeonConfig.Instance;
        if (config == null) {
            return;
        }
        int n = config.levels.Length;
        for (int i = 0; i < n; i++) {
            PlayerData.dungeonProgress.SetStar(i, 3);
        }
    }
}
