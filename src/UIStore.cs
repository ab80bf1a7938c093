using UnityEngine;
using UnityEngine.UI;
using Altitude;
using Torrobex.Game;
using UnityEngine.Purchasing;
using System.Collections.Generic;

#pragma warning disable 0414
#pragma warning disable 0162
#pragma warning disable 0108
#pragma warning disable 0114
#pragma warning disable 0168
#pragma warning disable 0219
#pragma warning disable 0618

/// <summary>
/// UIStore shops!!!
/// </summary>
public class UIStore : UITabbed {
	[SerializeField] private UIStoreItem	itemTemplate;
	[SerializeField] private Sprite 				iconGem;
	[SerializeField] private Sprite 				iconCoin;
	[SerializeField] private Button					lifeButton;
	[SerializeField] private Image					lifePlus;
	private string 	openSource;
	private	string	itemFocus		= string.Empty;
	private List<UIStoreItem> storeItems = new List<UIStoreItem>();
	//-----------------------------------------------

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start () {
		Populate();
		PlayerData.onChanged += OnDataChanged;
		// Populate runs again whenever IAP finishes initializing, so Real-cost rows can pick up
		// their IAPProduct data.
		IAPMgr.Instance.OnInitializeSuccess += Populate;
		OnDataChanged();
	}

	/// <summary>
	/// Populate this instance.
	/// </summary>
	public void Populate(){
		StoreConfig storeConfig	= StoreConfig.Instance;
		if(storeConfig == null) return;
		if(storeConfig.items == null) return;
		if(tabContentSet == null) return;
		if(itemTemplate == null) return;

		//Destroy items in each tab's vertical layout
		ResetTabContents();

		//Loop thru items inside config
		StoreConfig.Item[] items = storeConfig.items;
		// Items that are null or disabled produce no row. An item whose type matches no tab is
		// skipped with a warning.
		for(int i=0; i<items.Length; i++){
			//Sanity
			if(items[i] == null) continue;
			if(items[i].isEnabled == false) continue;


			//There should only be one tab to put item into
			TabContent tab = null;
			// There is no break here, so if several tabs share a contentType the last one wins.
			for(int j=0; j<tabContentSet.Length; j++){
				if(tabContentSet[j].contentType != items[i].type) continue;
				tab = tabContentSet[j];	//FOUND!
			}

			//Tab not found?
			if(tab == null){
				Log.Warning("UIStore: Tab " + items[i].type + " not found. Skipping.");
				continue;
			}



			//Instantiate and add to relevant VerticalLayoutGroup
			GameObject obj = GameObject.Instantiate(itemTemplate.gameObject);
			if(obj == null) continue;
		
			//Getting Item component fails?
			UIStoreItem uiSI = obj.GetComponent<UIStoreItem>();
			if(uiSI == null) continue;
			storeItems.Add(uiSI);

			uiSI.Init(items[i], iconGem, iconCoin, this);


			VerticalLayoutGroup vertGroup = tab.content.GetComponentInChildren<VerticalLayoutGroup>();
			if(vertGroup == null) continue;

			obj.transform.SetParent(vertGroup.transform, false);
			obj.SetActive(true);
		}

		//Has to scroll slightly AFTER instantiate because of the way VerticalLayoutGroup works
		Invoke("ScrollToItem", 0.1f);
	}

	/// <summary>
	/// Gets the name of the source UI. We save this for use in payload for swrve.
	/// </summary>
	/// <returns>The source UI name.</returns>
	public string GetSourceUIName(){
		return openSource;
	}

	/// <summary>
	/// Raises the UI opening event.
	/// </summary>
	protected void OnUIOpening(){
		Dictionary<string, object> data = null;
		if(uih != null)
			data = uih.GetPayload();

		if(data == null) return;

		//Check if no source - revert to UIStore
		if(data.ContainsKey("source"))
		if(data["source"] != null)
			openSource = (string)data["source"];

		// Gems is the default tab. The "tab" value is unboxed with (int), so it must be a boxed
		// int; a boxed enum or a long throws InvalidCastException.
		StoreConfig.Item.Type type = StoreConfig.Item.Type.Gems;
		if(data.ContainsKey("tab"))
		if(data["tab"] != null)
			type = (StoreConfig.Item.Type)(int)data["tab"];

		if(data.ContainsKey("id"))
		if(data["id"] != null)
			itemFocus = (string)data["id"];

		ActivateTab(type);

	}

	/// <summary>
	/// Raises the UI closing event.
	/// </summary>
	protected void OnUIClosing(){
		PlayerData.onChanged -= OnDataChanged;
		IAPMgr.Instance.OnInitializeSuccess -= Populate;
	}

	/// <summary>
	/// Destroys the store items in each tab's vertical layout, that is assumed to contain UIStoreItems.
	/// </summary>
	private void ResetTabContents(){
		int len = tabContentSet.Length;
		for(int i=0; i<len; i++){
			TabContent tab = tabContentSet[i];
			if(tab == null) continue;
			if(tab.content == null) continue;
			VerticalLayoutGroup vertGroup = tab.content.GetComponentInChildren<VerticalLayoutGroup>();
			if(vertGroup == null) continue;

			// Destroy is deferred to the end of the frame, so childCount stays constant and every
			// child is reached.
			for(int j=0; j<vertGroup.transform.childCount; j++){
				GameObject.Destroy(vertGroup.transform.GetChild(j).gameObject);
			}
		}
	}

	/// <summary>
	/// Raises the user profile change event.
	/// </summary>
	private void OnDataChanged(){
		//Sanity
		if(GlobalConfig.Instance == null) return;

		//Assume life button is locked if no life, else open it...
		int maxLife = GlobalConfig.Instance.maxLife;
		// Buying lives makes no sense at max, so the button is disabled and the plus hidden once
		// life >= maxLife.
		bool lifeFull = PlayerData.GetLife() >= maxLife;

		if(lifeButton != null)
			lifeButton.interactable = (lifeFull == false);
		if(lifePlus != null)
			lifePlus.gameObject.SetActive(lifeFull == false);
	}

	/// <summary>
	/// Sets Vertical Layout Group Y position based on this.itemFocus. Requires Vertical Layout Group!
	/// </summary>
	private void ScrollToItem(){
		string id = itemFocus;

		//Active
		ScrollRect scrollRect = GetActiveScrollRect();
		if(scrollRect == null) return;

		RectTransform scrollRT = scrollRect.GetComponent<RectTransform>();
		if(scrollRT == null) return;

		VerticalLayoutGroup vertGroup = scrollRect.GetComponentInChildren<VerticalLayoutGroup>();
		if(vertGroup == null) return;

		RectTransform contentRT = vertGroup.GetComponent<RectTransform>();
		if(contentRT == null) return;

		// An empty itemFocus returns null here, so no focus id means no scroll.
		RectTransform itemRT = GetItemRT(id);
		if(itemRT == null) return;


		// Example: item at local y -300, content 1300 high, viewport 500 high gives 1 - 300/800 =
		// 0.625, where 1 is the top.
		float lastOffsetY = itemRT.localPosition.y * -1;
		float contentHeight = contentRT.rect.height;
		float scrollHeight = scrollRT.rect.height;

		// Prevents division by zero when content and viewport are the same height.
		if(contentHeight - scrollHeight == 0) return;

		Vector2 pos = scrollRect.normalizedPosition;
		pos.y = 1 - ( lastOffsetY / (contentHeight - scrollHeight) );
		scrollRect.normalizedPosition = pos;
	}

	/// <summary>
	/// Gets the active scroll rect.
	/// </summary>
	/// <returns>The active scroll rect.</returns>
	private ScrollRect GetActiveScrollRect(){
		if(tabContentSet == null) return null;


		GameObject obj = null;

		int len = tabContentSet.Length;
		for(int i=0; i<len; i++){
			TabContent tabContent = tabContentSet[i];
			if(tabContent == null) continue;
			if(tabContent.tab == null) continue;
			// The first tab whose toggle is on is taken. The ScrollRect must sit on the content
			// object itself.
			if(tabContent.tab.isOn == false) continue;

			//FOUND!
			obj = tabContent.content;
			break;
		}

		if(obj == null) return null;


		return obj.GetComponent<ScrollRect>();
	}

	/// <summary>
	/// Gets the item RT.
	/// </summary>
	/// <returns>The item RT.</returns>
	/// <param name="itemID">Item I.</param>
	private RectTransform GetItemRT(string itemID){
		//Param sanity
		if(string.IsNullOrEmpty(itemID)) return null;

		//Self sanity
		if(storeItems == null) return null;
		
		int len = storeItems.Count;
		for(int i=0; i<len; i++){
			//Sanity
			UIStoreItem storeItem = storeItems[i];
			if(storeItem == null) continue;
			StoreConfig.Item item = storeItem.GetItemConfig();
			if(item == null) continue;

			//Good data?
			if(Util.StringCompare(itemID, item.id) != 0) continue; //NOT FOUND!

			//FOUND!
			return storeItem.GetComponent<RectTransform>();
		}//For

		return null;
	}


}//UIStore
