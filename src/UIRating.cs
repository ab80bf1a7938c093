using UnityEngine;
using Torrobex.Game;

/// <summary>
/// Rate-us popup, asked at most once a day after a three-star win from the third win of the day on,
/// and never again once the player has rated.
/// </summary>
public class UIRating : MonoBehaviour
{
	private const int MIN_WINS = 3;

	public static bool AskAfterWin(int winsToday, int stars)
	{
		if (stars < 3 || winsToday < MIN_WINS ||
			PlayerPrefs.GetInt("RatingAskedToday", 0) == 1 ||
			PlayerPrefs.GetInt("RatingDone", 0) == 1)
		{
			return false;
		}

		PlayerPrefs.SetInt("RatingAskedToday", 1);
		UIMgr.Open("UIRating");
		return true;
	}

	public void OnRate()
	{
		PlayerPrefs.SetInt("RatingDone", 1);
		UIMgr.Close(name);
	}

	public void OnLater()
	{
		UIMgr.Close(name);
	}
}
