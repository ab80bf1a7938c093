using UnityEngine;
using UnityEngine.UI;
using Torrobex.Game;

/// <summary>
/// Duel results: both scores and the match result. Continue hands back to the platform: it
/// quits the app, as practice ends.
/// </summary>
public class UIResultsNemesis : MonoBehaviour
{
	[SerializeField] private Text textResult;
	[SerializeField] private Text textScore;
	[SerializeField] private Text textOpponentScore;

	void Start()
	{
		// isWon of player 0: 1 won, 2 draw, anything else lost (as NemesisGameController reads it).
		switch (Nemesis.Data.getPlayersData(0).isWon) {
		case 1:
			textResult.text = "You won!";
			break;
		case 2:
			textResult.text = "Draw";
			break;
		default:
			textResult.text = "You Lost";
			break;
		}
		textScore.text = Nemesis.getPlayerScore(0).ToString();
		textOpponentScore.text = Nemesis.getPlayerScore(1).ToString();
	}

	public void OnContinue()
	{
		Application.Quit();
	}
}
