/*
 * One prize tier row. Fill shows the tier's description, progress and prizes, and enables the
 * button only when the tier is complete and unclaimed. OnButtonClick turns the tier's prizes into
 * a result list and opens the prize popup with close and ad options off. It then marks the tier
 * claimed, saves, and switches the row to its claimed state.
 */
using UnityEngine;
using UnityEngine.UI;
using Torrobex.Game;

public class UISevenStarsGoal : MonoBehaviour
{
	[SerializeField]
	private Text textDesc = null;
	[SerializeField]
	private Text textProgress = null;
	[SerializeField]
	private UIPrizeGroup prizeGroup = null;
	[SerializeField]
	private GameObject[] groupUnclaimed = null;
	[SerializeField]
	private GameObject[] groupClaimed = null;

	/// <summary>
	/// Kept from the last Fill for use on click. It is null before Fill, so clicks are ignored
	/// until then.
	/// </summary>
	private DungeonPrizeTier tier;

	public void Fill(DungeonPrizeTier tier)
	{
		if (tier == null)
		{
			return;
		}

		this.tier = tier;

		if (textDesc != null)
		{
			textDesc.text = tier.GetDesc();
		}

		if (textProgress != null)
		{
			textProgress.text = tier.GetProgressString();
		}

		if (prizeGroup != null)
		{
			prizeGroup.Init(tier.prizes);
		}

		bool complete = tier.IsComplete();
		bool claimed = tier.IsClaimed();

		Button btn = GetComponent<Button>();
		if (btn != null)
		{
			// Only complete and unclaimed makes the button interactive; a complete but claimed
			// tier stays disabled.
			btn.interactable = (complete && !claimed);
		}

		GameUtilSGX.SetGroupActive(groupClaimed, claimed);
		GameUtilSGX.SetGroupActive(groupUnclaimed, !claimed);
	}

	public void OnButtonClick()
	{
		if (tier == null)
		{
			return;
		}

		System.Collections.Generic.List<BoxPrizeResult> list
			= new System.Collections.Generic.List<BoxPrizeResult>();

		// Null prizes are skipped, so the popup list can be shorter than tier.prizes.
		for (int count = tier.prizes.Count, i = 0; i < count; i++)
		{
			Prize prize = tier.prizes[i];
			if (prize == null)
			{
				continue;
			}

			BoxPrizeResult bpr = new BoxPrizeResult() { id = prize.TypeID, amount = prize.Count };
			list.Add(bpr);
		}

		System.Collections.Generic.Dictionary<string, object> dict = new System.Collections.Generic.Dictionary<string, object>();
		dict.Add("prizes", list);
		dict.Add("showClose", false);
		dict.Add("allowAd", false);

		UIMgr.Open("UIMysteryBoxFound", dict);

		// The tier is marked claimed after the popup opens and is saved at once.
		tier.SetClaimed();
		PlayerData.Save();

		GameUtilSGX.SetGroupActive(groupClaimed, true);
		GameUtilSGX.SetGroupActive(groupUnclaimed, false);

		Button btn = GetComponent<Button>();
		if (btn != null)
		{
			btn.interactable = false;
		}
	}
}
