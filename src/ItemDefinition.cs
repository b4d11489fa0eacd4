/*
 * Adds a rank requirement to the base virtual-currency purchase check: with a "Rank" entry in
 * custom data, the player's rank must be at least that value.
 */
using UnityEngine; 
using PlayFab.ClientModels;


public class ItemDefinition : GameEngineItemDefinition 
{  
	public override bool IsPurchasableWithVirtualCurrency(GameEngineStoreItemPrices prices = null)
	{
		if (!base.IsPurchasableWithVirtualCurrency (prices)) return false;
		if ((itemCustomStoreData != null) && (itemCustomStoreData.ContainsKey ("Rank"))) {       // Not very elegant, but first version of addRank
			// Must be an integer string or int.Parse throws; e.g. "5" blocks a rank-4 player.
			int rankNeededLevel = int.Parse ((string)(itemCustomStoreData ["Rank"]));
			int rankPlayerLevel = GameEngineSingleton<PlayerAccount>.Instance.userProfile.rank;
			if (rankPlayerLevel < rankNeededLevel) return false;
		}
		return true;

	}

}
