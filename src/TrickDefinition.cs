/*
 * Catalogue item for a trick, carrying its animation, board motion and scoring settings, with a
 * use count kept in storage; catalogue custom data may override pointsPerSecond.
 */
using System;
using UnityEngine;

using PlayFab.ClientModels;
using PlayFab;

[System.Serializable]
public class TrickDefinition : ItemDefinition {

	/// <summary>
	/// Keyed by the asset name plus "Count", so assets with the same name share one counter; a
	/// count never saved reads as 0.
	/// </summary>
	public int trickUsedCount 
	{

		get
		{
			return GameEngineSingleton<GameEngineStorage>.Instance.plist.getInt(name+"Count",0);
		}
		set{ GameEngineSingleton<GameEngineStorage>.Instance.plist.setInt(name+"Count",value);}
	}

	[Header("Trick data")]
	public int trickNo;
	public string trickName;
	public Stick.AnimationState animationState;
	public Stick.AnimationState animationStateTrickEnd;
	public float boardRotateSpeed;
	public float boardToFeetYCorrection;
	public Vector3 boardRotation;
	public int pointsPerSecond;
	public bool ignoreRotationForScore;
	public Sprite joypadIcon;
	public bool restrictCombo;


	public override void OnCatalogItemReceived(CatalogItem catalogItem)
	{
		base.OnCatalogItemReceived (catalogItem);
		// The value must be an integer string, or int.Parse throws; a missing key keeps the asset
		// value.
		if ((itemCustomStoreData != null) && (itemCustomStoreData.ContainsKey ("pointsPerSecond"))) pointsPerSecond = int.Parse ((string)(itemCustomStoreData ["pointsPerSecond"]));
	}
}
