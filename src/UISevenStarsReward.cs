/*
 * Reward list popup. It builds one goal row per prize tier, reusing the template for the first
 * tier and cloning it under goalsParent for the rest.
 */
using System;
using UnityEngine;

public class UISevenStarsReward : MonoBehaviour
{
	[SerializeField]
	private RectTransform goalsParent = null;
	[SerializeField]
	private GameObject goalsPrefab = null;

	private void Start()
	{
		FillGoals();
	}

	private void FillGoals()
	{
		if (goalsParent == null)
		{
			return;
		}

		if (goalsPrefab == null)
		{
			return;
		}

		DungeonConfig dc = DungeonConfig.Instance;
		if (dc == null)
		{
			return;
		}

		// RefreshPrizeTier is not called here, so the rows show the tiers as currently stored.
		for (int count = dc.prizeTier.Count, i = 0; i < count; i++)
		{
			UISevenStarsGoal goal = null;
			if (i == 0)
			{
				goal = goalsPrefab.GetComponent<UISevenStarsGoal>();
			}
			else
			{
				GameObject go = Instantiate(goalsPrefab);
				go.transform.SetParent(goalsParent);
				go.transform.ResetLocal();
				goal = go.GetComponent<UISevenStarsGoal>();
			}

			if (goal == null)
			{
				continue;
			}

			goal.Fill(dc.prizeTier[i]);
		}
	}
}
