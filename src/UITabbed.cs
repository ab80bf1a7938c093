using UnityEngine;
using UnityEngine.UI;
using Torrobex.Game;

/// <summary>
/// A screen with one toggle per content type; the toggled-on tab is the active one.
/// </summary>
public class UITabbed : MonoBehaviour
{
    [System.Serializable]
    public class TabContent
    {
        public Toggle tab;
        public GameObject content;
        public StoreConfig.Item.Type contentType;
    }

    [SerializeField] protected TabContent[] tabContentSet;
    protected UIHelper uih;

    protected void Awake()
    {
        uih = GetComponent<UIHelper>();
    }

    public void ActivateTab(StoreConfig.Item.Type type)
    {
        if (tabContentSet == null)
            return;
        foreach (TabContent tc in tabContentSet)
        {
            if (tc != null && tc.tab != null)
                tc.tab.isOn = tc.contentType == type;
        }
    }
}
