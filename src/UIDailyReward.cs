using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Torrobex.Game;

public class UIDailyReward : MonoBehaviour
{
    [SerializeField]
    private GameObject itemPrefab;

    private DailyLoginConfig.Reward currentReward = null;

    private List<UIDailyRewardItem> items = new List<UIDailyRewardItem>();

    private int currentDay = -1;
    
    ////// UI Handlers /////////////////////////

    public void OnButtonGet()
    {
        if (currentReward == null) {
            return;
        }
        // Params to the next UI, open it and wait.
        Dictionary<string, object> payload = new Dictionary<string, object>();
        // These keys make up the payload that UIMysteryBoxFound reads.
        payload.Add("type", currentReward.GetTypeID());
        payload.Add("count", currentReward.count);
        payload.Add("showClose", false);
        // Swrve NamedEvent - Tutorial - Daily 
        if (SwrveHelper.Instance != null && SwrveHelper.Instance.IsReady) { 
            SwrveHelper.Instance.NamedEventTriggerOnce("Tutorial.Daily");
        }
        // Open next ui, wait and close this.
        StartCoroutine(OpenAndWaitForUICR("UIMysteryBoxFound", payload));
    }
    
    ////// Lifecyle /////////////////////
    
    private void Start()
    {
        // Clear the new login flag.
        if (PlayerData.dailyLogin != null) {
            // The new-login flag is cleared as soon as the screen starts, so it is only seen once
            // per login.
            PlayerData.dailyLogin.IsNewLogin = false;
        }
        // Fill out  the panel.
        FillItems();
    }
    
    private void OnUIOpen()
    {
        // Initial state of items.
        SetItemStates();
    }

    ////// Aux /////////////////////

    private void FillItems()
    {
        if (itemPrefab == null) {
            return;
        }
        DailyLoginConfig config = DailyLoginConfig.Instance;
        if (config == null) {
            return;
        }
        if (config.rewards == null) {
            return;
        }
        // Read LoginCount here and set the "current" item accordingly.
        if (PlayerData.dailyLogin != null) {
            // LoginCount is 1-based and items are 0-based, e.g. a third login marks index 2; with
            // no login data it stays -1 and nothing is current.
            currentDay = PlayerData.dailyLogin.LoginCount - 1;
        }
        // Make them all.
        for (int i = 0; i < config.rewards.Length; i++) {
            // Find the reward obj in the list.
            DailyLoginConfig.Reward rew = config.rewards[i];
            if (rew == null) {
                continue;
            }
            // Instantiate the prefab item.
            GameObject obj = GameObject.Instantiate(itemPrefab);
            if (obj == null) { 
                continue;
            }
            // Clones take the prefab's parent and scale, so they sit beside the template, which is
            // then hidden.
            obj.transform.SetParent(itemPrefab.transform.parent);
            obj.transform.localScale = itemPrefab.transform.localScale;
            // Fill out the ui item and keep track of it.
            UIDailyRewardItem item = obj.GetComponent<UIDailyRewardItem>();
            if (item == null) { 
                continue;
            }
            // The day shown to the player is 1-based, e.g. index 0 shows day 1.
            item.Fill(rew, i + 1 /* day */);
            items.Add(item);

            // If the current day is reached, keep track of the reward.
            if (i == currentDay) {
                currentReward = rew;
            }
        }
        // Should not be visible.
        itemPrefab.gameObject.SetActive(false);
        LogSwrveEvent();
    }

    private void SetItemStates()
    {
        if (PlayerData.dailyLogin == null) {
            return;
        }

        // Go through the lot and update.
        for (int i = 0; i < items.Count; i++) {
            // Days before the current one show as unlocked, the current one plays its unlock, and
            // later days stay locked.
            if (i == currentDay) {
                items[i].SetCurrent();
            }
            else if (i < currentDay) {
                items[i].SetUnlocked();
            }
            else {
                items[i].SetLocked();
            }
        }
    }

    private void LogSwrveEvent()
    {
        if (currentReward == null) {
            return;
        }
        // Swrve NamedEvent - Daily.Login.Day.Product.Count
        string eventName = "Daily.Login." + (currentDay + 1);
        string productID = currentReward.type.ToString() + "." + currentReward.count;
        Dictionary<string, string> payload = new Dictionary<string, string>();
        GameUtilSGX.AddPayloadProgress(ref payload);
        payload.Add("reward", productID);
        if (SwrveHelper.Instance != null && SwrveHelper.Instance.IsReady) {
            SwrveHelper.Instance.NamedEvent(eventName, payload);
        }
    }
    
    private IEnumerator OpenAndWaitForUICR(string uiName, Dictionary<string, object> payload)
    {
        UIMgr.Open(uiName, payload);
        // Waiting one frame first gives the opened screen time to register as open before IsOpen
        // is polled.
        yield return null;
        while (UIMgr.IsOpen(uiName)) {
            yield return new WaitForSeconds(0.1f);
        }
        UIMgr.Close(name);
    }
}
