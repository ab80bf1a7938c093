/*
 * Builds the friend match screen and UIFriendMatchUser, a serializable bundle of UI references
 * that Fill loads from an FBHelper.User. Awake clears the static FriendUser. UIFriendItem sets it
 * from the selection window, and OnGainFocus refills the screen and swaps the select button for
 * the friend's photo. The match and gift idea buttons pass through CheckValidFriend, which needs a
 * login, a ready Flight SDK and a chosen friend. Without a login, the player is offered a Facebook
 * login, and a successful login reopens UIFriendMatch.
 */
using UnityEngine;
using UnityEngine.UI;
using Flight;
using Torrobex.Game;
using System;

[Serializable]
public class UIFriendMatchUser {
	public GameObject	parent;
	public Image		imagePhoto;
	public Text			textName;
	public Image		imageSign;
	public Text			textSign;
	public Text			textLevel;

	public void Fill(FBHelper.User user) {
		// Level 0 is shown as level 1 because the display adds one.
		Fill(user, 0);
	}

	public void Fill(FBHelper.User user, int levelNumber) {
		if (user == null) {
			return;
		}

		// get sign
		Horoscope.Sign sign = Horoscope.Sign.Null;
		// For the current user, the sign from PlayerData is used; other users get theirs from
		// customData below.
		if (user == FBHelper.CurrentUser) {
			sign = PlayerData.GetSign();
		}

		if (imagePhoto != null && user.photo != null) {
			imagePhoto.sprite = user.photo;
		}
		if (textName != null) {
			textName.text = user.firstName;
		}
		// customData is read only while the sign is still Null. Enum.Parse throws
		// ArgumentException if the text is not a Sign name.
		if (sign == Horoscope.Sign.Null && user.customData != null && user.customData.ContainsKey("sign")) {
			string signText = user.customData["sign"].ToString();
			sign = (Horoscope.Sign) Enum.Parse(typeof(Horoscope.Sign), signText);
		}
		if (textSign != null) {
			textSign.text = Horoscope.GetLoc(sign);
		}
		if (imageSign != null && HoroscopeConfig.Instance != null) {
			imageSign.sprite = HoroscopeConfig.Instance.GetSprite(sign);
		}
		if (textLevel != null) {
			LocConfig locConfig = LocConfig.Instance;
			// The level is shown one-based: levelNumber 4 is passed as "5".
			string locLevelFormat = I2LocUtil.GetParam(locConfig.levelNumParam, new string[] {(levelNumber+1).ToString()});
			textLevel.text = locLevelFormat;
		}
	}
}

public class UIFriendMatch : MonoBehaviour {

	[SerializeField] private UIFriendMatchUser		user;
	[SerializeField] private UIFriendMatchUser		friend;
	[SerializeField] private Button					buttonSelect;

	/// <summary>
	/// Static, so the pick made in UIFriendSelect stays available to UIFriendMatchResult and
	/// UIGiftIdea.
	/// </summary>
	public static FBHelper.User FriendUser { get; set; }

	private void Awake() {
		// Each new match screen starts with no friend chosen.
		FriendUser = null;
	}

	// Use this for initialization
	void Start () {
		FillDetails();
		if (buttonSelect != null) {
			buttonSelect.gameObject.SetActive(true);
		}
		if (friend.imagePhoto != null) {
			friend.imagePhoto.gameObject.SetActive(false);
		}
	}

	// called by UINavLayer when window regains focus
	private void OnGainFocus() {
		FillDetails();
		// After returning from the selection window with a pick, the friend's photo replaces the
		// select button.
		if (FriendUser != null) {
			if (friend.imagePhoto != null) {
				friend.imagePhoto.gameObject.SetActive(true);
			}
			if (buttonSelect != null) {
				buttonSelect.gameObject.SetActive(false);
			}

		}
	}

	private void FillDetails() {
		// Without a login, only the player's sign is shown and the name is blanked; the friend
		// slot is left as it is.
		if (! FBHelper.IsLoggedIn) {
			if (user != null) {
				Horoscope.Sign userSign = PlayerData.GetSign();
				if (user.imageSign != null) {
					user.imageSign.sprite = HoroscopeConfig.Instance.GetSprite(userSign);
				}
				if (user.textSign != null) {
					user.textSign.text = Horoscope.GetLoc(userSign);
				}
				if (user.textName != null) {
					user.textName.text = string.Empty;
				}
			}
			return;
		}

		if (user != null) {
			user.Fill(FBHelper.CurrentUser);
		}
		if (friend != null) {
			friend.Fill(FriendUser) ;
		}
	}

	private void OnFBNotLoggedIn() {
		if (! FBHelper.IsLoggedIn) {
			GameUtilSGX.NamedEventWithProgress("FB.Login.Match");

			UIMsgBoxYesNo.Param param = new UIMsgBoxYesNo.Param();
			if (LocConfig.Instance != null) {
				param.message = LocConfig.Instance.friendMatchNotLoggedIn;
				param.title = LocConfig.Instance.friendMatchTitle;
			}

			// The handler is added before Login so the result is caught; OnUserLogin removes it
			// again.
			param.onYes = delegate() {
				FBHelper.OnUserLogin += OnUserLogin;
				FBHelper.Login();
				GameUtilSGX.NamedEventWithProgress("FB.Login.Match.OK");
			};

			param.onNo = delegate() {
				GameUtilSGX.NamedEventWithProgress("FB.Login.Match.X");
			};
			UIMgr.MsgBoxYesNo(param);
		} else if (FlightSDK.State != SDKState.Ready) {
			UIMsgBoxOK.Open(LocConfig.Instance.friendMatchNoFlight, null);
		} else {
			UIMgr.Open("UIFriendMatch");
		}
	}

	// result of login
	private void OnUserLogin(bool isSuccess) {
		// The handler is removed first, so it runs once per prompt whether the login succeeds or
		// fails.
		FBHelper.OnUserLogin -= OnUserLogin;
		if (isSuccess) {
			UIMsgBoxOK.Open(LocConfig.Instance.facebookLoginSuccess, delegate()  {
				UIMgr.Open("UIFriendMatch");
			});
		}
	}

	// called by button component
	public void OnButtonSelectFriend() {
		if (! FBHelper.IsLoggedIn) {
			OnFBNotLoggedIn();
			return;
		}

		if (FlightSDK.State != SDKState.Ready) {
			UIMsgBoxOK.Open(LocConfig.Instance.friendMatchNoFlight, null);
			return;
		}

		UIMgr.Open("UIFriendSelect");
	}

	/// <summary>
	/// Checks run in order: login, then the Flight SDK, then a chosen friend. Each failure shows
	/// its own message and returns false.
	/// </summary>
	private bool CheckValidFriend() {
		if (! FBHelper.IsLoggedIn) {
			OnFBNotLoggedIn();
			return false;
		}
		
		if (FlightSDK.State != SDKState.Ready) {
			UIMsgBoxOK.Open(LocConfig.Instance.friendMatchNoFlight, null);
			return false;
		}

		// When LocConfig.Instance is null this check is skipped, so a missing friend passes.
		if (FriendUser == null && LocConfig.Instance != null) {
			UIMsgBoxOK.Open(LocConfig.Instance.friendMatchNoFriend, null);
			return false;
		}

		return true;
	}

    public void OnButtonMatch()
    {
		if (! CheckValidFriend()) {
			return;
		}

		UIMgr.Open("UIFriendMatchResult");
	}

    public void OnButtonGiftIdea()
    {
		if (! CheckValidFriend()) {
			return;
		}

		UIMgr.Open("UIGiftIdea");
	}

	// called by button component to invite friends (third tab)
	public void OnButtonInvite() {
		GameUtilSGX.NamedEventWithProgress("FB.Match.Invite");
		SocialUtil.FBInviteFriends();
	}

}
