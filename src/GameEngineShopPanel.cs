/*
 * Builds a scrollable shop list from one store: Awake clears the content and looks up the store,
 * and Rebuild creates a category header and an item view for each store item, then wires up
 * controller navigation. Each item view is linked back to this panel and calls UpdateItems when it
 * changes, which refreshes every item. The items and categories lists are only filled by Rebuild,
 * so the index-based navigation setters and RebuildNavigation must run after it. Purchase and
 * refresh helpers find item views by scanning the scroll content's children rather than those
 * lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameEngineShopPanel : MonoBehaviour
{
	public Action<GameEngineShopItem, string> onInsufficientFunds;
	public string initialStoreID;
	public GameEngineStore store;
	public ShopItemPurchaseVirtual prefabNodeItem;
	public GameEngineScrollView scrollView;
	public ScrollRect scrollRect;
	public List<GameEngineShopPanelCategory> categoriesList;
	public Action onItemsChanged;

	[HideInInspector]
	public Menu menu;
	[HideInInspector]
	public MenuManager menuManager;

	public List<GameEngineShopItem> items;
	/// <summary>
	/// One inner list per category header created in Rebuild, in content order; RebuildNavigation
	/// uses it to move between categories in grid mode.
	/// </summary>
	public List<List<GameEngineShopItem>> categories;

	public bool isGridLayout;
	public int gridColumns;

	public void Awake()
	{
		Clean();
		SelectStore(initialStoreID);
	}

	public virtual void SelectStore(string storeID)
	{
		// Cleared first so that an empty ID leaves no store, and a later Rebuild then shows
		// nothing.
		store = null;

		if (!string.IsNullOrEmpty (storeID)) {
			store = GameEngineSingleton<PlayerAccount>.Instance.GetStore (storeID);
		}
	}

	public virtual void Clean()
	{
		// Removes both headers and item views; the lists are then replaced so no destroyed objects
		// stay referenced.
		GameEngineMisc.DestroyChildGameObjects(scrollRect.content.transform, true, true, true);
		categories = new List<List<GameEngineShopItem>>();
		items = new List<GameEngineShopItem>();
	}

	public virtual void Rebuild()
	{
		Clean();

		if (store == null)
			return;

		GameEngineShopCategoryPanel categoryPanel = null;
		List<GameEngineShopItem> categoryItems = null;

		bool isFirstCategory = true;
		foreach (GameEngineStoreItem storeItem in store.storeItems)
		{
			string storeItemCategory = storeItem.itemDefinition.itemCategory;
			if (categoriesList != null && categoriesList.Count > 0) {
				foreach (GameEngineShopPanelCategory category in categoriesList) {
					if (category.categoryName == storeItemCategory) {

						// A header is made only when the category changes, so consecutive items of
						// one category share a header and list. If the category reappears after
						// another one, it gets a second header. Items with no matching entry join
						// the previous category's list, if there is one.
						if (categoryPanel == null || categoryPanel.category.categoryName != storeItemCategory) {

							// Instantiated before the item so the header comes first among the
							// content's children.
							categoryPanel = GameObject.Instantiate<GameObject>(category.prefabCategoryPanel.gameObject, scrollRect.content, false).GetComponent<GameEngineShopCategoryPanel> ();
							categoryPanel.gameObject.SetActive (true);

							categoryPanel.SetCategoryItem (category, storeItem.itemDefinition);

							categoryItems = new List<GameEngineShopItem>();
							categories.Add(categoryItems);
							break;
						}
					}
				}
			}

			GameEngineShopItem item = null;
			if (storeItem.itemDefinition.prefabNodeItem != null)
			{
				item = GameObject.Instantiate<GameObject>(storeItem.itemDefinition.prefabNodeItem.gameObject, scrollRect.content, false).GetComponent<GameEngineShopItem>();
			}
			else
			{
				item = GameObject.Instantiate<GameObject>(prefabNodeItem.gameObject, scrollRect.content, false).GetComponent<GameEngineShopItem>();
			}
			item.viewport = scrollRect.viewport;
			item.name = string.Empty + storeItem.itemDefinition.itemCategory + "_" + storeItem.itemDefinition.itemName;
			if (categoryItems != null)
				categoryItems.Add(item);
			items.Add(item);
			item.gameObject.SetActive(true);
			item.panelItems = this;
			item.SetStoreItem(storeItem);
			// Any item update refreshes all items through UpdateItems.
			item.onUpdate += UpdateItems;
		}

		scrollView.Reset ();
		// Forces a layout pass so the new children are sized before the scroll position is set.
		Canvas.ForceUpdateCanvases();

		GameEngineSingleton<Items>.Instance.isNewRewardAvailable = false;
		scrollView.verticalNormalizedPosition = 1f;

		RebuildNavigation ();

		if (onItemsChanged != null)
			onItemsChanged ();
	}

	public virtual void UpdateItemActiveState(GameEngineStoreItem storeItem)
	{
		// Scans the content children, so headers without a GameEngineShopItem are skipped by the
		// null check.
		foreach (Transform child in scrollRect.content.transform) {
			GameEngineShopItem item = child.GetComponent<GameEngineShopItem> ();
			if (item != null && item.storeItem == storeItem) {
				item.UpdateActiveState ();
			}
		}
	}

	public virtual void UpdateItems()
	{
		foreach (Transform child in scrollRect.content.transform) {
			GameEngineShopItem item = child.GetComponent<GameEngineShopItem> ();
			if (item != null && item.storeItem != null && item.storeItem.itemDefinition != null) {
				item.SetStoreItem (item.storeItem);
			}
		}
	}

	public virtual void OnProductPurchased(String productId)
	{
		// Invoked by method name with a one-second delay, so renaming UpdateItems breaks this
		// call.
		Invoke ("UpdateItems", 1);
	}

	public virtual void OnInsufficientFunds(GameEngineShopItem item, string currency)
	{
		if (onInsufficientFunds != null)
			onInsufficientFunds (item, currency);
	}

	public void SetNavigationDown(int from, int to)
	{
		// Out-of-range indices are ignored, so the first and last items keep their existing links.
		if (from < 0 || from >= items.Count)
			return;
		if (to < 0 || to >= items.Count)
			return;
		var fromItem = items [from];
		var toItem = items [to];
		fromItem.SetNavigationDown (toItem.GetFocusable (false));
	}

	public void SetNavigationDown(int from, Selectable selectable)
	{
		if (from < 0 || from >= items.Count)
			return;
		var fromItem = items [from];
		fromItem.SetNavigationDown (selectable);
	}

	public void SetNavigationDown(Selectable selectable, int to)
	{
		var from = selectable.GetComponent<GameEngineFocusable> ();
		if (from == null)
			return;
		if (to < 0 || to >= items.Count)
			return;
		var toItem = items [to];
		from.SetNavigationDown (toItem.GetFocusable (false));
	}

	public void SetNavigationUp(int from, int to)
	{
		if (from < 0 || from >= items.Count)
			return;
		if (to < 0 || to >= items.Count)
			return;
		var fromItem = items [from];
		var toItem = items [to];
		fromItem.SetNavigationUp (toItem.GetFocusable (false));
	}

	public void SetNavigationUp(int from, Selectable selectable)
	{
		if (from < 0 || from >= items.Count)
			return;
		var fromItem = items [from];
		fromItem.SetNavigationUp (selectable);
	}

	public void SetNavigationUp(GameEngineShopItem from, Selectable selectable)
	{
		from.SetNavigationUp (selectable);
	}

	public void SetNavigationUp(Selectable selectable, int to)
	{
		var from = selectable.GetComponent<GameEngineFocusable> ();
		if (from == null)
			return;
		if (to < 0 || to >= items.Count)
			return;
		var toItem = items [to];
		from.SetNavigationUp (toItem.GetFocusable (false));
	}

	public void RebuildNavigation()
	{
		if (isGridLayout) {
			for (int j = 0; j < categories.Count; j++) {
				List<GameEngineShopItem> prevItems = null;
				List<GameEngineShopItem> nextItems = null;

				var categoryItems = this.categories [j];
				if (j > 0)
					prevItems = this.categories [j-1];
				if (j < categories.Count - 1)
					nextItems = this.categories [j+1];

				for (int i = 0; i < categoryItems.Count; i++) {
					// Grid moves use a fixed step of four columns within a category, clamped to
					// its ends. With 10 items, up from 5 goes to 1 and down from 7 goes to 9.
					categoryItems [i].SetNavigationUp (categoryItems [Math.Max(0, i - 4)].GetFocusable (false));
					categoryItems[i].SetNavigationDown (categoryItems [Math.Min (categoryItems.Count - 1, i + 4)].GetFocusable (false));
				}

				if (prevItems != null) {
					for (int i = 0; i < Math.Min(4, categoryItems.Count); i++) {
						// The first row links up to the same column in the previous category's
						// last row. If the previous category has 6 items, its last row starts at
						// 4, so columns 0, 1 and 2 go to 4, 5 and 5.
						categoryItems [i].SetNavigationUp (prevItems [Math.Min((prevItems.Count-1)/4*4+i, prevItems.Count-1)].GetFocusable (false));
					}
				}

				if (nextItems != null) {
					// Starts at the first index of the last row: with 10 items, (9/4)*4 = 8, so
					// items 8 and 9 link down to columns 0 and 1 of the next category, clamped to
					// its size.
					for (int i = (categoryItems.Count - 1) / 4 * 4; i < Math.Min((categoryItems.Count - 1) / 4 * 4 + 4, categoryItems.Count); i++) {
						categoryItems [i].SetNavigationDown (nextItems [Math.Min(i - ((categoryItems.Count - 1) / 4 * 4), nextItems.Count-1)].GetFocusable (false));
					}
				}
			}
		} else {
			// normal list vertical layout
			for (int i = 0; i < items.Count; i++) {
				SetNavigationDown (i, i + 1);
				SetNavigationUp (i, i - 1);
			}
		}
	}

	public void PurchaseItem(GameEngineStoreItem storeItem)
	{
		foreach (Transform child in scrollRect.content.transform) {
			GameEngineShopItem item = child.GetComponent<GameEngineShopItem> ();
			// Compares item IDs, not store item references, so every matching view gets the
			// purchase.
			if (item != null && item.storeItem.itemDefinition.itemID == storeItem.itemDefinition.itemID) {
				item.PurchaseOverride (storeItem);
			}
		}
	}
}
