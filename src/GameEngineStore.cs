/*
 * Finds a store's items by id and tells whether any of them can be bought with in-game currency.
 * Both scans are linear and stop at the first match.
 */
using System.Collections.Generic;

/// <summary>
/// A backend store: the items it offers, at its prices.
/// </summary>
public class GameEngineStore
{
    public string storeID;
    public List<GameEngineStoreItem> storeItems;

    public GameEngineStoreItem GetStoreItem(string itemId)
    {
        // Matched by item id: with two entries for the same id the first is returned, and with
        // none the result is null.
        foreach (GameEngineStoreItem storeItem in storeItems)
        {
            if (storeItem.itemDefinition.itemID == itemId)
                return storeItem;
        }

        return null;
    }

    public bool CanPurchaseAnyItemWithVirtualCurrency()
    {
        foreach (GameEngineStoreItem storeItem in storeItems)
        {
            if (storeItem.IsPurchasableWithVirtualCurrency() == true)
                return true;
        }

        return false;
    }
}
