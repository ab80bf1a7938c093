using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One background choice in the horoscope share preview; a click tells the preview.
/// </summary>
public class UIPreviewThumbnail : MonoBehaviour {
	[SerializeField] private Image image;
	[SerializeField] private GameObject highlight;

	private UIHoroscopePreview parentUI;

	public void SetParentUI(UIHoroscopePreview ui) {
		parentUI = ui;
	}

	public void SetSprite(Sprite sprite) {
		image.sprite = sprite;
	}

	public void ToggleHighlight(bool isOn) {
		highlight.SetActive(isOn);
	}

	public void OnClick() {
		parentUI.OnPreviewClicked(this);
	}
}
