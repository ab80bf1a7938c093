/*
 * Shows the chunk's zone name and star progress on the fog overlay, and can open a named UI
 * screen.
 */
using UnityEngine;
using UnityEngine.UI;
using Game = Torrobex.Game;

public class MapChunkFogAnim : MonoBehaviour 
{
    [SerializeField]
    private Text textStars;
    [SerializeField]
    private Text textZoneName;

    public void SetZoneName(string locKey)
    {
        if(textZoneName != null)
        {
            textZoneName.text = I2LocUtil.Get(locKey);
        }
    }

    public void SetStars(int count, int total)
    {
    	if(textStars == null)
    		return;
    	// The count is clamped into the range 0 to total, so 12 stars against 10 needed shows
    	// "10/10" and a negative count shows 0.
    	count = Mathf.Clamp(count, 0, total);
    	textStars.text = string.Format("{0}/{1}", count, total);
    }

    public void OpenUI(string uiName)
    {
        Game.UIMgr.Open(uiName);
    }
}
