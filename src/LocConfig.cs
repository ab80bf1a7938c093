/*
 * Keeps localization keys and fallback texts as serialized string fields of a ScriptableObject
 * asset, loaded lazily from an asset bundle and cached in a static field. The three level-type
 * methods pick a field for a LevelType and resolve it through I2LocUtil. For any type they do not
 * handle, they return the literal text NOT IN LOC. All other fields are plain strings that nothing
 * here looks up.
 */
using UnityEngine;

/// <summary>
/// The Space, Header and Tooltip attributes below only change the layout in the editor inspector,
/// not the stored values.
/// </summary>
[CreateAssetMenu(fileName = "Assets/Data/LocConfig", menuName = "SGX Config/LocConfig")]
public class LocConfig : ScriptableObject
{
    #region Level Types

    /// <summary>
    /// Each level type has three strings: a full name for LevelTypeToLoc, a short name for
    /// LevelTypeToLocShort, and a progress template that LevelProgressToLoc fills with two
    /// parameters.
    /// </summary>
    public string levelTypePopAll;
    public string levelTypePopAllShort;
    public string levelTypePopAllProg;

    [Space(10)]
    public string levelTypePopTop;
    public string levelTypePopTopShort;
    public string levelTypePopTopProg;

    [Space(10)]
    public string levelTypeDropBubble;
    public string levelTypeDropBubbleShort;
    public string levelTypeDropBubbleProg;

    [Space(10)]
    public string levelTypeSaveGhost;
    public string levelTypeSaveGhostShort;
    public string levelTypeSaveGhostProg;

    #endregion

    [Space(10)]
    public string notEnoughGems;
    public string notEnoughCoins;
    public string giveUpConfirm;
    public string resetDataConfirm;

    [Space(10)]
    public string quitConfirm;
    public string buyConfirm;
    public string buyConfirmTitle;
    /// <summary>
    /// Unity serializes public fields, so a value saved in the asset replaces this initializer. The
    /// default applies only where the asset has no stored value, such as a newly created asset.
    /// </summary>
    public string purchaseFailed = "UIStore/PurchaseFailed";

    [Space(10)]
    public string prizeReal;
    public string prizeCoin;
    public string prizeGem;
    public string prizeLife;
    public string prizeBubbleBomb;
    public string prizeBubbleRainbow;
    public string prizeBubbleComet;
    public string prizeBoostLine;
    public string prizeBoostMoves;
    public string prizeBoostShooter;

    [Space(10)]
    public string boostActive = "Generic/Active";

    [Space(10)]
    public string errorNoInternet;
    [Tooltip("Shown when new version is available")]
    public string errorNewVersion = "New version available! DL it now";

    #region Lantevia Generic

    [Space(10)]
    public string xRegTrialExpired = "Lantevia/RegTrialExpired";
    public string xRegMinVerifyFailed = "Lantevia/RegMinVerifyFailed";
    public string xFBLoginFailed = "Lantevia/FBLoginFailed";
    public string xNotSubbed = "Lantevia/NotSubbed";

    [Space(5)]
    public string xTermsURL = "http://www.terms.example/terms";

    #endregion

    #region Quest System

    [Space(10)]
    public string questEventWin = "Quest/Win";
    public string questEventWin3Stars = "Quest/Win3Stars";
    public string questEventDropBubble = "Quest/DropBubble";
    public string questEventPopBubble = "Quest/PopBubble";
    public string questEventSaveGhost = "Quest/SaveGhost";
    public string questEventSaveAnimal = "Quest/SaveAnimal";
    public string questEventFMatch = "Quest/FMatch";
    public string questEventFMatchShare = "Quest/FMatchShare";
    public string questEventHoroShare = "Quest/HoroscopeShare";

    [Space(5)]
    public string questRewardHoroscope = "Quest/RewardHoros";
    public string questUnlockAt= "Quest/UnlockAtLevel";

    #endregion

    #region Generic

    [Space(10)]
    public string horosTypeDaily = "Horoscopes/Daily";
    public string horosTypeLove = "Horoscopes/Love";
    public string horosTypeMoney = "Horoscopes/Money";
    public string horosTypeNumbers = "Horoscopes/Numbers";

    [Space(10)]
    public string loadingHoroscope = "Generic/LoadingHoroscope";
    public string loadingPreload = "Generic/LoadingPreload";
    /// <summary>
    /// These loading and login defaults are full sentences rather than slash-separated paths like
    /// the fields around them.
    /// </summary>
    public string loadingVersionCheck = "Checking latest version...";
    public string loadingOverwriteOnline = "You have a previous save from online! Use that and overwrite current progress?";
    public string loadingOverwriteSuccess = "Welcome back! Online progress has been applied. Restarting!";
    public string loadingOnlineWipe = "Previous online progress \u007Fdiscarded. Your local progress will now be saved online!";
    public string flightLoginSuccess = "Logged into Flight! Your progress is now being saved online!";

    [Space(10)]
    public string shareSubject = "Generic/ShareSubject";
    public string shareMessage = "Generic/ShareMessage";
    public string shareSuccess = "Generic/ShareSuccess";
    public string shareError = "Generic/ShareError";

    [Space(10)]
    public string resultsWinGeneric = "Generic/ResultsWinGeneric";
    public string resultsWinCompleted = "Generic/ResultsWinCompleted";

    [Space(10)]
    public string facebookLogin = "Generic/FBLogin";
    public string facebookLoginSuccess = "Generic/FBLoginSuccess";
    public string facebookLogout = "Generic/FBLogout";
    public string facebookLogoutSuccess = "Generic/FBLogoutSuccess";

    [Space(5)]
    public string facebookSendLifeMsg = "Social/SendLifeMsg";
    public string facebookSendLifeTitle = "Social/SendLifeTitle";
    public string facebookAskForLifeMsg = "Social/AskForLifeMsg";
    public string facebookAskForLifeTitle = "Social/AskForLifeTitle";
    public string facebookAskForLifeError = "Social/AskForLifeError";

    [Space(5)]
    public string inboxWelcomeMessage = "UIInbox/Welcome";
    public string inboxLivesFull = "UIInbox/LivesFull";
    public string inboxLivesFullTitle = "UIInbox/LivesFullTitle";

    [Space(10)]
    public string mapClearedZone = "Generic/ZoneCleared";
    [Tooltip("Text that appears in UIMysteryBoxFound when giving the zone unlock reward")]
    public string mapRewardTitle = "Generic/ZoneReward";

    [Space(10)]
    public string dailyRewardDay = "Generic/DailyRewardDay";

    [Space(10)]
    public string levelNumParam = "UIWell/LevelParam";

    [Space(10)]
    public string storeUnlocksAtPreText = "UIStore/UnlocksAtPreText";

    [Space(10)]
    public string moreLevelsComingTitle = "UIWorldMap/MoreLevelsPromptTitle";
    public string moreLevelsComingBody = "UIWorldMap/MoreLevelsPrompt";

    [Header("Friend Match")]
    public string friendMatchNoFlight = "FriendMatch/NoFlight";
    public string friendMatchNoFriend = "FriendMatch/NoFriend";
    public string friendMatchNotLoggedIn = "FriendMatch/NotLoggedIn";
    public string friendMatchShareSuccess = "FriendMatch/ShareSuccess";
    public string friendMatchTitle = "FriendMatch/Title";

    #endregion Generic

    #region Local Notifications

    [Header("Local Notifications")]
    public string notifNextDayTitle;
    public string notifNextDayBody;

    [Space(5)]
    public string notifNextLifeTitle;
    public string notifNextLifeBody;

    [Space(5)]
    public string notifFullLifeTitle;
    public string notifFullLifeBody;

    public string notifTimedChestTitle;
    public string notifTimedChestBody;

    #endregion Local Notifications

    /// <summary>
    /// Cached after the first load. A null result from AssetBundleMgr.Load is not cached, so the
    /// load repeats on the next access.
    /// </summary>
    private static LocConfig instance;
    public static LocConfig Instance
    {
        get
        {
            if (instance == null)
                instance = AssetBundleMgr.Load<LocConfig>("LocConfig", false);
            return instance;
        }
    }

    /// <summary>
    /// Only PopAll, PopTopCount, DropBubbleType and SaveGhost are mapped. Any other LevelType
    /// returns NOT IN LOC without a lookup, so a new level type needs a case in all three methods.
    /// </summary>
    public string LevelTypeToLoc(LevelType type)
    {
        switch (type)
        {
            case LevelType.PopAll: return I2LocUtil.Get(levelTypePopAll);
            case LevelType.PopTopCount: return I2LocUtil.Get(levelTypePopTop);
            case LevelType.DropBubbleType: return I2LocUtil.Get(levelTypeDropBubble);
            case LevelType.SaveGhost: return I2LocUtil.Get(levelTypeSaveGhost);
        }

        return "NOT IN LOC";
    }

    public string LevelTypeToLocShort(LevelType type)
    {
        switch (type)
        {
            case LevelType.PopAll: return I2LocUtil.Get(levelTypePopAllShort);
            case LevelType.PopTopCount: return I2LocUtil.Get(levelTypePopTopShort);
            case LevelType.DropBubbleType: return I2LocUtil.Get(levelTypeDropBubbleShort);
            case LevelType.SaveGhost: return I2LocUtil.Get(levelTypeSaveGhostShort);
        }

        return "NOT IN LOC";
    }

    /// <summary>
    /// p1 and p2 are passed unchanged to I2LocUtil.GetParam together with the type's progress
    /// template.
    /// </summary>
    public string LevelProgressToLoc(LevelType type, string p1, string p2)
    {
        switch (type)
        {
            case LevelType.PopAll: return I2LocUtil.GetParam(levelTypePopAllProg, p1, p2);
            case LevelType.PopTopCount: return I2LocUtil.GetParam(levelTypePopTopProg, p1, p2);
            case LevelType.DropBubbleType: return I2LocUtil.GetParam(levelTypeDropBubbleProg, p1, p2);
            case LevelType.SaveGhost: return I2LocUtil.GetParam(levelTypeSaveGhostProg, p1, p2);
        }

        return "NOT IN LOC";
    }
}
