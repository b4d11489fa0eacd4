/*
 * Skateboard tile that hides the description and shows the owned button only for unlocked boards.
 * It draws bars for the board's max speed, ground rotation and air rotation factors against the
 * min and max values held by Items.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopItemSkateboard : ShopItemPurchaseVirtual
{
	public RectTransform barSpeedFrame;
	public RectTransform barSpeedFill;
	public RectTransform barGroundFrame;
	public RectTransform barGroundFill;
	public RectTransform barAirFrame;
	public RectTransform barAirFill;
	public RectTransform buttonOwn;

	public override void SetStoreItem (GameEngineStoreItem storeItem_)
	{
		base.SetStoreItem (storeItem_);

		labelDescription.gameObject.SetActive (false);

		UpdateLayout ();

		// Shown for an owned board only, so a reused tile hides it again.
		buttonOwn.gameObject.SetActive(false);
		if (storeItem.itemDefinition.unlocked) 
		{
			buttonOwn.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Bar widths depend on the frame width, so a resize redraws them.
	/// </summary>
	void OnRectTransformDimensionsChange()
	{
		UpdateLayout ();
	}

	void UpdateLayout()
	{
		// Resize events can arrive before SetStoreItem has run or before Items exists.
		if (storeItem == null || GameEngineSingleton<Items>.Instance == null) 
		{
			return;
		}

		// The item definition must be a SkateboardDefinition, or the cast throws.
		SkateboardDefinition skateboard = (SkateboardDefinition)storeItem.itemDefinition;

		UpdateGraph (GameEngineSingleton<Items>.Instance.minMaxSpeed, GameEngineSingleton<Items>.Instance.maxMaxSpeed, skateboard.factorMaxSpeed, barSpeedFrame, barSpeedFill);
		UpdateGraph (GameEngineSingleton<Items>.Instance.minRotationGround, GameEngineSingleton<Items>.Instance.maxRotationGround, skateboard.factorRotationGround, barGroundFrame, barGroundFill);
		UpdateGraph (GameEngineSingleton<Items>.Instance.minRotationAir, GameEngineSingleton<Items>.Instance.maxRotationAir, skateboard.factorRotationAir, barAirFrame, barAirFill);
	}
}
