/*
 * Shop tile for an offer. It shows the offer's total with an icon chosen by category. When the
 * link is clicked, it claims the item for a logged-in user whose profile passes IsFacebookAccount,
 * and otherwise opens the login menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopItemOffer : GameEngineShopItemOffer
{
	public Text labelTotalCoins;
	public Image imageCoins;
	public Image imageCash;

	public override void SetStoreItem (GameEngineStoreItem storeItem_)
	{
		base.SetStoreItem (storeItem_);

		if (storeItem.itemDefinition.itemCustomStoreData != null) 
		{
			// Total is stored as a string and reformatted with group separators, for example 25000
			// as 25,000 in an English culture.
			labelTotalCoins.text = int.Parse((string)storeItem.itemDefinition.itemCustomStoreData["Total"]).ToString ("N0");

			// Only the CoinsOffer category shows the coins icon; any other category shows cash.
			if(storeItem.itemDefinition.itemCategory == "CoinsOffer")
			{
				imageCoins.gameObject.SetActive(true);
				imageCash.gameObject.SetActive(false);
			}
			else
			{
				imageCoins.gameObject.SetActive(false);
				imageCash.gameObject.SetActive(true);
			}
		}
	}

	public override void OnFacebookLinkClicked()
	{
		GameEngineSingleton<GameEngineAudio>.Instance.Click(false);

		if (GameEngineSingleton<PlayerAccount>.Instance.IsUserLoggedIn () && GameEngineSingleton<PlayerAccount>.Instance.userProfile.IsFacebookAccount ()) 
		{
			GameEngineSingleton<GameEngineAnalytics>.Instance.AddVirtualCurrency(storeItem.itemDefinition, null);

			GameEngineSingleton<GameEngineAudio>.Instance.Click(false);
			panelItems.menu.ShowSpinner();
			GameEngineSingleton<PlayerAccount>.Instance.GrantItem(storeItem.itemDefinition, OnGranted, OnGrantError);
			UpdateAllItems();
		} 
		else
		{
			MenuManagerMainScene menuManager = GameObject.Find ("MenuManager").GetComponent<MenuManagerMainScene>();

			menuManager.PushMenu(menuManager.menuLoginZendator, null, () => {menuManager.menuLoginZendator.OnLoginFacebook();}, null, () => { UpdateAllItems ();} );
		}
	}
}
