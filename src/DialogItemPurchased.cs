/*
 * Fills and runs the dialog shown after a purchase: ShowPurchasedItem sets the labels and image
 * from a store item, OnMenuOpened then plays the item's purchase sound, and the action button pops
 * the menu, which closes and destroys the dialog. ShowPurchasedItem must run before the menu
 * opens, because OnMenuOpened reads the item definition it stores.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogItemPurchased : Menu {
	private MenuManager menuManager;
	public Text labelAction;
	public Text labelTopHeader;
	public Text labelHeader;
	public Text labelDescription;
	public Image image;
	public AudioClip audio;
	private GameEngineItemDefinition itemDefinition;

	public RectTransform panelBundle;
	public Text labelBundle;
	public Image imageBundleCoins;
	public Image imageBundleCash;

	public override void Awake ()
	{
		base.Awake ();
		// Found once by scene object name, so an object named MenuManager must exist when the
		// dialog wakes.
		menuManager = GameObject.Find ("MenuManager").GetComponent<MenuManager>();
	} 

	public void ShowPurchasedItem(GameEngineStoreItem storeItem)
	{
		itemDefinition = storeItem.itemDefinition;

		// The bundle panel starts hidden, so only currency purchases that carry bundled amounts
		// show it.
		panelBundle.gameObject.SetActive (false);

		switch (itemDefinition.itemCategory)
		{
		case "Coins":
		case "Cash":
			labelTopHeader.text = "YOU PIMPED YOUR BALANCE";
			labelHeader.text = itemDefinition.itemName;
			imageBundleCoins.gameObject.SetActive (false);
			imageBundleCash.gameObject.SetActive (false);


			if ((storeItem.itemDefinition.bundledVirtualCurrencies != null) && (storeItem.itemDefinition.bundledVirtualCurrencies.Count > 0)) 
			{
				panelBundle.gameObject.SetActive (true);
				// Cash ("CA") is checked before coins ("CN"), so a bundle holding both shows only
				// the cash amount, formatted with thousands separators, e.g. 12500 as "12,500".
				if (storeItem.itemDefinition.bundledVirtualCurrencies.ContainsKey ("CA")) {
					labelBundle.text = storeItem.itemDefinition.bundledVirtualCurrencies ["CA"].ToString ("N0");
					imageBundleCash.gameObject.SetActive (true);
				} else if (storeItem.itemDefinition.bundledVirtualCurrencies.ContainsKey ("CN")) {
					labelBundle.text = storeItem.itemDefinition.bundledVirtualCurrencies ["CN"].ToString ("N0");
					imageBundleCoins.gameObject.SetActive (true);
				}

			}

			labelDescription.text = "Congratulations! Have fun!";
			image.sprite = itemDefinition.itemSprite;
			break;
		default:
			labelTopHeader.text = "YOU GOT A NEW ITEM";
			labelHeader.text = itemDefinition.itemName;
			labelDescription.text = "Congratulations! Have fun with your item!";
			image.sprite = itemDefinition.itemSprite;
			break;
		}



	}


	public override void OnMenuOpen ()
	{
		base.OnMenuOpen ();


	}

	public override void OnMenuOpened ()
	{
		base.OnMenuOpened();
		if (itemDefinition.audioClipPurchased != null) 	GameEngineSingleton<GameEngineAudio>.Instance.PlayOneShot (itemDefinition.audioClipPurchased, true);


	}

	public override void OnMenuClosed ()
	{
		// Each closing destroys the dialog, so every purchase needs a new instance.
		Destroy (this.gameObject);
	}

	public void OnActionClicked()
	{
		GameEngineSingleton<GameEngineAudio>.Instance.Click (false);	
		menuManager.PopMenu(false);
	}
}
