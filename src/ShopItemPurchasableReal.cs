/*
 * Shop tile for a real-money item that shows base coins, the free amount and total coins from the
 * item's custom store data.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopItemPurchasableReal : GameEngineShopItemPurchasableReal
{
	public Text labelBaseCoins;
	public Text labelFree;
	public Text labelTotalCoins;

	public override void SetStoreItem (GameEngineStoreItem storeItem_)
	{
		base.SetStoreItem (storeItem_);

		if (storeItem.itemDefinition.itemCustomStoreData != null) 
		{
			// Labels update only when all three keys exist; Base and Total are parsed and grouped,
			// and Free is shown as stored.
			if(storeItem.itemDefinition.itemCustomStoreData.ContainsKey("Base") && storeItem.itemDefinition.itemCustomStoreData.ContainsKey("Total") && storeItem.itemDefinition.itemCustomStoreData.ContainsKey("Free"))
			{
				labelBaseCoins.text = int.Parse((string)storeItem.itemDefinition.itemCustomStoreData["Base"]).ToString ("N0");
				labelFree.text = storeItem.itemDefinition.itemCustomStoreData["Free"].ToString ();
				labelTotalCoins.text = int.Parse((string)storeItem.itemDefinition.itemCustomStoreData["Total"]).ToString ("N0");
			}
		} 
	}
}
