using UnityEngine;
using Torrobex.Game;
using System.Collections.Generic;

/// <summary>
/// The player's active quests with their progress. Filled again on each focus, so a horoscope
/// read from here has left the list once its screen closes.
/// </summary>
public class UIQuestList : MonoBehaviour {
	[SerializeField] private UIQuestItem questPrefab;

	private List<GameObject> questItems = new List<GameObject>();

	private void OnGainFocus() {
		foreach(GameObject go in questItems) {
			Destroy(go);
		}
		questItems.Clear();

		foreach(Quest q in QuestMgr.list) {
			if(!q.IsActive()) {
				continue;
			}
			GameObject go = GameObject.Instantiate(questPrefab.gameObject);
			questItems.Add(go);
			go.transform.SetParent(questPrefab.transform.parent);
			go.transform.localScale = Vector3.one;
			go.SetActive(true);
			go.GetComponent<UIQuestItem>().Fill(q);
		}
	}
}
