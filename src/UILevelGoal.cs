/*
 * Shows the goal toast for the current level and closes itself after a delay. Start hides every
 * child of PanelBase not listed in dontHide. It then activates firstLevelToast when the layout
 * asks for it and one is assigned, or otherwise the child named after the layout's level type.
 * Finally it starts the timed close.
 */
using UnityEngine;
using System.Collections;
using Torrobex.Game;

public class UILevelGoal : MonoBehaviour {

    [SerializeField]
    public GameObject[] dontHide;

    [Tooltip("Place this in the same hierarchy as the others to be deactivated properly")]
    [Header("First Level Toast")]
    [SerializeField]
    private GameObject firstLevelToast;

    [SerializeField]
    public float secsToAutoClose = 2f;

    // Use this for initialization
    void Start () {

        LayoutConfig config = GameUtilSGX.GetLayoutConfig();
        if (config == null)
        {
            return;
        }

        GameObject panelBase = Util.Find(gameObject, "PanelBase");
        if(panelBase == null){
			return;	
		}
		
		foreach (Transform child in panelBase.transform){
			bool dontHideThis = false;
			foreach(GameObject gb in dontHide){
				if (child.gameObject == gb)
				{
					dontHideThis = true;
					break;
				}
			}
			
			if (dontHideThis)
				continue;
			
			child.gameObject.SetActive(false);
		}

        string levelGoalObjName = config.levelType.ToString();
		GameObject goalToShow = null;
        if (!config.useFirstLevelToast || firstLevelToast == null) 
        {
			goalToShow = Util.Find(gameObject, levelGoalObjName);
			if(goalToShow == null){
				return;	
			}
		}
        else
        {
			goalToShow = firstLevelToast;
			Log.Debug("First level toast is overriden to "+firstLevelToast.name);
		}

        goalToShow.SetActive(true);

        // The coroutine is started by name, so renaming WaitAutoCloseCR stops the auto-close; any
        // early return above leaves the panel open.
        StartCoroutine("WaitAutoCloseCR");
	}

    private IEnumerator WaitAutoCloseCR()
    {
        yield return new WaitForSeconds(secsToAutoClose);

        // Closes through UIMgr by this object's name.
        UIMgr.Close(gameObject.name);
    }

}
