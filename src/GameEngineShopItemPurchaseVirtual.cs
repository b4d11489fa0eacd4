/*
 * Row for items bought with virtual currency or unlocked by a reward condition. SetStoreItem shows
 * an on/off toggle for unlocked activatable items, a price button for locked items sold for
 * currency, or a progress bar for reward conditions. Update animates that bar toward the target
 * percentage and fades it out once the item is unlocked at 100. Activating an item that has a
 * group tag switches off the other items with the same tag.
 */
using UnityEngine;

using UnityEngine.UI;

public class GameEngineShopItemPurchaseVirtual : GameEngineShopItem
{
	public Text						labelUnlock;
	public Image					imageProgressBar;
	public Image					imageProgressFrame;
	public Sprite					spriteOn;
	public Sprite					spriteOff;
	
	public Button					buttonWatchVideo;
	public Button					buttonOnOffState;
	public Button					buttonLikeTwitter;
	public Button					buttonLikeFacebook;
	public Button					buttonPurchaseVirtual;
	public Text						labelPurchaseVirtualPrice;
	public Image					imagePurchaseVirtualPrice;
	public Button					buttonRate;
	
	public Text						labelVideosLeft;

	[HideInInspector]
	private float					maxProgressWidth;
	[HideInInspector]
	private float					progress;
	[HideInInspector]
	private float					setProgress;
	private bool					fadeOut = false;
	private CanvasGroup				canvasProgressBar;
	
	public RectTransform			panelLocked;
	public Text						labelLockedText;
	
	public override void Awake()
	{
		base.Awake();
		canvasProgressBar = imageProgressFrame.GetComponent<CanvasGroup>();
		// Read at Awake, so the bar must be at its full width in the prefab.
		maxProgressWidth = imageProgressBar.rectTransform.rect.width;
		
		if(panelInfo!=null)
		{
			panelInfo.gameObject.SetActive(false);
		}
	}
	
	public override void SetStoreItem(GameEngineStoreItem storeItem_)
	{
		base.SetStoreItem(storeItem_);
		
		if(panelLocked!=null)
		{
			panelLocked.gameObject.SetActive(false);
		}
		// Reset on every bind so that a reused row shows its progress frame again, at full
		// opacity.
		fadeOut = false;
		
		canvasProgressBar.alpha = 1f;
		imageProgressFrame.gameObject.SetActive(true);
		
		if(storeItem.itemDefinition.unlocked)
		{
			if(storeItem.itemDefinition.itemIsActivatable)
			{
				buttonOnOffState.gameObject.SetActive(true);
				UpdateActiveState();
			}
		}else{
			// The price button appears only for items purchasable with virtual currency and with
			// no reward condition.
			if(storeItem.prices.purchaseAble && storeItem.prices.purchaseWithVirtualCurrency)
			{
				if(storeItem.itemDefinition.rewardCondition.rewardConditionType == RewardConditionType.None)
				{
					buttonPurchaseVirtual.gameObject.SetActive(true);
					// N0 adds group separators with no decimals, e.g. 12500 becomes "12,500" in an
					// English culture.
					labelPurchaseVirtualPrice.text = "" + storeItem.prices.purchasePrice.ToString("N0");
					// When the player cannot afford the item, the price image is dimmed to half
					// alpha but stays clickable; the purchase error path then reports insufficient
					// funds.
					if(storeItem.IsPurchasableWithVirtualCurrency())
					{
						imagePurchaseVirtualPrice.color = new Color(1f, 1f, 1f, 1.0f);
					}else{
						imagePurchaseVirtualPrice.color = new Color(1f, 1f, 1f, 0.5f);
					}
				}
			}
		}

		if(storeItem.itemDefinition.rewardCondition.rewardConditionType == RewardConditionType.None)
		{
			imageProgressFrame.gameObject.SetActive(false);
		}else{
			// The bar starts from zero width and setProgress 0, so Update animates it up to the
			// new target.
			labelUnlock.text = Items.Instance.GetUnlockTextForItem(storeItem.itemDefinition);
			setProgress = 0f;
			imageProgressBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal , 0f);
			progress = Items.Instance.GetUnlockProgressForItem(storeItem.itemDefinition);
		}
		
		// IsLocked returns false here; a subclass that returns true must also assign panelLocked.
		if(IsLocked())
		{
			panelLocked.gameObject.SetActive(true);
		}
		
		UpdateFocusable();
	}
	
	public virtual bool IsLocked()
	{
		return false;
	}
	
	public override void UpdateActiveState ()
	{
		base.UpdateActiveState ();
		
		if(storeItem.itemDefinition.active)
		{
			buttonOnOffState.image.sprite = spriteOn;
		}else{
			buttonOnOffState.image.sprite = spriteOff;
		}
	}
	
	public override void Update()
	{
		base.Update ();
		// setProgress rises by 50 per second and is clamped at the target; reaching 80 takes 1.6
		// s. With maxProgressWidth 200, 40 draws 80 px. A target below the drawn value snaps down
		// in one frame.
		if(progress != setProgress)
		{
			setProgress += 50f * Time.deltaTime;
			if(setProgress > progress)
			{
				setProgress = progress;
			}
			float realProgress = (maxProgressWidth / 100.0f) * setProgress;
			imageProgressBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal , realProgress);
		}else{
			if(fadeOut)
			{
				// Alpha drops by 1 per second, so the fade takes about one second before the frame
				// is hidden.
				canvasProgressBar.alpha -= Time.deltaTime;
				if(canvasProgressBar.alpha <= 0f)
				{
					canvasProgressBar.alpha = 0f;
					imageProgressFrame.gameObject.SetActive(false);
					fadeOut = false;
				}
			}else{
				if(imageProgressFrame.gameObject.activeSelf)
				{
					// The fade starts only once the drawn value has reached the target, the target
					// is exactly 100 and the item is unlocked.
					if(progress == 100f && storeItem.itemDefinition.unlocked)
					{
						fadeOut = true;
					}
				}
			}
		}
	}
	
	public void OnPurchaseVirtualCurrencyClicked()
	{
		// Purchases are ignored while the locked panel is showing.
		if(panelLocked != null)
		{
			if(panelLocked.gameObject.activeSelf)
			{
				return;
			}
		}

		GameEngineSingleton<GameEngineAudio>.Instance.Click ();
		panelItems.menu.ShowSpinner();
		GameEngineSingleton<PlayerAccount>.Instance.PurchaseItem(storeItem, 
			(GameEnginePurchaseItemResult result) =>
			{
				SetStoreItem(storeItem);
				
				panelItems.menu.HideSpinner();
				((MenuShop)panelItems.menu).OnItemPurchased(this);
			}, 
			(GameEnginePlayerAccountErrorPurchase error) =>
			{
				panelItems.menu.HideSpinner();
				// Insufficient funds are passed to the panel together with the currency needed.
				if(error.insufficientFunds)
				{
					panelItems.OnInsufficientFunds(this, storeItem.prices.purchaseCurrencyID);
				}
			});
	}
	
	public override void PurchaseOverride(GameEngineStoreItem overrideStoreItem)
	{
		base.PurchaseOverride(overrideStoreItem);
		panelItems.menu.ShowSpinner();
		GameEngineSingleton<PlayerAccount>.Instance.PurchaseItem(overrideStoreItem, 
		                                                         (GameEnginePurchaseItemResult result) =>
		                                                         {
			SetStoreItem(storeItem);
			
			panelItems.menu.HideSpinner();
			((MenuShop)panelItems.menu).OnItemPurchased(this);
		}, 
		                                                         (GameEnginePlayerAccountErrorPurchase error) =>
		                                                         {
			panelItems.menu.HideSpinner();
			if(error.insufficientFunds)
			{
				// Uses the override item's currency, since that is the item that was charged.
				panelItems.OnInsufficientFunds(this, overrideStoreItem.prices.purchaseCurrencyID);
			}
		});
	}
	
	public void OnActivateClicked()
	{
		GameEngineSingleton<GameEngineAudio>.Instance.Click ();
		// Group rules apply only when switching on; switching off affects no other item.
		storeItem.itemDefinition.active = !storeItem.itemDefinition.active;
		UpdateActiveState();
		
		if(storeItem.itemDefinition.active)
		{
			if(string.IsNullOrEmpty(storeItem.itemDefinition.itemGroupTag) == false)
			{
				foreach(GameEngineItemDefinition itemDefinition in GameEngineSingleton<Items>.Instance.items)
				{
					if(itemDefinition == storeItem.itemDefinition)
					{
						continue;
					}
					
					if(string.IsNullOrEmpty(itemDefinition.itemGroupTag) == false)
					{
						if(itemDefinition.itemGroupTag == storeItem.itemDefinition.itemGroupTag)
						{
							// Both branches set the item to inactive, but only items that were
							// active get their row refreshed.
							if(itemDefinition.active)
							{
								itemDefinition.active = false;
								// The deactivated item's row shows it off.
								panelItems.UpdateItemActiveState(storeItem.store.GetStoreItem(itemDefinition.itemID));
							}
							else
							{
								itemDefinition.active = false;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Hides the base class's non-virtual OnInfoClicked and toggles the info panel in the same way.
	/// </summary>
	public void OnInfoClicked()
	{
		if(panelInfo == null) return;
		
		GameEngineSingleton<GameEngineAudio>.Instance.Click();
		if(panelInfo.gameObject.activeSelf == false)
		{
			panelInfo.gameObject.SetActive(true);
			ShowInfoPanel();
		}
		else
		{
			panelInfo.gameObject.SetActive(false);
		}
	}
}
