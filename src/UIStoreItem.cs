using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Altitude;
using Torrobex.Game;
using UnityEngine.Purchasing;

#pragma warning disable 0414
#pragma warning disable 0162
#pragma warning disable 0108
#pragma warning disable 0114
#pragma warning disable 0168
#pragma warning disable 0219
#pragma warning disable 0618

/// <summary>
/// Add this to an 'Item' Game Object in UIStore.
/// Make sure Item Game Object contains children 'TitleText', 'AmtText', 'Icon', 'SubmitButton'
/// </summary>
public class UIStoreItem : MonoBehaviour {

	[Header("Main Components")]
	[SerializeField] private GameObject titleTextObj;
	[SerializeField] private GameObject subtitleTextObj;
	[SerializeField] private GameObject amtTextObj;
	[SerializeField] private GameObject iconObj;
	[SerializeField] private GameObject	buyBtnObjSet;
	[SerializeField] private GameObject	unlockBtnObjSet;

	[Header("IAP Custom Data")]
	[Tooltip("If this is found in IAPProduct violatorSpritePath, item will activate violator accordingly")]
	[SerializeField] private string mostPopularKeyword 	= "mostPopular";
	[Tooltip("If this is found in IAPProduct violatorSpritePath, item will activate violator accordingly")]
	[SerializeField] private string bestValueKeyword 		= "bestValue";
	[Tooltip("The key used for percent more gems obj")]
	[SerializeField] [Space(8f)] private string percentMoreGemsKeyword = "percentMore";

	[Header("Promo Components")]
	[SerializeField] private GameObject mostPopularObj;
	[SerializeField] private GameObject bestValueObj;
	[SerializeField] private GameObject percentMoreGemsObj;
	[SerializeField] [I2Term] private string percentMoreGemsLoc;

	[Header("SFX")]
	[SerializeField] private InfoClip 	sfxBuySuccess;
	[SerializeField] private InfoClip 	sfxBuyFail;


	//object data
	private StoreConfig.Item 	item;
	private Text 						titleText;
	private Text						subtitleText;
	private Text						amtText;
	private Image						icon;
	private UIStore 				  	storeRef;

	//IAP storage
	private IAPProduct 		iapProduct;
	//must store iap quantity separately because of the earlyUnlock feature
	//also there's no way to assign iapQuantity into item.value
	private int 					iapQuantity;
	//-------------------------------------------------------------

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start(){
		// Every row subscribes to the IAP events, so the handlers must filter by product id.
		IAPMgr.Instance.PurchaseSuccess += OnPurchaseSuccess;
		IAPMgr.Instance.PurchaseFailed	+= OnPurchaseFailed;
	}

	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	void OnDestroy(){
		// Populate destroys rows, so each row unsubscribes here and a destroyed row stops
		// receiving purchase callbacks.
		IAPMgr.Instance.PurchaseSuccess -= OnPurchaseSuccess;
		IAPMgr.Instance.PurchaseFailed	-= OnPurchaseFailed;
	}

	/// <summary>
	/// Inits item.
	/// </summary>
	/// <param name="item">Item.</param>
	/// <param name="iconGem">Icon gem.</param>
	/// <param name="iconCoin">Icon coin.</param>
	/// <param name="storeRef">Store reference.</param>
	public void Init(StoreConfig.Item item, Sprite iconGem=null, Sprite iconCoin=null, UIStore storeRef=null){
		//Sanity
		if(item == null) return;
		//Get all item components
		if(GetItemComponents() == false) return;
		//Cache storeRef if any
		if(storeRef != null && this.storeRef == null)
			this.storeRef = storeRef;


		//Components check
		if(titleText == null ||
			subtitleText == null ||
			amtText == null ||
			icon == null ||
			buyBtnObjSet == null ||
			unlockBtnObjSet == null  ){

			Log.Warning("UIStoreItem: Item " + gameObject.name + " did not get children properly. Pls check.");
			return;
		}

		//Reset Promo objects
		if(bestValueObj != null)
			bestValueObj.SetActive(false);
		if(mostPopularObj != null)
			mostPopularObj.SetActive(false);
		if(percentMoreGemsObj != null)
			percentMoreGemsObj.SetActive(false);

		//Assign data
		this.item = item;
		titleText.text	= I2LocUtil.Get(item.locName);
		subtitleText.text = I2LocUtil.GetParam(item.locDesc, item.value.ToString());
		
		//Gems and coins get to display + amount, others display as 'x' + amount
		int amount = PlayerData.HasInInventory(item.id);
		if(item.type == StoreConfig.Item.Type.Gems || item.type == StoreConfig.Item.Type.Coins) amtText.text = item.value.ToString();
		else amtText.text = "x" + amount;

		//Assign icon
		icon.sprite = item.icon;

		//Check if from IAP
		if(item.costType == StoreConfig.Item.CostType.Real && IAPMgr.Instance != null){
			foreach(IAPProduct product in IAPMgr.Instance.products){
				if(Util.StringCompare(product.id, item.id) != 0) continue;

				//FOUND!
				iapProduct = product;

				//We need to modify the IAPItem to reflect the quantity
				iapQuantity = 0;
				// The gem amount comes from the "GEM" key of the product payload and stays 0 if
				// the key is absent. The (int) cast only accepts a boxed int.
				IDictionary dict = (IDictionary)Json.Deserialize(product.payload);
				if(dict != null){
					string key = "GEM";
					if(dict.Contains(key))
						iapQuantity = (int)dict[key];
				}

				//Use IAPProduct's title, desc and price
				titleText.text	= I2LocUtil.Get(iapProduct.locTitle);
				subtitleText.text = I2LocUtil.GetParam(iapProduct.locDesc, iapQuantity.ToString());
				amtText.text 	= iapQuantity.ToString();

				//Extra promo content parse from violatorImagePath
				string path = iapProduct.violatorSpritePath;
				// Badges appear only on an exact match with the keyword. Both objects must be
				// assigned, or neither badge is touched.
				if(mostPopularObj != null && bestValueObj != null){
					mostPopularObj.SetActive(string.IsNullOrEmpty(path) == false && path == this.mostPopularKeyword);
					bestValueObj.SetActive(string.IsNullOrEmpty(path) == false && path == this.bestValueKeyword);
				}
				//---------


				//Extra promo content parse from customData
				string data = iapProduct.customData;
				if(string.IsNullOrEmpty(data) == false){
					//To Json
					IDictionary dataDict = (IDictionary)Json.Deserialize(data);

					//Percent more gems
					if(percentMoreGemsObj != null && dataDict.Contains(percentMoreGemsKeyword)){
						Text text = percentMoreGemsObj.GetComponent<Text>();
						if(text != null){
							text.text 	= I2LocUtil.GetParam(percentMoreGemsLoc, dataDict[percentMoreGemsKeyword].ToString());
							percentMoreGemsObj.SetActive(true);
						}
					}


				}//If


				// Only the first product with a matching id is used.
				break; //Exit foreach
			}//Foreach
		}//If


		//Check for unlock requirement. Unlock object always takes priority
		if(PlayerData.levelProgress.Reached >= item.levelUnlock ||
			 PlayerData.HasInInventory("EARLY_UNLOCK_" + item.id) > 0){
			
			//Unlocked, Display regular smile buy button

			//Accessing children for code business
			Text 				costText		= buyBtnObjSet.GetComponentInChildren<Text>(true);	//also while hidden (early unlock refresh)
			Image 		costIcon			= null;
			Transform costIconTransform= buyBtnObjSet.transform.FindChild("Image");
			if (costIconTransform != null) {
				costIcon = costIconTransform.GetComponent<Image>();
			}

			//Components check
			if(costText == null ||
				costIcon == null){
				return;
			}

			//Assign text and correct icon, Gem by default
			costText.text = item.cost.ToString();
			costIcon.gameObject.SetActive(true);	//re-enabling broken, we disable this if icon not found

			if(item.costType == StoreConfig.Item.CostType.Coins && iconCoin != null){
				costIcon.sprite = iconCoin;
			}else if(item.costType == StoreConfig.Item.CostType.Gems && iconGem != null){
				costIcon.sprite = iconGem;
			}else{
				//If neither icon is found and cost is not REAL CASH, disable image
				costIcon.gameObject.SetActive(false);

				//IF item has IAPProduct, cost text must be set to real cash price
				if(iapProduct != null){
					// Without a matched IAPProduct the text keeps item.cost.
					costText.text 		= iapProduct.locPrice;
				}
			}


			//child handled

			buyBtnObjSet.SetActive(true);
			unlockBtnObjSet.SetActive(false);
		//Display early unlock (locked) state of item
		}else if(item.isEarlyUnlockable == true){
		
			//Locked, Display smile unlock button

			//Find objects inside unlockBt
			Transform unlockBtnTransform		= unlockBtnObjSet.transform.FindChild("UnlockableButton");
			Transform lockedIconTransform 	= unlockBtnObjSet.transform.FindChild("LockedLabel");

			GameObject obj 	= null;
			GameObject 	objLocked	= null;

			if(unlockBtnTransform != null) obj 	= unlockBtnTransform.gameObject;
			if(lockedIconTransform != null) objLocked 	= lockedIconTransform.gameObject;

			//Accessing child texts for code business (unlockBtnObjSet's child is unlockBtnObjSet which contains unlockText)
			Transform 	unlockTransform 					= obj.transform.FindChild("Text");
			Transform 	costIconTransform					= obj.transform.FindChild("Image"); //To find the ICON
			Text 				earlyUnlockText						= null;
			Image 		earlyUnlockCostIcon 			= null;

			if (unlockTransform != null) {
				earlyUnlockText = unlockTransform.GetComponent<Text>();
			}
			if (costIconTransform != null) {
				earlyUnlockCostIcon = costIconTransform.GetComponent<Image>();
			}

			//Assign,prev prev var
			if(earlyUnlockText != null){
				earlyUnlockText.text 		= item.earlyUnlockCost.ToString();
			}

			//IAP skip
			if(earlyUnlockCostIcon != null){
				if(item.earlyUnlockCostType == StoreConfig.Item.CostType.Gems && iconGem != null){
					earlyUnlockCostIcon.sprite = iconGem;
				}else if(item.earlyUnlockCostType == StoreConfig.Item.CostType.Coins && iconCoin != null){
					earlyUnlockCostIcon.sprite = iconCoin;
				}else{
					//Just set to null (nothing)
					earlyUnlockCostIcon.sprite = null;
				}
			}


			//child handled

			obj.SetActive(true);
			objLocked.SetActive(false);
			buyBtnObjSet.SetActive(false);
			unlockBtnObjSet.SetActive(true);

		}else{
			//Locked, item cannot be bough early and must be unlocked via levelling

			//Find objects inside unlockBt
			Transform unlockBtnTransform 			= unlockBtnObjSet.transform.FindChild("UnlockableButton");
			Transform lockedTransform 				= unlockBtnObjSet.transform.FindChild("LockedLabel");

			GameObject 	unlockBtnObj 				= null;
			GameObject 	lockedObj 					= null;

			if(unlockBtnTransform != null) unlockBtnObj 	= unlockBtnTransform.gameObject;
			if(lockedTransform != null) lockedObj 	= lockedTransform.gameObject;
						
			//Accessing child texts for code business (unlockBtnObjSet's child is unlockBtnObjSet which contains unlockText)
			Transform unlockTransform 					= lockedTransform.FindChild("Text");
			Text 			earlyUnlockText						= null;
			if (unlockTransform != null) earlyUnlockText = unlockTransform.GetComponent<Text>();

			//Assign,prev prev var
			if(earlyUnlockText != null){
				//Text and icon
				earlyUnlockText.text = I2LocUtil.GetParam1(LocConfig.Instance.storeUnlocksAtPreText, item.levelUnlock.ToString());
			}

			//child handled

			if(unlockBtnObj != null) unlockBtnObj.SetActive(false);
			if(lockedObj != null) lockedObj.SetActive(true);
			buyBtnObjSet.SetActive(false);
			unlockBtnObjSet.SetActive(true);
		}

	}


	/// <summary>
	/// Gets the item config.
	/// </summary>
	/// <returns>The item config.</returns>
	public StoreConfig.Item GetItemConfig(){
		return item;
	}
	//-------------------------------------------------------------


	#region BUY_LOGIC
	//-------------------------------------------------------------
	//BUY FUNCTIONS
	//-------------------------------------------------------------

	/// <summary>
	/// Raises the early unlock event.
	/// </summary>
	public void OnEarlyUnlock(){
		OnBuy(item.earlyUnlockCostType, (float)item.earlyUnlockCost, "EARLY_UNLOCK_" + item.id);
		//We need to trigger refresh for earlyUnlock
		Init(item, IconConfig.Instance.iconGem, IconConfig.Instance.iconCoin);
	}

	/// <summary>
	/// Raises the buy event.
	/// </summary>
	public void OnBuy(){
		OnBuy(item.costType, item.cost, item.id);
	}

	/// <summary>
	/// Attempt to buy an item
	/// </summary>
	/// <param name="costType">Cost type.</param>
	/// <param name="cost">Cost.</param>
	/// <param name="id">ID.</param>
	public void OnBuy(StoreConfig.Item.CostType costType, float cost, string id){
		//Sanity
		if(item == null) return;
		if(string.IsNullOrEmpty(id)) return;

		//See if has enough currency
		int     currency        		= 0;
		string 	currencyId 				= null;

		// Coins and Gems read the balance. Real hands off to IAPMgr and returns; gems are granted
		// later in OnPurchaseSuccess, not here.
		switch(costType){
		case StoreConfig.Item.CostType.Coins:
			currency = PlayerData.inventory.Get("COIN");
			currencyId 	= "COIN";
			break;
		case StoreConfig.Item.CostType.Gems:
			currency = PlayerData.inventory.Get("GEM");
			currencyId 	= "GEM";
			break;
		case StoreConfig.Item.CostType.Real:	//Most likely IAP
			currencyId = "REAL";
			currency = int.MaxValue;

			//BEGIN IAP
			//Validate correct iapProd is selected...
			if(iapProduct != null) IAPMgr.Instance.InitiatePurchase(iapProduct.id);
			return;
		}

		//If not enough gems, Direct to IAP
		if(currency < cost){
			Log.Debug("Failed to buy " + item.id + "; not enough " + costType);

			//Play failure sound
			if(sfxBuyFail != null) AudioMgrSGX.Instance.PlaySFX(sfxBuyFail);

			//If cat is empty; 
			if(storeRef == null) return;

			StoreConfig.Item.Type tab = StoreConfig.Item.Type.Coins;
			//Is gems, switch to the right tab
			if(costType == StoreConfig.Item.CostType.Gems){
				tab = StoreConfig.Item.Type.Gems;
			//Is coin
			}else if(costType == StoreConfig.Item.CostType.Coins){
				tab = StoreConfig.Item.Type.Coins;
			}

			storeRef.ActivateTab(tab);
		}else{
			//Enough currency, Open UIBoostPurchase to confirm purchase

			//Prepare payload
			Dictionary<string, object> data = new Dictionary<string, object>();
			// UIBoostPurchase gets the id and this row as "source". Confirmation comes back
			// through OnBuyBoostYes with the same id in param.type.
			data.Add("type", 		id);
			data.Add("source",	this);
			UIMgr.Open("UIBoostPurchase", data);
		}

		if(storeRef == null){
			Log.Debug("Unable to report custom Swrve purchase event.");
			return;
		}

	}

	/// <summary>
	/// Raises the buy boost yes event. Called once player confirms gem purchase
	/// </summary>
	/// <param name="param">Param.</param>
	public void OnBuyBoostYes(BuyBoostParam param){
		//Early unlock comes back with its own id (OnEarlyUnlock) and pays the early unlock cost
		bool early = param.type != item.id;
		StoreConfig.Item.CostType costType = early ? item.earlyUnlockCostType : item.costType;

		//Pay, receive what the item gives, Swrve
		ConfirmBuy(costType, early ? item.earlyUnlockCost : item.cost, param.type, costType == StoreConfig.Item.CostType.Coins ? "COIN" : "GEM");
		// The last argument is false because ConfirmBuy already reported the purchase through
		// SwrveHelper.Purchase.
		GameUtilSGX.BuyItemEvent(param.type, name, param.quantity, false);	//ConfirmBuy sent the Swrve purchase

		//Refresh
		Init(this.item, IconConfig.Instance.iconGem, IconConfig.Instance.iconCoin);
	}
	//-------------------------------------------------------------


	/// <summary>
	/// Confirm buy and effect changes to data
	/// </summary>
	/// <param name="costType">Cost type.</param>
	/// <param name="cost">Cost.</param>
	/// <param name="id">ID.</param>
	/// <param name="currencyId">Currency ID.</param>
	private void ConfirmBuy(StoreConfig.Item.CostType costType, float cost, string id, string currencyId){
		//Sound
		if(sfxBuySuccess != null) AudioMgrSGX.Instance.PlaySFX(sfxBuySuccess);

		//Adding item to inventory
		if(item.type == StoreConfig.Item.Type.Gems){
			PlayerData.inventory.Inc("GEM", item.value);
			PlayerData.gemsLifetime.Increment(item.value);
			//Swrve. Didn't do at IAP bcoz IAP cant get value of gems available
			SwrveHelper.Instance.gemsCollected += item.value;
		}else if(item.type == StoreConfig.Item.Type.Coins){
			PlayerData.inventory.Inc("COIN", item.value);
			PlayerData.coinsLifetime.Increment(item.value);
		}else{
			PlayerData.AddItem(id, 1);
		}


		//Removing currency used to pay
		if(costType != StoreConfig.Item.CostType.Real){
			// The cast truncates toward zero: a cost of 12.7 removes 12.
			PlayerData.inventory.Inc(currencyId, (int)-cost);
			//Consider it gem/coin spent, if costtype is real then this part is skipped, since should be handled by IAPMgr
			switch(currencyId){
			case "COIN":
				PlayerData.coinsSpent.Increment((int)cost);
				break;
			case "GEM":
				PlayerData.gemsSpent.Increment((int)cost);

				//Swrve. Didn't do at IAP bcoz IAP cant get value of gems available
				SwrveHelper.Instance.gemsPurchases++;
				SwrveHelper.Instance.gemsSpent += (int)cost;

				break;
			}

			//Swrve
			SwrveHelper swrveHelper = SwrveHelper.Instance;
			// This reports item.id, not the id paid for, so an early unlock is reported under the
			// item's own id.
			if(swrveHelper != null) swrveHelper.Purchase(item.id, currencyId, (int)cost, 1);
		}//If
	}

	/// <summary>
	/// Gets the item components.
	/// </summary>
	/// <returns><c>true</c>, if item components was gotten, <c>false</c> otherwise.</returns>
	private bool GetItemComponents(){
		//Find components using old hardcoding method
		Transform titleTransform 	= this.transform.FindChild("TitleText");
		Transform subtitleTransform = this.transform.FindChild("SubtitleText");
		Transform amtTransform 		= this.transform.FindChild("AmtText");
		Transform iconTransform		= this.transform.FindChild("Icon");
		Transform buyTransform		= this.transform.FindChild("BuyButton");
		Transform lockedTransform	= this.transform.FindChild("LockedSet");

		//Overwrite with direct reference if any
		if(titleTextObj != null) titleTransform 		= titleTextObj.transform;
		if(subtitleTextObj != null) subtitleTransform 	= subtitleTextObj.transform;
		if(amtTextObj != null) amtTransform 				= amtTextObj.transform;
		if(iconObj != null) iconTransform 					= iconObj.transform;
		if(buyBtnObjSet != null) buyTransform 			= buyBtnObjSet.transform;
		if(unlockBtnObjSet != null) lockedTransform 		= unlockBtnObjSet.transform;

		//Get components
		if(titleTransform != null) titleText 				= titleTransform.GetComponent<Text>();
		if(subtitleTransform != null) subtitleText 	= subtitleTransform.GetComponent<Text>();
		if(amtTransform != null) amtText 						= amtTransform.GetComponent<Text>();
		if(iconTransform != null) icon 							= iconTransform.GetComponent<Image>();
		if(buyTransform != null) buyBtnObjSet 					= buyTransform.gameObject;
		if(lockedTransform != null) unlockBtnObjSet		= lockedTransform.gameObject;


		//Components check
		if(titleText == null ||
			subtitleText == null ||
			amtText == null ||
			icon == null ||
			buyBtnObjSet == null ||
			unlockBtnObjSet == null  ){

			Log.Warning("UIStoreItem:GetItemComponents: Item " + gameObject.name + " did not get children properly. Pls check.");
			return false;
		}

		return true;
	}//GetItemComponents

	/// <summary>
	/// Sends a custom Swrve Event representing the purchase on store
	/// </summary>
	void SendPurchaseEvent(PurchaseEventArgs IAPArgs = null){

		//Data check
		if(storeRef == null || item == null){
			Log.Warning("Aborting sending of custom purchase event");
			return;
		}

		//Payload goes to swrve
		Dictionary<string, string> payload = new Dictionary<string, string>();
		payload.Add("source", storeRef.GetSourceUIName());
		GameUtilSGX.AddPayloadProgress2(ref payload);
		GameUtilSGX.AddPayloadProgressDungeon(ref payload);

		string costStr	= null;
		string currency	= null;
		if(IAPArgs != null && IAPArgs.purchasedProduct != null && IAPArgs.purchasedProduct.metadata != null){
			costStr 		= IAPArgs.purchasedProduct.metadata.localizedPrice.ToString();
			currency 		= IAPArgs.purchasedProduct.metadata.isoCurrencyCode;
		}else{
			costStr 		= item.cost.ToString();
			currency 		= item.costType.ToString();
		}

		payload.Add("cost", costStr + currency);

		//Send
		SwrveHelper.Instance.NamedEvent("Store.Purchase." + item.id , payload);
	}

	#endregion BUY_LOGIC
	//===============================================================
	//===============================================================
	#region IAPMGR_EVENTS
	//IAPMgr events
	//-------------------------------------------------------------

	/// <summary>
	/// Raises the purchase success event.
	/// </summary>
	/// <param name="args">Arguments.</param>
	void OnPurchaseSuccess(PurchaseEventArgs args){
		//Checks
		if(iapProduct == null) return;
		if(args == null) return;
		if(args.purchasedProduct == null) return;
		if(args.purchasedProduct.definition == null) return;

		//Transaction result
		string id = args.purchasedProduct.definition.id;
		string receipt = args.purchasedProduct.receipt;

		//Is successful transaction for this object (Should only be 1)


		if(Util.StringCompare(iapProduct.id, id) == 0){
			//Giving rewards
			int currency = PlayerData.inventory.Get("GEM");
			int newCurr = currency + iapQuantity;
			if (CRHolder.Instance == null) {	//Use sync version
				PlayerData.inventory.Set("GEM", newCurr);
			} else {	//Async version
				CRHolder.Instance.StartCoroutine (PlayerData.IAPSuccessCR(id, currency, newCurr));
			}

			//Reward
			PlayerData.gemsLifetime.Increment(iapQuantity);

			//Swrve process: if already bought, IAP purchases will not trigger purchase success but restore. THANK YOU UNITY
			if(!string.IsNullOrEmpty(receipt)){
				SendPurchaseEvent(args);

				//NewPlayer: Capture first time player bought IAP product
				//Firstly check if player never bought IAP before at all: PlayerData.firstIAPSession is 0
				if (PlayerData.firstIAPSession.Get() == 0) {	//Player never bought IAP before
					//Player bought first IAP thigie. Since we're already in first session but still doing First Session rewards, just set to sessionCount which will be 1
					PlayerData.firstIAPSession.Set(PlayerData.sessionCount.Get());		//Is 1 for first session
				}
			}

		}//If
	}

	/// <summary>
	/// Raises the purchase failed event.
	/// </summary>
	/// <param name="product">Product.</param>
	/// <param name="reason">Reason.</param>
	void OnPurchaseFailed(Product product, PurchaseFailureReason reason){
		//Checks
		if(iapProduct == null) return;
		if(product == null) return;
		if(product.definition == null) return;

		if(Util.StringCompare(iapProduct.id, product.definition.id) == 0){
			//Purchase failure, unless user cancelled
			if(reason != PurchaseFailureReason.UserCancelled){
				UIMgr.MsgBoxOK(new UIMsgBoxOK.Param(){
					message = I2LocUtil.Get(LocConfig.Instance.purchaseFailed)
				});
			}else{
				Log.Warning("Purchase failed. Reason: " + reason);
			}
		}
	}

	#endregion IAPMGR_EVENTS
	//-------------------------------------------------------------
	//-------------------------------------------------------------


}//UIStoreItem
