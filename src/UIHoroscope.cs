/*
 * Shows the horoscope matching a quest's reward type for the active sign. Every filled field is
 * copied into an instantiated share prefab, so the shared image matches the screen. Fill does the
 * work: it reads the quest from the UIHelper payload, derives the horoscope type and creates the
 * share prefab for that type. It then fills the sign, date, reward label and paragraph. Fill runs
 * on gaining focus and again after a retry download. A temporary sign overrides the player's sign
 * until OnUIClose resets it.
 */
using UnityEngine;
using UnityEngine.UI;
using Altitude;
using Torrobex.Game;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class UIHoroscope : MonoBehaviour {
  [SerializeField] Image imageSign;
  [SerializeField] Text textSign;
  [SerializeField] Text textDate;
  [SerializeField] Text textHoroscopeType;
  [SerializeField] Text textHoroscope;
  [SerializeField] GameObject notAvailable;
  [SerializeField] GameObject groupNumbers;
  [SerializeField] ScrollRect scrollRect;
  [SerializeField] GameObject fbShare;
  [SerializeField] Text[] numbers;

  private Quest quest;
  /// <summary>
  /// Guards OnButtonRetry so only one download coroutine runs at a time.
  /// </summary>
  private bool isDownloading;

  private UIHoroscopeShare share;
  private RenderTexture shareRT;
  private Horoscope.Type type;

  private GameObject shareGroup;

  void Start() {
    Horoscope.Sign sign = PlayerData.GetSign();
    // With no sign chosen, the sign views and text are hidden and share setup is skipped;
    // OnGainFocus then opens the sign chooser.
    if (sign == Horoscope.Sign.Null) {
      if (imageSign != null) {
        imageSign.gameObject.SetActive(false);
      }
      if (textSign != null) {
        textSign.gameObject.SetActive(false);
      }
      if (textHoroscope != null) {
        textHoroscope.gameObject.SetActive(false);
      }

      return;
    }

    bool enableShare = GlobalConfig.Instance.fbEnableShare;
    if (fbShare != null) {
      fbShare.SetActive(enableShare);
    }
  }

  /// <summary>
  /// The share prefab is instantiated without a parent, so it is destroyed explicitly here rather
  /// than with this UI.
  /// </summary>
  void OnUIClosing() {
    if (shareGroup != null) {
      Destroy(shareGroup);
    } else {
      Log.Warning("shareGroup is empty");
    }
  }

  void ResetScrollRect() {
    if (scrollRect != null) {
      scrollRect.verticalNormalizedPosition = 1.0f;
    }
  }

  void InitSharePrefab() {
    // Reuses the existing instance when all three pieces are set, so repeated Fill calls, such as
    // after a retry, do not instantiate again. The prefab depends on type, so Fill sets type
    // before calling this.
    if (shareGroup != null && shareRT != null && share != null) {
      return;
    }

    GameObject prefab = HoroscopeConfig.Instance.GetSharePrefab(type);
    if (prefab == null) {
      return;
    }

    shareGroup = Object.Instantiate(prefab);
    if (shareGroup == null) {
      return;
    }

    share = shareGroup.GetComponentInChildren<UIHoroscopeShare>();
    Camera cam = shareGroup.GetComponentInChildren<Camera>();
    if (cam != null) {
      // The share render texture is the camera's target texture inside the prefab.
      shareRT = cam.targetTexture;
    }

    GameUtilSGX.FixTextsIfChinese(shareGroup, 50);
  }

  void OnGainFocus() {
    Horoscope.Sign sign = PlayerData.GetSign();
    if (sign == Horoscope.Sign.Null) {
      UIMgr.Open("UISignChooser");
      return;
    }

    Fill();
  }

  void OnUIClose() {
    PlayerData.SetTempSign(Horoscope.Sign.Null.ToString());
    PlayerData.Save();
  }

  void Fill() {
    UIHelper helper = GetComponent<UIHelper>();
    if (helper != null) {
      Dictionary<string, object> payload = helper.GetPayload();
      // A payload without a quest keeps the quest and type from an earlier Fill.
      if (payload != null && payload.ContainsKey("quest")) {
        quest = (Quest)payload["quest"];
        if (quest != null) {
          type = GetType(quest.rewardType);
        }
      }
    }

    InitSharePrefab();

    Horoscope.Sign sign = PlayerData.GetTempSign();
    // Null and Count both fall back to the player's sign, e.g. after OnUIClose has reset the temp
    // sign.
    if (sign == Horoscope.Sign.Null || sign == Horoscope.Sign.Count) {
      sign = PlayerData.GetSign();
    }

    if (imageSign != null && HoroscopeConfig.Instance != null) {
      imageSign.sprite = HoroscopeConfig.Instance.GetSprite(sign);
      imageSign.gameObject.SetActive(true);

      if (share != null && share.imageSign != null) {
        share.imageSign.sprite = imageSign.sprite;
      }
    }

    if (textSign != null) {
      textSign.text = Horoscope.GetLoc(sign);
      textSign.gameObject.SetActive(true);

      if (share != null && share.textSign != null) {
        share.textSign.text = textSign.text;
      }
    }

    if (textDate != null) {
      textDate.text = GameUtilSGX.FormatDateLong(System.DateTime.Now.Date);

      if (share != null && share.textDate != null) {
        share.textDate.text = textDate.text;
      }
    }

    if (textHoroscopeType != null && quest != null) {
      textHoroscopeType.text = quest.GetLocReward();

       if (share != null && share.textHoroscopeType != null) {
         share.textHoroscopeType.text = textHoroscopeType.text;
       }
    }

    string paragraph = string.Empty;
    if (quest != null) {
      // Only Numbers also fills the number slots. An unmatched type leaves the paragraph empty,
      // which hides the text and shows the not-available object.
      if (type == Horoscope.Type.Daily) {
        paragraph = Horoscope.GetDaily(sign);
      } else if (type == Horoscope.Type.Love) {
        paragraph = Horoscope.GetLove(sign);
      } else if (type == Horoscope.Type.Money) {
        paragraph = Horoscope.GetMoney(sign);
      } else if (type == Horoscope.Type.Numbers) {
        paragraph = Horoscope.GetNumbers(sign);
        FillNumbers(paragraph);
      }

      // Example: reward type "love" becomes "Love", giving the event name Tutorial.Horo.Love.
      string swrveEventSuffix = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(quest.rewardType);
      SwrveSendFirstOpen(swrveEventSuffix);
    } else {
      Log.Error("Quest is null");
    }

    if (textHoroscope != null) {
      if (GameUtilSGX.IsChinese()) {
        textHoroscope.text = "\n" + paragraph;
      } else {
        textHoroscope.text = paragraph;
      }
      textHoroscope.gameObject.SetActive(!string.IsNullOrEmpty(paragraph));

      if (share != null && share.textHoroscope != null) {
        share.textHoroscope.text = textHoroscope.text;
      }
    }

    if (notAvailable != null) {
      notAvailable.SetActive(string.IsNullOrEmpty(paragraph));
    }
  }

  public void OnButtonShare() {
    Dictionary<string, object> payload = new Dictionary<string, object>();
    payload.Add("shareGroup", shareGroup);
    payload.Add("type", type);
    UIMgr.Open("UIHoroscopePreview", payload);
  }

  public void OnButtonRetry() {
    // Ignores taps while a download runs. The coroutine clears the flag when it finishes or finds
    // no loader.
    if (isDownloading) {
      return;
    }

    isDownloading = true;
    StartCoroutine("DownloadHoroscopeCR");
  }

  IEnumerator DownloadHoroscopeCR() {
    if (HoroscopeLoader.Instance == null) {
      isDownloading = false;
      yield break;
    }

    UIMgr.Open("UIActivityIndicator");
    // Waits for the forced download to finish before refilling, with the activity indicator open
    // for the whole wait.
    yield return StartCoroutine(HoroscopeLoader.Instance.DownloadCR(true));
    Fill();
    UIMgr.Close("UIActivityIndicator");
    isDownloading = false;
  }

  void SwrveSendFirstOpen(string swrveEventSuffix) {
    if (string.IsNullOrEmpty(swrveEventSuffix)) {
      return;
    }

    if (SwrveHelper.Instance == null || !SwrveHelper.Instance.IsReady) {
      return;
    }

    string eventName = "Tutorial.Horo." + swrveEventSuffix;

    // Each event name is sent once, tracked as a tutorial flag. If SwrveHelper is not ready, the
    // flag stays unset and a later Fill tries again.
    if (PlayerData.IsTutorialDone("SWRVE_" + eventName)) {
      return;
    }

    Dictionary<string, string> payload = new Dictionary<string, string>();
    payload.Add("sign", PlayerData.GetSign().ToString());
    SwrveHelper.Instance.NamedEvent(eventName, payload);

    PlayerData.SetTutorialDone("SWRVE_" + eventName);
  }

  void FillNumbers(string paragraph) {
    if (string.IsNullOrEmpty(paragraph)) {
      if (groupNumbers != null) {
        groupNumbers.SetActive(false);
      }
      return;
    }

    if (groupNumbers != null) {
      groupNumbers.SetActive(true);
    }

    char[] separator = { ',' };
    // Example: "3,17,22" with five slots fills three and leaves the last two unchanged. Split
    // keeps spaces, so "3, 17" yields " 17".
    string[] parsed = paragraph.Split(separator);
    int len = numbers.Length < parsed.Length ? numbers.Length : parsed.Length;
    for(int i = 0; i < len; i++) {
      if (numbers[i] == null) {
        continue;
      }

      numbers[i].text = parsed[i];

      if (share != null && share.numbers != null && share.numbers.Length > i && share.numbers[i] != null) {
        share.numbers[i].text = parsed[i];
      }
    }
  }

  /// <summary>
  /// Maps a quest reward string to a horoscope type; any unmatched string gives Null.
  /// </summary>
  public static Horoscope.Type GetType(string reward) {
    if (Util.StringCompare(reward, "daily", false) == 0) {
      return Horoscope.Type.Daily;
    }
    if (Util.StringCompare(reward, "love", false) == 0) {
      return Horoscope.Type.Love;
    }
    if (Util.StringCompare(reward, "money", false) == 0) {
      return Horoscope.Type.Money;
    }
    if (Util.StringCompare(reward, "numbers", false) == 0) {
      return Horoscope.Type.Numbers;
    }
    return Horoscope.Type.Null;
  }
}
