/*
 * Builds a store item from a PlayFab store entry and its item definition, and chooses its prices.
 * When the store entry has virtual currency prices, those are used; otherwise the definition's
 * catalog prices are copied field by field. Custom data is carried over as a plain dictionary, and
 * the definition decides purchasability against these prices.
 */
using System.Collections.Generic;
using PlayFab.ClientModels;

/// <summary>
/// An item as a store offers it. The store's prices replace the catalog prices; an item the store
/// gives no price keeps its catalog prices.
/// </summary>
public class GameEngineStoreItem
{
    public GameEngineStore store;
    public GameEngineItemDefinition itemDefinition;
    public GameEngineStoreItemPrices prices;
    public Dictionary<string, object> customData;

    public GameEngineStoreItem(GameEngineStore store_, StoreItem storeItem, GameEngineItemDefinition itemDefinition_)
    {
        store = store_;
        itemDefinition = itemDefinition_;

        prices = new GameEngineStoreItemPrices();
        // An empty price map counts as no price, so the catalog prices are used.
        if (storeItem.VirtualCurrencyPrices != null && storeItem.VirtualCurrencyPrices.Count > 0)
        {
            prices.SetFromPrices(storeItem.VirtualCurrencyPrices);
        }
        else
        {
            // Copied field by field into a new object, so the store item never shares the catalog
            // prices object.
            prices.purchaseAble = itemDefinition.catalogPrices.purchaseAble;
            prices.purchaseWithVirtualCurrency = itemDefinition.catalogPrices.purchaseWithVirtualCurrency;
            prices.purchaseWithRealCurrency = itemDefinition.catalogPrices.purchaseWithRealCurrency;
            prices.purchaseCurrencyID = itemDefinition.catalogPrices.purchaseCurrencyID;
            prices.purchasePrice = itemDefinition.catalogPrices.purchasePrice;
        }

        if (storeItem.CustomData != null)
            customData = PlayFab.Json.JsonWrapper.DeserializeObject<Dictionary<string, object>>(PlayFab.Json.JsonWrapper.SerializeObject(storeItem.CustomData));
    }

    public bool IsPurchasableWithVirtualCurrency()
    {
        return itemDefinition.IsPurchasableWithVirtualCurrency(prices);
    }
}
