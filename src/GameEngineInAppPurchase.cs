using System;
using System.Collections.Generic;
using UnityEngine;
using Services;

/// <summary>
/// Real-money purchases through the app store. The products are the game's list (data); a
/// purchase answers through productPurchasedEvent or productFailedEvent, and only a paid one is
/// counted (kept in GameEngineStorage).
/// </summary>
[Prefab("GameEngineInAppPurchase")]
public class GameEngineInAppPurchase : GameEngineSingleton<GameEngineInAppPurchase>
{
    public static event Action<GameEngineInAppPurchaseProductResult> productPurchasedEvent;
    public static event Action<GameEngineInAppPurchaseProductResult> productFailedEvent;

    public List<GameEngineInAppPurchaseProduct> products;

    // --------------------------------------------------
    public GameEngineInAppPurchaseProduct GetProductByIdentifier(string productId)
    {
        return products.Find(product => product.productId == productId);
    }

    public int GetProductPurchaseCount()
    {
        return GameEngineSingleton<GameEngineStorage>.Instance.plist.getInt("InAppPurchaseCount", 0);
    }

    // False when the product is unknown, so no purchase was started.
    public bool PurchaseProduct(string productId)
    {
        if (GetProductByIdentifier(productId) == null)
            return false;

        AppStore.Purchase(productId, delegate(bool paid, string receipt)
        {
            GameEngineInAppPurchaseProductResult result = new GameEngineInAppPurchaseProductResult();
            result.productId = productId;
            result.receipt = receipt;

            if (paid)
            {
                GameEngineSingleton<GameEngineStorage>.Instance.plist.addInt("InAppPurchaseCount", 1);
                GameEngineSingleton<GameEngineStorage>.Instance.Save();
                if (productPurchasedEvent != null)
                    productPurchasedEvent(result);
            }
            else if (productFailedEvent != null)
            {
                productFailedEvent(result);
            }
        });
        return true;
    }
}
