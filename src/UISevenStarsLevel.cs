/*
 * One day tile. Fill takes the day index from the weekday, with Sunday as 0, and shows the day
 * number, localized day name and stars. OnButtonPlay stores that index as the current dungeon day
 * and opens level select.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Torrobex.Game;

public class UISevenStarsLevel : MonoBehaviour
{
	[SerializeField]
	private Text textLevel = null;
	[SerializeField]
	private Text textDay = null;
	[SerializeField]
	private ThreeStars threeStars = null;
	[SerializeField]
	private Button buttonPlay = null;

	private int index = 0;

	public void Fill(DateTime date)
	{
		index = (int)date.DayOfWeek;

		if (textLevel != null)
		{
			// The shown number is index + 1, so Sunday shows 1 and Saturday shows 7.
			textLevel.text = (index + 1).ToString();
		}

		if (textDay != null)
		{
			textDay.text = date.ToString("dddd", GameUtilSGX.Culture);
		}

		if (threeStars != null)
		{
			int star = PlayerData.dungeonProgress.GetStar(index);
			threeStars.Set(star);
		}

		if (buttonPlay != null)
		{
			// Only today's tile is playable unless sevenStarsAvailableAll is set.
			bool interactable = (date.DayOfWeek == DateTime.Today.DayOfWeek);
			if (PlayerData.sevenStarsAvailableAll)
			{
				interactable = true;
			}

			buttonPlay.interactable = interactable;
		}
	}

	public void OnButtonPlay()
	{
		PlayerData.dungeonProgress.Current = index;
		UIMgr.Open("UILevelSelect");
	}
}
