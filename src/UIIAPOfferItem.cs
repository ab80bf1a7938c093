/*
 * Fills one offer entry from analytics resource attributes and handles buying it. Init reads the
 * violator type, icon, gem count and unli lives hours, and looks up the new and old products in
 * IAPMgr for prices and descriptions. Start subscribes to IAPMgr's purchase events and OnDestroy
 * unsubscribes; each instance acts only when the event's product ID matches its own product. On
 * success it credits gems, extends or starts unli lives, sends a purchase event when a receipt
 * exists, and closes the offer UI.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using Altitude;
using Torrobex.Game;
using System.Collections.Generic;

public class UIIAPOfferItem : MonoBehaviour {
	[SerializeField] private Text textTitle;
	[SerializeField] private Text textDescOld;
	[SerializeField] private Text textDescNew;
	[SerializeField] private Text textPriceOld;
	[SerializeField] private Text textPriceNew;
	[SerializeField] private Text textViolator;
	[SerializeField] private Text textUnliLives;
	[SerializeField] private GameObject vDefault;
	[SerializeField] private GameObject vRegPrice;
	[SerializeField] private GameObject vUnliLives;
	[SerializeField] private Image imageIcon;
	
	private enum ViolatorType {
		Default,
		RegPrice,
		UnliLives
	}
	
	private ViolatorType vType;
	
	private IAPProduct product;
	private IAPProduct productOld;
	
	private int gemCount;
	private int unliLives;
	
	private void Start() {
		IAPMgr.Instance.PurchaseSuccess += OnPurchaseSuccess;
		IAPMgr.Instance.PurchaseFailed += OnPurchaseFailed;
	}
	
	private void OnDestroy() {
		IAPMgr.Instance.PurchaseSuccess -= OnPurchaseSuccess;
		IAPMgr.Instance.PurchaseFailed -= OnPurchaseFailed;
	}

	public void Init(string resourceUID, int index) {
		SwrveHelper swrve = SwrveHelper.Instance;
		if(swrve == null) {
			return;
		}
		
		// Every attribute key is prefixed by the item index; for example, index 2 reads
		// "Item2ViolatorType", "Item2IAPID" and so on.
		string other = "Item" + index.ToString();
		
		string typeAttrib = swrve.GetResourceAttribute<string>(resourceUID, other + "ViolatorType");
		string violatorAttrib = swrve.GetResourceAttribute<string>(resourceUID, other + "ViolatorText");
		string iconAttrib = swrve.GetResourceAttribute<string>(resourceUID, other + "Icon");
		string iapID = swrve.GetResourceAttribute<string>(resourceUID, other + "IAPID");
		string iapIDOld = swrve.GetResourceAttribute<string>(resourceUID, other + "IAPIDOld");
		string desc = swrve.GetResourceAttribute<string>(resourceUID, other + "Desc");
		
		gemCount = swrve.GetResourceAttribute<int>(resourceUID, other + "GemCount");
		unliLives = swrve.GetResourceAttribute<int>(resourceUID, other + "UnliLivesHours");
		
		// Any other value leaves vType as it was, which is Default for a fresh item; exactly one
		// of the three violator objects is then shown.
		if(Util.StringCompare(typeAttrib, "RegPrice") == 0) {
			vType = ViolatorType.RegPrice;
		} else if(Util.StringCompare(typeAttrib, "UnliLives") == 0) {
			vType = ViolatorType.UnliLives;
		}
		
		if(vDefault != null) {
			vDefault.SetActive(vType == ViolatorType.Default);
		}
		if(vRegPrice != null) {
			vRegPrice.SetActive(vType == ViolatorType.RegPrice);
		}
		if(vUnliLives != null) {
			vUnliLives.SetActive(vType == ViolatorType.UnliLives);
		}
		if(textViolator != null) {
			textViolator.text = I2LocUtil.Get(violatorAttrib);
		}
		if(textUnliLives != null) {
			// A non-empty violator attribute replaces the default term, and the hours count is
			// passed as its parameter.
			string unliLivesPath = "UIIAPOffer/UnliLivesHours";
			if(!string.IsNullOrEmpty(violatorAttrib)) {
				unliLivesPath = violatorAttrib;
			}
			
			textUnliLives.text = I2LocUtil.GetParam(unliLivesPath, unliLives.ToString());
		}
		if(imageIcon != null) {
			// With no icon attribute, the icon comes from the store item for the new ID, falling
			// back to the old ID.
			if(string.IsNullOrEmpty(iconAttrib)) {
				StoreConfig.Item item = StoreConfig.Instance.GetItem(iapID);
				if(item == null) {
					item = StoreConfig.Instance.GetItem(iapIDOld);
				}
				if(item != null) {
					iconAttrib = item.iconPath;
				}
			}

			Sprite sprite = Resources.Load<Sprite>(iconAttrib);
			if(sprite != null) {
				imageIcon.sprite = sprite;
			}
		}
		
		product = IAPMgr.Instance.GetProductByID(iapID);
		productOld = IAPMgr.Instance.GetProductByID(iapIDOld);
		
		// old gem count
		bool doTextOld = false;
		
		// If the product is not found, the title, descriptions and new price keep their prefab
		// contents.
		if(product != null) {
			int gemItemCount = GetGemPayload(product.payload);
			
			// if gem count is not set from resource, use the one defined
			if(gemCount <= 0) {
				gemCount = gemItemCount;
			}
			
			if(textTitle != null) {
				textTitle.text = I2LocUtil.Get(product.locTitle);
			}
			if(textDescNew != null) {
				if(gemCount > gemItemCount) {
					textDescNew.text = I2LocUtil.GetParam(desc, gemCount.ToString());
					doTextOld = true;
				} else {
					textDescNew.text = I2LocUtil.GetParam(desc, gemItemCount.ToString());
				}
			}
			if(textDescOld != null) {
				textDescOld.gameObject.SetActive(doTextOld);
				
				textDescOld.text = I2LocUtil.GetParam(desc, gemItemCount.ToString());
			}
			if(textPriceNew != null) {
				textPriceNew.text = product.locPrice;
			}
		}

		if(productOld != null) {
			if(textPriceOld != null) {
				textPriceOld.text = productOld.locPrice;
			}
		}
	}
	
	/// <summary>
	/// Parses the product payload JSON and reads its "GEM" entry; unparseable JSON or a missing key
	/// yields 0.
	/// </summary>
	public static int GetGemPayload(string json) {
		System.Collections.IDictionary dict = (System.Collections.IDictionary)Json.Deserialize(json);
		if(dict == null) {
			return 0;
		}
		
		string key = "GEM";
		
		if(dict.Contains(key)) {
			return (int)dict[key];
		}
		
		return 0;
	}
	
	public void OnBuy() {
		if(product == null) {
			return;
		}
		
		if(string.IsNullOrEmpty(product.id)) {
			return;
		}
		
		IAPMgr.Instance.InitiatePurchase(product.id);
	}
	
	/// <summary>
	/// IAPMgr raises this for every purchase, so every open offer item receives it and each one
	/// filters by its own product ID below.
	/// </summary>
	private void OnPurchaseSuccess(PurchaseEventArgs args) {
		if(product == null) {
			return; 
		}
		if(args == null) {
			return;
		}
		if(args.purchasedProduct == null) {
			return;
		}
		
		if(args.purchasedProduct.definition == null) {
			return;
		}
		
		// Get product IDs
		string id = args.purchasedProduct.definition.id;
		string receipt = args.purchasedProduct.receipt;
        
		Log.Debug(Log.Func());
		
		// check product ID
		if(Util.StringCompare(product.id, id, false) == 0) {
			// When a CRHolder exists, IAPSuccessCR receives both the before and after totals;
			// otherwise the inventory is set straight to the new total.
			int beforeGems = PlayerData.inventory.Get("GEM");
			int afterGems = beforeGems + gemCount;
			
			Log.Debug(Log.Func());
			
			// Update Gems
			CRHolder async = CRHolder.Instance;
			if(async == null) {
				PlayerData.inventory.Set("GEM", afterGems);
			} else {
                async.StartCoroutine(PlayerData.IAPSuccessCR(id, beforeGems, afterGems));
			}
			
			// Gems Lifetime
			PlayerData.gemsLifetime.Increment(gemCount);
			
			// Apply Unli Lives if any
			if(unliLives > 0) {
				// if unli lives already exist, add time to it.
				if(PlayerData.GetUnliLivesTimeLeft().TotalSeconds > 0) {
					PlayerData.unliLivesExpire = PlayerData.unliLivesExpire.AddHours(unliLives);
				} else {
					PlayerData.unliLivesExpire = TimeMgr.Now.AddHours(unliLives);					
				}
			
				GlobalConfig gconfig = GlobalConfig.Instance;
				if(gconfig != null) {
					PlayerData.SetLife(gconfig.maxLife);
				}
			}
			
			// The analytics event and the first-IAP session are recorded only when a receipt
			// exists; firstIAPSession stores the current session count only while it is still 0.
			if(!string.IsNullOrEmpty(receipt)) {
				SendPurchaseEvent(args);
                if (PlayerData.firstIAPSession.Get() == 0)
                {
                    PlayerData.firstIAPSession.Set(PlayerData.sessionCount.Get());
                }
			}
			
			// autoclose
			UIMgr.Close("UIIAPOffer");
		}
	}
	
	/// <summary>
	/// Failures for other products are ignored. For this product, a cancellation logs a warning and
	/// any other reason shows a message box.
	/// </summary>
	private void OnPurchaseFailed(Product p, PurchaseFailureReason reason) {
        if (p == null) {
			return;
		}

		if(p == null || p.definition == null) {
			return;
		}
		if(product == null) {
			return;
		}
		
		// check product ID
		if(Util.StringCompare(product.id, p.definition.id, false) == 0) {
			// Display an error message to user
			if(reason != PurchaseFailureReason.UserCancelled) {
				UIMsgBoxOK.Open(I2LocUtil.Get(LocConfig.Instance.purchaseFailed), null);
			} else {
				Log.Warning("Purchase failed. Reason: " + reason.ToString());
			}
		}
	}
	
	/// <summary>
	/// Sends nothing when the purchase metadata is missing. Otherwise cost is price and currency
	/// code joined, for example "4.99USD", and the event name ends with the item ID.
	/// </summary>
	private void SendPurchaseEvent(PurchaseEventArgs IAPArgs = null) {

		//Analytics Event
		//Store.Purchase.ItemID
		//cost - string - locPrice+ISOCurrencyCode combined

		Dictionary<string,string> parameters = new Dictionary<string,string>();
		parameters.Add("source", "UIIAPOffer");
		GameUtilSGX.AddPayloadProgress2(ref parameters);
		GameUtilSGX.AddPayloadProgressDungeon(ref parameters);

		string cost = string.Empty;
		string currency = string.Empty;
		string itemId = string.Empty;

        if (IAPArgs != null && IAPArgs.purchasedProduct != null && IAPArgs.purchasedProduct.metadata != null) {
            cost = IAPArgs.purchasedProduct.metadata.localizedPrice.ToString();
            currency = IAPArgs.purchasedProduct.metadata.isoCurrencyCode;
			itemId = IAPArgs.purchasedProduct.definition.id;
		}
		else {
			return;
		} 
		
		parameters.Add("cost", cost + currency);
		SwrveHelper.Instance.NamedEvent("Store.Purchase." + itemId, parameters);

		Log.Debug(parameters["cost"]);
	}
}
