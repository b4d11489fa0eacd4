/*
 * Row for items sold for real money. SetStoreItem shows the store's formatted price for the in-app
 * product whose identifier equals the item ID, or "BUY NOW" when no product is found. Purchases go
 * through PlayerAccount.PurchaseItem behind the spinner; on success the row is rebuilt and
 * MenuShop is told. The product callbacks hide the spinner only for this row's item.
 */
using UnityEngine;

using UnityEngine.UI;

public class GameEngineShopItemPurchasableReal : GameEngineShopItem
{
	public Button				buttonPurchaseReal;
	public Text					labelPurchaseRealPrice;
	
	public override void Awake()
	{
		base.Awake();
	}
	
	public override void SetStoreItem(GameEngineStoreItem storeItem_)
	{
		base.SetStoreItem(storeItem_);

		buttonPurchaseReal.gameObject.SetActive(false);

		labelPurchaseRealPrice.text = "BUY NOW";
		GameEngineInAppPurchaseProduct product = GameEngineSingleton<GameEngineInAppPurchase>.Instance.GetProductByIdentifier(storeItem.itemDefinition.itemID);
		if(product!=null)
		{
			labelPurchaseRealPrice.text = product.formattedPrice;
		}

		// Shown whether or not a product was found; only the label differs.
		buttonPurchaseReal.gameObject.SetActive(true);
		UpdateFocusable();
	}

	public override void UpdateActiveState ()
	{
		base.UpdateActiveState ();
	}
	
	public override void Update()
	{
		base.Update ();
	}
	
	public override void UpdateAllItems()
	{
		base.UpdateAllItems();
	}

	public void OnProductPurchaseSuccess(string productId)
	{
		// Ignores product IDs other than this row's item, so other rows' purchases leave this
		// spinner alone.
		if(productId == storeItem.itemDefinition.itemID)
		{
			panelItems.menu.HideSpinner();
		}
	}
	
	public void OnProductPurchaseFailed(string productId)
	{
		if(productId == storeItem.itemDefinition.itemID)
		{
			panelItems.menu.HideSpinner();
		}
	}

	public void OnPurchaseRealCurrencyClicked()
	{
		GameEngineSingleton<GameEngineAudio>.Instance.Click ();
		panelItems.menu.ShowSpinner();

		GameEngineSingleton<PlayerAccount>.Instance.PurchaseItem(storeItem, 
		                                                         (GameEnginePurchaseItemResult result) =>
		{
			// Rebinds the same store item so the row reflects its post-purchase state. The cast
			// requires panelItems.menu to be a MenuShop, otherwise it throws InvalidCastException.
			SetStoreItem(storeItem);
			
			panelItems.menu.HideSpinner();
			((MenuShop)panelItems.menu).OnItemPurchased(this);
		}, 
		(GameEnginePlayerAccountErrorPurchase error) =>
		{
			panelItems.menu.HideSpinner();
		});
	}

	public override void PurchaseOverride(GameEngineStoreItem overrideStoreItem)
	{
		base.PurchaseOverride(overrideStoreItem);

		panelItems.menu.ShowSpinner();
		
		// Buys overrideStoreItem, but on success the row is rebuilt from its own storeItem and
		// reported as the purchased row.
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
		});
	}
}
