/*
 * Lists inbox messages from MessageMgr and rebuilds the list at Start and whenever MessageMgr
 * reports an update. Each rebuild destroys the previously spawned items, then spawns either one
 * empty-state item or one item per message. The prefab is chosen by message type and placed beside
 * its template, and UIMessage fills in the content.
 */
using UnityEngine;
using UnityEngine.UI;
using Altitude;
using Torrobex.Game;
using System;
using System.Collections.Generic;

public class UIInbox : MonoBehaviour {
	[SerializeField] private GameObject messagePrefab;
	[Tooltip("Displayed when there are 0 messages")]
	[SerializeField] private GameObject emptyMessagePrefab;
	[SerializeField] private GameObject welcomeMessagePrefab;
	[SerializeField] private GameObject moreGamesPrefab;
    
	private List<GameObject> messageItems = new List<GameObject>();
    
	private void Start() {
		GameUtilSGX.NamedEventWithProgress("Inbox.Open");
		
		MessageMgr.onMessagesUpdate += OnMessagesUpdate;

		FillMessages();
	}
	
	private void OnDestroy() {
		MessageMgr.onMessagesUpdate -= OnMessagesUpdate;
	}

	private void OnMessagesUpdate() {
		FillMessages();
	}

	/// <summary>
	/// Rebuilds only when the message list and both the regular and welcome templates exist.
	/// </summary>
	private void FillMessages() {
		if(MessageMgr.messages == null) {
			return;
		}
		if(messagePrefab == null) {
			return;
		}
		if(welcomeMessagePrefab == null) {
			return;
		}
		
		// The template is hidden so that only the clones, each activated explicitly, are visible.
		messagePrefab.SetActive(false);
		
		// cleanse
		foreach(GameObject go in messageItems) {
			if(go != null) {
				Destroy(go);
			}
		}
		
		messageItems.Clear();
		
		// With no messages and no empty prefab, nothing is spawned because the loop below runs
		// zero times.
		if(MessageMgr.messages.Count == 0 && emptyMessagePrefab != null) {
			GameObject go = GameObject.Instantiate(emptyMessagePrefab);
			if(go == null) {
				return;
			}
			messageItems.Add(go);
			go.transform.SetParent(emptyMessagePrefab.transform.parent);
			go.transform.localScale = Vector3.one;
			go.SetActive(true);
			return;
		}
		
		for(int i = 0; i < MessageMgr.messages.Count; i++) {
			Message m = MessageMgr.messages[i];
			if(m == null) {
				continue;
			}
			
			// spawn a prefab
			GameObject msgItemGo = null;
			// Generic messages use the welcome prefab, MoreGames uses its own prefab, and all
			// other types use the regular prefab; every clone is parented under messagePrefab's
			// parent.
			switch(m.type) {
				case Message.Type.Generic:
					msgItemGo = GameObject.Instantiate(welcomeMessagePrefab);
					break;
				case Message.Type.MoreGames:
					msgItemGo = GameObject.Instantiate(moreGamesPrefab);
					break;
				default:
					msgItemGo = GameObject.Instantiate(messagePrefab);
					break;
			}
			
			if(msgItemGo == null) {
				continue;
			}
			
			messageItems.Add(msgItemGo);
			
			// setup
			msgItemGo.transform.SetParent(messagePrefab.transform.parent);
			msgItemGo.transform.localScale = Vector3.one;
			msgItemGo.SetActive(true);
			
			// get component
			UIMessage msgItem = msgItemGo.GetComponent<UIMessage>();
			// An item without a UIMessage stays visible but is never filled.
			if(msgItem == null) {
				continue;
			}
			
			// fill it up
			msgItem.Fill(m);
		}
	}
}
