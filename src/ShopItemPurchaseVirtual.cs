/*
 * Base tile for items bought with in-game currency. It locks items by rank, picks the coins or
 * cash icon from the price currency, and gives subclasses a bar-graph helper.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopItemPurchaseVirtual : GameEngineShopItemPurchaseVirtual
{
	public Image imageCoins;
	public Image imageCash;

	public override bool IsLocked()
	{
		if (storeItem.itemDefinition.itemCustomStoreData == null) {
			return false;
		}

		if (storeItem.itemDefinition.itemCustomStoreData.ContainsKey ("Rank")) {
			int itemRank = int.Parse ((string)storeItem.itemDefinition.itemCustomStoreData ["Rank"]);
			int playerRank = GameEngineSingleton<PlayerAccount>.Instance.userProfile.rank;

			labelLockedText.text = "Rank " + itemRank;

			// The item stays locked while the player's rank is below the item's, for example a
			// player at rank 3 against Rank 5.
			return (playerRank < itemRank);
		} 
		return false;
	} 

	public override void SetStoreItem (GameEngineStoreItem storeItem_)
	{
		base.SetStoreItem (storeItem_);
		if (imageCoins != null && imageCash != null) 
		{
			if (storeItem.prices.purchaseCurrencyID == "CN") 
			{
				imageCash.gameObject.SetActive (false);
				imageCoins.gameObject.SetActive (true);
			}
			else if (storeItem.prices.purchaseCurrencyID == "CA") 
			{
				imageCash.gameObject.SetActive (true);
				imageCoins.gameObject.SetActive (false);
			}
		}
	}

 	public void UpdateGraph(float min, float max, float v, RectTransform frame, RectTransform fill)
	{
		// The output range passed is 15% of the frame width up to its full width, so a 200-wide
		// frame gives 30 to 200.
		float rescaled = GameEngineMath.ScaleValueWithSource(v * 100, min * 100, max * 100, (int)((frame.rect.width / 100d) * 15d), frame.rect.width);

		fill.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rescaled);
	}
}
