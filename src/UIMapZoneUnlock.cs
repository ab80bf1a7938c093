/*
 * Shows the unlock screen of a zone and grants its reward. OnUIOpening reads the chunk from the
 * UIHelper payload, fills the title, subtitle, gem amount and gate decal, and plays the unlock
 * sound. Accepting reports the achievement, adds gems, marks the chunk in the inventory, advances
 * the level, saves and refreshes the map.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Torrobex.Game;

public class UIMapZoneUnlock : MonoBehaviour
{
    [SerializeField]
    Text title;

    [SerializeField]
    Text subtitle;

    [SerializeField]
    Text rewardAmt;

    [SerializeField]
    Image decal;

    [SerializeField]
    AudioClip sfxUnlock;

    MapChunk chunk;
    
    void OnUIOpening()
    {
        CheckForPayload ();
        // The sound plays whether or not a chunk was found in the payload.
        AudioMgrSGX.Instance.PlaySFX(sfxUnlock);
    }

    void CheckForPayload()
    {
        UIHelper helper = GetComponent<UIHelper>();
        if (helper == null)
        {
            return;
        }

        Dictionary<string, object> payload = helper.GetPayload();
        if (payload == null)
        {
            return;
        }

        if (!payload.ContainsKey("chunk"))
        {
            return;
        }

        chunk = (MapChunk)payload ["chunk"];
        // The UI is filled only when the payload has a chunk; otherwise the texts keep their
        // values.
        FillUI ();
    }

    void FillUI()
    {
        if (chunk == null)
            return;

        string strTitle = I2LocUtil.Get(chunk.zoneName);

        if (title != null)
            title.text = strTitle;

        if (subtitle != null)
            subtitle.text = I2LocUtil.Get(chunk.zoneSubtitle);

        if (rewardAmt != null)
            rewardAmt.text = chunk.GetGemRewardValue().ToString();

        if (decal != null && chunk.GetGateSprite() != null)
            decal.sprite = chunk.GetGateSprite();
    }

    public void OnButtonAccept()
    {
        if (chunk == null)
            return;

        // Report achievement
        AchievementsMgr.Report(
            chunk.GetOnClearAchievementEventReport(), 
            1, 
            AchievementsMgr.ReportType.Increment
        );

        PlayerData.inventory.Inc("GEM", chunk.GetGemRewardValue());
        // The inventory key here is the chunk name as it stands.
        PlayerData.inventory.Set(chunk.name, 1);
        PlayerData.levelProgress.Current++;
        // Data is saved before the map is refreshed and this screen is closed.
        PlayerData.Save();
        GSMap.Instance.RefreshLevels (true);
        UIMgr.Close (name);
    }

    public void OnUIClose()
    {
    }
}
