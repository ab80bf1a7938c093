/*
 * Lists Facebook friends whose Flight data carries a non-empty sign. Start subscribes
 * PopulateFriendsList to FlightHelper.onFriendSignsUpdate, which OnDestroy removes, and calls
 * Init. Init fills the list at once if the sign query is done. Otherwise it shows the wait
 * indicator and, when no query is running, starts RetryCR to poll each second. The populated flag
 * limits building to once per Init; refresh clears it, removes old rows and queries again. Picking
 * a row closes this window, with the friend already stored by UIFriendItem.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Altitude;
using Torrobex.Game;
using Flight;

public class UIFriendSelect : MonoBehaviour {
	
	[SerializeField] private UIFriendItem 				friendPrefab;
	[SerializeField] private GameObject					pleaseWait;

	[SerializeField] private GameObject					panelNormal;
	[SerializeField] private GameObject					panelNoFriends;

	[SerializeField] private Button				refreshBtn;

	private List<GameObject> friendList = new List<GameObject>();
	private bool				populated;

	private void Awake() {
		if (friendPrefab != null) {
			friendPrefab.gameObject.SetActive(false);
		}
		if (pleaseWait != null) {
			pleaseWait.SetActive(false);
		}

		if (refreshBtn != null) {
			refreshBtn.interactable = false;
		}
	}

	// Use this for initialization
	void Start () {
		GameUtilSGX.NamedEventWithProgress("FB.Match.Select");

		FlightHelper.onFriendSignsUpdate += PopulateFriendsList;
		Init();
	}

	private void Init(bool doRefresh = false) {
		bool inProgress = FlightHelper.QueryFriendSigns(doRefresh);
		// When no query is started, the list is marked populated without rows, so update events
		// are ignored until a refresh.
		if (! inProgress) {
			populated = true;
			return;
		}

		if (FlightHelper.queryFriendSignsDone) {
			PopulateFriendsList();
		} else {
			// show please wait
			if (pleaseWait != null) {
				pleaseWait.SetActive(true);
			}

			if (refreshBtn != null) {
				refreshBtn.interactable = false;
			}

			// On a refresh, the old rows are removed while the new query runs.
			if (doRefresh) {
				DestroyFriendList();
			}

			// query in progress
			if (! FlightHelper.queryFriendSignsInProgress) {
				// launch retry if query not in progress
				StartCoroutine("RetryCR");
			}
		}
	}

	private void DestroyFriendList() {
		if (friendPrefab == null) {
			return;
		}
		// Rows are all siblings of the hidden template under its parent; the template itself is
		// kept for cloning.
		Transform parent = friendPrefab.transform.parent;
		friendList = new List<GameObject>();
		for (int i = 0; i < parent.childCount; i++) {
			if (parent.GetChild(i).gameObject != friendPrefab.gameObject) {
				friendList.Add(parent.GetChild(i).gameObject);
			}
		}
		foreach (GameObject f in friendList) {
			Destroy(f);
		}
	}

	private IEnumerator RetryCR() {
		yield return new WaitForSeconds(1);
		// Polls every second until the query is done, keeping refresh disabled, then enables it.
		while (! FlightHelper.queryFriendSignsDone) {
			FlightHelper.QueryFriendSigns();
			if (refreshBtn != null && refreshBtn.interactable) {
				refreshBtn.interactable = false;
			}
			yield return new WaitForSeconds(1);
		}
		if (refreshBtn != null) {
			refreshBtn.interactable = true;
		}
	}

	void OnDestroy() {
		FlightHelper.onFriendSignsUpdate -= PopulateFriendsList;
	}

	private void PopulateFriendsList() {
		// Stops repeat update events from adding the same rows twice.
		if (populated) {
			return;
		}

		if (friendPrefab == null) {
			return;
		}
		if (FBHelper.friends == null) {
			return;
		}

		int count = 0;

		if (friendList == null) {
			friendList = new List<GameObject>();
		}

		// go through the entire list to find friends that have populated flight sign for this game
		// -> no sign is available otherwise
		foreach (FBHelper.User u in FBHelper.friends) {
			if (u == null) {
				continue;
			}
			if (u.customData == null) {
				continue;
			}
			if (! u.customData.ContainsKey("sign")) {
				continue;
			}

			string sign = u.customData["sign"].ToString();
			if (string.IsNullOrEmpty(sign)) {
				continue;
			}

			// The row is added and shown before the component check, but count only includes rows
			// that were filled.
			GameObject go = GameObject.Instantiate(friendPrefab.gameObject);
			go.transform.SetParent(friendPrefab.transform.parent);
			go.transform.ResetLocal();
			go.SetActive(true);
			friendList.Add(go);

			UIFriendItem item = go.GetComponent<UIFriendItem>();
			if (item == null) {
				continue;
			}
			item.Fill(u, OnSelect);
			count++;
		}

		Log.Debug("found {0} people", count);

		// hide please wait
		if (pleaseWait != null) {
			pleaseWait.SetActive(false);
		}
		populated = true;

		// enable/disable desired panel
		if (panelNormal != null) {
			// count decides which panel shows: 0 shows the no-friends panel, 1 or more shows the
			// list.
			panelNormal.SetActive(count > 0);
		}

		if (panelNoFriends != null) {
			panelNoFriends.SetActive(count <= 0);
		}

		if (refreshBtn != null) {
			refreshBtn.interactable = true;
		}
	}

	private void OnSelect(FBHelper.User user) {
		GameUtilSGX.NamedEventWithProgress("FB.Match.Select.OK");

		UIMgr.Close(this.name);
	}

	// called by button component to invite friends
	public void OnButtonInvite() {
		GameUtilSGX.NamedEventWithProgress("FB.Match.Invite");
		SocialUtil.FBInviteFriends();
	}

	// called by refresh button
	public void OnRefreshBtn() {
		// Clearing the flag lets the next update, or an immediate build, fill the list again.
		populated = false;
		Init(true);
	}
}
