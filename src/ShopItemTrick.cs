/*
 * Trick tile that hides the description and shows the owned button only for unlocked tricks. It
 * draws one points-per-second bar against the limits held by Items and fills a PanelInfoTrick for
 * the info panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopItemTrick : ShopItemPurchaseVirtual
{
	public RectTransform barPPSFrame;
	public RectTransform barPPSFill;
	public RectTransform buttonOwn;

	public override void Awake ()
	{
		base.Awake ();
	}

	public override void SetStoreItem (GameEngineStoreItem storeItem_)
	{
		base.SetStoreItem (storeItem_);

		labelDescription.gameObject.SetActive (false);

		UpdateLayout ();

		buttonOwn.gameObject.SetActive(false);
		if(storeItem.itemDefinition.unlocked)
		{
			buttonOwn.gameObject.SetActive(true);
		}
	}

	void OnRectTransformDimensionsChange()
	{
		UpdateLayout ();
	}

	void UpdateLayout()
	{
		// Resize events can arrive before an item is set or before Items exists.
		if (storeItem == null || GameEngineSingleton<Items>.Instance == null) 
		{
			return;
		}

		// The definition must be a TrickDefinition, or the cast throws.
		TrickDefinition trick = (TrickDefinition)storeItem.itemDefinition;

		UpdateGraph (GameEngineSingleton<Items>.Instance.minPointsPerSecond, GameEngineSingleton<Items>.Instance.maxPointsPerSecond, trick.pointsPerSecond, barPPSFrame, barPPSFill);
	}

	public override void ShowInfoPanel ()
	{
		// panelInfo must carry a PanelInfoTrick component.
		panelInfo.GetComponent<PanelInfoTrick> ().Rebuild ((TrickDefinition)storeItem.itemDefinition);
	}

	public override void Update ()
	{
		base.Update ();
	}
}
