/*
 * Weekly seven-day challenge screen. When the dungeon is completed, the Start coroutine first
 * creates the share render object and the Facebook button. It then switches the cleared and
 * not-cleared groups, updates the life button, and builds seven day tiles from Sunday to Saturday
 * plus the prize goal rows. After a frame it scrolls to today's tile, and after another it starts
 * a once-per-second countdown. The PlayerData.onChanged subscription, added in Awake and removed
 * in OnDestroy, keeps the life button current. Sharing sends the share camera's render texture,
 * and a logged-out Facebook share first runs login, then fills the user panel.
 */
using UnityEngine;
using System;
using System.Collections;
using Torrobex.Game;
using UnityEngine.UI;
using System.Globalization;
using System.Collections.Generic;

public class UISevenStars : MonoBehaviour
{
	[SerializeField]
	private RectTransform contentParent = null;
	[SerializeField]
	private GameObject levelPrefab = null;
	[SerializeField]
	private GameObject[] groupCleared = null;
	[SerializeField]
	private GameObject[] groupNotCleared = null;
	[SerializeField]
	private GameObject sharePrefab = null;
	[SerializeField]
	private GameObject fbShare = null;
	[SerializeField]
	private Text textTimeLeft = null;
	[SerializeField]
	private ScrollRect scrollRect = null;
	[SerializeField]
	private RectTransform contentGoals = null;
	[SerializeField]
	private GameObject goalsPrefab = null;
	[SerializeField]
	private Button lifeButton = null;
	[SerializeField]
	private Image lifePlus = null;

	/// <summary>
	/// Set by FillLevels to the tile whose weekday is today. If it stays null, ScrollToToday does
	/// nothing.
	/// </summary>
	private GameObject levelToday;
	private UIDungeonShare share;
	/// <summary>
	/// Taken from the camera inside the share prefab. It stays null when the dungeon isn't
	/// completed and is passed to SocialUtil.Share as it is.
	/// </summary>
	private RenderTexture shareRT;
	private GameObject shareGroup;

	private void Awake()
	{
		PlayerData.onChanged += OnDataChanged;
	}

	private void OnDestroy()
	{
		PlayerData.onChanged -= OnDataChanged;
	}

	public IEnumerator Start()
	{
		bool completed = PlayerData.dungeonCompleted;

		if (completed)
		{
			InitSharePrefab();
			InitFBButton();
		}

		GameUtilSGX.SetGroupActive(groupCleared, completed);
		GameUtilSGX.SetGroupActive(groupNotCleared, !completed);

		OnDataChanged();
		FillLevels();
		FillGoals();

		// Waiting one frame lets the new tiles get their layout positions before ScrollToToday
		// reads them.
		yield return null;
		ScrollToToday();

		yield return null;
		// The coroutine is started by name, so it can be stopped by the same string.
		StartCoroutine("UpdateTimeCr");
	}

	public void OnBtnExit()
	{
		SceneMgr.Instance.Load("Map");
	}

	public void OnBtnRewards()
	{
		UIMgr.Open("UISevenStarsReward");
	}

	public void OnBtnShare(bool isFB)
	{
		// A Facebook share while logged out only starts login; the user has to press share again
		// once OnUserLogin reports success.
		if (isFB && !FBHelper.IsLoggedIn)
		{
			FBHelper.OnUserLogin += OnUserLogin;
			FBHelper.Login();
			return;
		}

		SocialUtil.ShareParam sp = new SocialUtil.ShareParam();
		sp.useFB = isFB;
		sp.renderTexture = shareRT;
		if (LocConfig.Instance != null)
		{
			sp.locSubject = LocConfig.Instance.shareSubject;
			sp.locMessage = LocConfig.Instance.shareMessage;
			sp.locError = LocConfig.Instance.shareError;
			sp.locSuccess = "Generic/ShareSuccess";
		}
		SocialUtil.Share(sp);

		string namedEvent = isFB ? "Dungeon.FBShare" : "Dungeon.Universal";

		Dictionary<string, string> payload = new Dictionary<string, string>();
		GameUtilSGX.AddPayloadProgress(ref payload);
		GameUtilSGX.AddPayloadProgressDungeon(ref payload);

		SwrveHelper.Instance.NamedEvent(namedEvent, payload);
	}

	public void OnBtnGems()
	{
		UIMgrHelper.OpenStore(StoreConfig.Item.Type.Gems, "UIMap");
	}

	private void OnDataChanged()
	{
		int maxLife = GlobalConfig.Instance.maxLife;
		// The life button and plus icon are active only below the maximum. For example, with
		// maxLife 5 and 5 lives, both turn off.
		bool isMaxed = (PlayerData.GetLife() >= maxLife);

		if (lifeButton != null)
		{
			lifeButton.interactable = !isMaxed;
		}

		if (lifePlus != null)
		{
			lifePlus.gameObject.SetActive(!isMaxed);
		}
	}
	
	private void OnUserLogin(bool b)
	{
		FBHelper.OnUserLogin -= OnUserLogin;

		if (b)
		{
			UIMgr.MsgBoxOK(new UIMsgBoxOK.Param() { message = LocConfig.Instance.facebookLoginSuccess });
			FillShareUI();
		}
	}

	private void FillLevels()
	{
		if (contentParent == null || levelPrefab == null)
		{
			return;
		}

		// DayOfWeek numbers Sunday as 0, so the week here runs from Sunday to Saturday.
		DateTime startOfWeek = GetStartOfWeek(DateTime.Today);

		// Tile i gets startOfWeek plus i days. On a Wednesday the start is three days earlier, so
		// tile 3 is today.
		for (int count = 7, i = 0; i < count; i++)
		{
			GameObject go = Instantiate(levelPrefab);
			if (go == null)
			{
				continue;
			}
			go.transform.SetParent(contentParent);
			go.transform.localScale = Vector3.one;

			UISevenStarsLevel level = go.GetComponent<UISevenStarsLevel>();
			if (level == null)
			{
				continue;
			}

			DateTime date = startOfWeek.AddDays(i);

			level.Fill(date);

			// Comparing weekdays is enough because all seven dates fall in the current week.
			if (date.DayOfWeek == DateTime.Today.DayOfWeek)
			{
				levelToday = go;
			}
		}

		// The template is hidden only after cloning, so the clones keep the active state they were
		// copied with.
		levelPrefab.SetActive(false);
	}

	private void InitSharePrefab()
	{
		if (sharePrefab == null)
		{
			return;
		}
		shareGroup = Instantiate(sharePrefab);
		if (shareGroup == null)
		{
			return;
		}

		share = shareGroup.GetComponentInChildren<UIDungeonShare>();

		Camera cam = shareGroup.GetComponentInChildren<Camera>();
		if (cam != null)
		{
			shareRT = cam.targetTexture;
		}

		shareGroup.FixTextsIfChinese(50);

		FillShareUI();
	}

	private void InitFBButton()
	{
		bool enableShare = GlobalConfig.Instance.fbEnableShare;

		if (fbShare != null)
		{
			fbShare.SetActive(enableShare);
		}
	}

	private void FillShareUI()
	{
		if (share != null && share.user != null)
		{
			share.user.Fill(FBHelper.CurrentUser);
		}
	}

	private void FillGoals()
	{
		DungeonConfig dc = DungeonConfig.Instance;
		if (dc == null)
		{
			return;
		}

		if (goalsPrefab == null)
		{
			return;
		}

		dc.RefreshPrizeTier();

		// The first tier reuses the goalsPrefab object itself; later tiers are clones placed under
		// contentGoals.
		for (int count = dc.prizeTier.Count, i = 0; i < count; i++)
		{
			UISevenStarsGoal goal = null;
			if (i == 0)
			{
				goal = goalsPrefab.GetComponent<UISevenStarsGoal>();
			}
			else
			{
				GameObject go = Instantiate(goalsPrefab);
				go.transform.SetParent(contentGoals);
				go.transform.ResetLocal();
				goal = go.GetComponent<UISevenStarsGoal>();
			}

			if (goal == null)
			{
				continue;
			}

			goal.Fill(dc.prizeTier[i]);
		}
	}

	private void ScrollToToday()
	{
		if (scrollRect == null || levelToday == null)
		{
			return;
		}

		RectTransform sr = scrollRect.GetComponent<RectTransform>();

		float scoll = levelToday.transform.localPosition.x;
		float contentWidth = contentParent.rect.width;
		float maskWidth = sr.rect.width;

		Vector2 np = Vector2.zero;
		// The tile's x is divided by the scrollable width. For a tile at 600 with content 1400 and
		// viewport 800, 600/600 gives 1.0, the far right.
		np.x = scoll / (contentWidth - maskWidth);

		scrollRect.normalizedPosition = np;
	}

	private DateTime GetStartOfWeek(DateTime day)
	{
		GregorianCalendar gc = new GregorianCalendar();
		int dayOfWeek = (int)day.DayOfWeek;
		// The weekday number is subtracted, so a Thursday (4) goes back to Sunday and a Sunday
		// returns unchanged.
		return gc.AddDays(day, -dayOfWeek);
	}

	private IEnumerator UpdateTimeCr()
	{
		DungeonConfig dc = DungeonConfig.Instance;
		if (dc == null)
		{
			yield break;
		}

		// The loop runs for the object's lifetime. While the dungeon is inactive, the text keeps
		// its last value.
		while (true)
		{
			bool isActive = dc.IsActive();

			if (textTimeLeft != null && isActive)
			{
				TimeSpan ts = dc.GetTimeLeft();
				textTimeLeft.text = UIMap.GetTimeSpanStrShort(ts);
			}

			yield return new WaitForSeconds(1f);
		}
	}
}
