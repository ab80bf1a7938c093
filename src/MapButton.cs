using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A level node's button on the map: number, stars, locked look. A click goes out on the event bus.
/// </summary>
public class MapButton : MonoBehaviour
{
	[SerializeField] private Button button;
	[SerializeField] private Text textLevel;
	[SerializeField] private GameObject[] stars;
	[SerializeField] private GameObject lockIcon;
	[SerializeField] private GameObject doneIcon;

	private int level;
	private bool isLocked;

	/// <summary>
	/// count is the level's stars, or -1 when it was never played (no stars shown).
	/// </summary>
	public void Set(int index, int count, bool isEnabled, bool isLocked)
	{
		level = index;
		this.isLocked = isLocked;
		if (textLevel != null)
			textLevel.text = (index + 1).ToString();
		for (int i = 0; i < stars.Length; i++)
			stars[i].SetActive(i < count);
		if (lockIcon != null)
			lockIcon.SetActive(isLocked);
		if (button != null)
			button.interactable = isEnabled;
	}

	public void SetDone(bool clearedToday)
	{
		if (doneIcon != null)
			doneIcon.SetActive(clearedToday);
	}

	public Vector3 GetStarPos(int i)
	{
		if (i < 0 || i >= stars.Length)
			return transform.position;
		return stars[i].transform.position;
	}

	public void OnClick()
	{
		Torrobex.Game.EventMgr.Send(EventType.MapButtonClick, new MapButtonClickArgs { level = level, isLocked = isLocked });
	}
}
