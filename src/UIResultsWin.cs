using UnityEngine;
using UnityEngine.UI;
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
		threeStars.Set((int)GetComponent<UIHelper>().GetPayload()["stars"]);
		textScore.text = GSBubbleShoot.Instance.Score.ToString();
	}

	public void OnContinue()
	{
		UIMgr.Close(name);
	}
}
