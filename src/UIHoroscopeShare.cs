/*
 * Holds the share image's background and text elements and tracks which background sprite, loaded
 * by resource path, is shown. Awake calls CycleBG(1), which moves bgIndex from -1 to 0 and loads
 * the first background.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIHoroscopeShare : MonoBehaviour {
	public Image imageBG;
	public Image imageSign;
	
	public Text textSign;
	public Text textDate;
	public Text textHoroscopeType;
	public Text textHoroscope;
	public Text[] numbers;
	
	[ResourcePath(typeof(Sprite))]
	public string[] backgrounds;
	[ResourcePath(typeof(Sprite))]
	public string[] thumbnails;
	
	private int bgIndex = -1;

	public void Awake() {
		CycleBG(1);
	}

	public int BGIndex {
		get { return bgIndex; }
	}

	public int BGCount {
		get { return backgrounds.Length; }
	}

	/// <summary>
	/// In C#, % keeps the sign of a negative index; for example, -1 % 4 is -1, which the check then
	/// turns into an empty string.
	/// </summary>
	public string GetThumbnail(int index) {
		index %= thumbnails.Length;
		
		if(index < 0 || index > thumbnails.Length) {
			return string.Empty;
		}
		
		return thumbnails[index];
	}
	
	public void SetHoroscopeType(string typeName) {
	}
	
	/// <summary>
	/// Clamps out-of-range input; for example, 7 with four backgrounds becomes 3. If the sprite
	/// fails to load, the index still changes but the image keeps its old sprite.
	/// </summary>
	public void SetBG(int index) {
		bgIndex = Mathf.Clamp(index, 0, backgrounds.Length - 1);
		
		Sprite sprite = Resources.Load<Sprite>(backgrounds[bgIndex]);
		if(sprite == null) {
			return;
		}
		
		imageBG.sprite = sprite;
	}
	
	/// <summary>
	/// Wraps in both directions. With four backgrounds, index 0 with delta -1 becomes -1 and then
	/// 3, and index 3 with delta +1 becomes 4 % 4 = 0.
	/// </summary>
	public void CycleBG(int delta) {
		if(backgrounds.Length <= 0) {
			return;
		}
		if(imageBG == null) {
			return;
		}
		
		bgIndex += delta;
		while(bgIndex < 0) {
			bgIndex += backgrounds.Length;
		}
		bgIndex = bgIndex % backgrounds.Length;
		
		Sprite sprite = Resources.Load<Sprite>(backgrounds[bgIndex]);
		if(sprite == null) {
			return;
		}
		
		imageBG.sprite = sprite;
	}
}
