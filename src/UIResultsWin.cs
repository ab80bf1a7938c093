using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Torrobex.Game;

/// <summary>
/// Win results: the stars earned and the score. Continue closes it and the win sequence goes on.
/// </summary>
public class UIResultsWin : MonoBehaviour
{
	[SerializeField] private ThreeStars threeStars;
	[SerializeField] private Text textScore;

	void Start()
	{
		Dictionary<string, object> payload = GetComponent<UIHelper>().GetPayload();
		object stars;
		if (payload != null && payload.TryGetValue("stars", out stars) && threeStars != null)
		{
			threeStars.Set((int)stars);
		}
		if (textScore != null && GSBubbleShoot.Instance != null)
		{
			textScore.text = GSBubbleShoot.Instance.Score.ToString();
		}
	}

	public void OnContinue()
	{
		UIMgr.Close(name);
	}
}
