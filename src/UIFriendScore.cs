/*
 * A friend score entry with a loading indicator, a photo group and a text group. OnEnable puts it
 * into the loading state with only the indicator visible. Fill hides the indicator and either
 * shows the name, score, rank and photo or, for a negative score, hides both groups.
 */
using UnityEngine;
using UnityEngine.UI;
using Altitude;
using Torrobex.Game;

public class UIFriendScore : MonoBehaviour {
	
	[SerializeField] private GameObject loadingAnim;
	[SerializeField] private GameObject groupPhoto;
	[SerializeField] private GameObject groupText;
	[SerializeField] private Image imagePhoto;
	[SerializeField] private Text textName;
	[SerializeField] private Text textScore;
	[SerializeField] private Text textRank;

	/// <summary>
	/// Each time the entry is enabled it returns to loading, so old data stays hidden until Fill
	/// runs again.
	/// </summary>
	void OnEnable() {
		SetLoading();
	}

	public void Fill(int rank, string friendName, int friendScore, Sprite friendPhotoSprite) {
		SetLoadingActive(false);

		if (friendScore < 0) {
			// remove from view -- no score data for user
			SetGroupPhotoActive(false);
			SetGroupTextActive(false);
			return;
		}

		SetGroupPhotoActive(true);
		SetGroupTextActive(true);

		if (textName != null) {
			textName.text = friendName;
		}
		if (textScore != null) {
			textScore.text = friendScore.ToString();
		}
		if (textRank != null) {
			textRank.text = rank.ToString();
		}
		// Without a photo, the current sprite is kept.
		if (imagePhoto != null && friendPhotoSprite != null) {
			imagePhoto.sprite = friendPhotoSprite;
		}
	}

	public void SetLoading() {
		SetLoadingActive(true);
		SetGroupPhotoActive(false);
		SetGroupTextActive(false);
	}

	private void SetLoadingActive(bool isActive) {
		if (loadingAnim != null) {
			loadingAnim.SetActive(isActive);
		}
	}

	private void SetGroupPhotoActive(bool isActive) {
		if (groupPhoto != null) {
			groupPhoto.SetActive(isActive);
		}
	}

	private void SetGroupTextActive(bool isActive) {
		if (groupText != null) {
			groupText.SetActive(isActive);
		}
	}
}
