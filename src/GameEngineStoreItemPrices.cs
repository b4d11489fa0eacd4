using System;
using System.Collections.Generic;
using PlayFab.ClientModels;

/// <summary>
/// How an item is bought: a price in a virtual currency, or with real money when it is priced in
/// "RM". An item without any price is not purchasable.
/// </summary>
[Serializable]
public class GameEngineStoreItemPrices
{
    public bool purchaseAble;
    public bool purchaseWithVirtualCurrency;
    public bool purchaseWithRealCurrency;
    public string purchaseCurrencyID;
    public int purchasePrice;

    public void Reset()
    {
        purchaseAble = false;
        purchaseWithVirtualCurrency = false;
        purchaseWithRealCurrency = false;
        purchaseCurrencyID = string.Empty;
        purchasePrice = 0;
    }

    public void SetFromCatalogItem(CatalogItem catalogItem)
    {
        SetFromPrices(catalogItem.VirtualCurrencyPrices);
    }

    /// <summary>
    /// A real-money price wins; otherwise the first virtual currency listed is used.
    /// </summary>
    public void SetFromPrices(Dictionary<string, uint> virtualCurrencyPrices)
    {
        Reset();

        if (virtualCurrencyPrices == null || virtualCurrencyPrices.Count == 0)
            return;

        purchaseAble = true;

        if (virtualCurrencyPrices.ContainsKey("RM") == true)
        {
            purchaseWithRealCurrency = true;
            purchaseCurrencyID = "RM";
            purchasePrice = (int)virtualCurrencyPrices["RM"];
            return;
        }

        foreach (KeyValuePair<string, uint> price in virtualCurrencyPrices)
        {
            purchaseWithVirtualCurrency = true;
            purchaseCurrencyID = price.Key;
            purchasePrice = (int)price.Value;
            return;
        }
    }
}
