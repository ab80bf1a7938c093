/*
 * Fill keeps the quest that OnSelect later reads, and GetLocEvent picks the task text template for
 * the quest's event.
 */
using UnityEngine;
using UnityEngine.UI;
using Torrobex.Game;
using System.Collections.Generic;

/// <summary>
/// One row of the quest list. A completed horoscope quest opens its horoscope when pressed and
/// counts as seen, as after a level win.
/// </summary>
public class UIQuestItem : MonoBehaviour {
	[SerializeField] private Image imageIcon;
	[SerializeField] private Text textTask;
	[SerializeField] private Text textReward;
	[SerializeField] private Text textProgress;

	private Quest quest;

	public void Fill(Quest q) {
		quest = q;
		imageIcon.sprite = q.GetIcon();
		// The event's localized template gets the target count as its single parameter.
		textTask.text = I2LocUtil.GetParam1(GetLocEvent(q.evt), q.evtTarget.ToString());
		textReward.text = q.GetLocReward();
		// Shows the raw counts: 2 of a target of 5 reads "2/5".
		textProgress.text = q.evtCount + "/" + q.evtTarget;
	}

	// called by button
	public void OnSelect() {
		// Fill must have run first, or quest is still null here.
		if(quest.reward != Quest.RewardType.Horoscope || !quest.IsComplete()) {
			return;
		}
		quest.SetIsSeen(true);
		AchievementsMgr.Report(Achievement.Event.ReadHoroscope, 1, AchievementsMgr.ReportType.Increment);

		Dictionary<string, object> payload = new Dictionary<string, object>();
		payload.Add("quest", quest);
		payload.Add("questHoroscope", quest);
		// The screen name is "UIHoroscope" joined to what UIHoroscope.GetType returns for the
		// reward type.
		UIMgr.Open("UIHoroscope" + UIHoroscope.GetType(quest.rewardType), payload);
	}

	static string GetLocEvent(QuestEvent evt) {
		LocConfig lc = LocConfig.Instance;
		switch(evt) {
			case QuestEvent.Win: return lc.questEventWin;
			case QuestEvent.Win3Stars: return lc.questEventWin3Stars;
			case QuestEvent.FMatch: return lc.questEventFMatch;
			case QuestEvent.FMatchShare: return lc.questEventFMatchShare;
			// Every event not matched above gets the horoscope-share text.
			default: return lc.questEventHoroShare;
		}
	}
}
