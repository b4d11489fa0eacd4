using UnityEngine;
using PlayFab.ClientModels;

[System.Serializable]
[CreateAssetMenu(fileName = "CharacterDefinition", menuName = "Zendator/Create Character Definition", order = 1)]
public class CharacterDefinition : ItemDefinition {
	
	public GameEngineAnimatedCharacter prefabAnimatedCharacter;

	public float factorAcceleration;
	public float factorOllieJumpHeight;

	public bool isGirl;
	public bool isGhost;



	/// <summary>
	/// Catalogue custom data overrides the inspector values, and a missing key keeps the asset
	/// value. Values must be dot-decimal strings, read alike in every culture, or it throws.
	/// </summary>
	public override void OnCatalogItemReceived(CatalogItem catalogItem)
	{
		base.OnCatalogItemReceived (catalogItem);
		if ((itemCustomStoreData != null) && (itemCustomStoreData.ContainsKey ("factorAcceleration"))) factorAcceleration = float.Parse ((string)(itemCustomStoreData ["factorAcceleration"]), System.Globalization.CultureInfo.InvariantCulture);
		if ((itemCustomStoreData != null) && (itemCustomStoreData.ContainsKey ("factorOllieJumpHeight"))) factorOllieJumpHeight = float.Parse ((string)(itemCustomStoreData ["factorOllieJumpHeight"]), System.Globalization.CultureInfo.InvariantCulture);
	}


}
