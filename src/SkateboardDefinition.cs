using UnityEngine;
using PlayFab.ClientModels;

[System.Serializable]
[CreateAssetMenu(fileName = "SkateboardDefinition", menuName = "Zendator/Create Skateboard Definition", order = 1)]
public class SkateboardDefinition : ItemDefinition {

	public Sprite previewSprite;
	public Texture texture;
	public GameObject prefabSkateboard;

	public float factorMaxSpeed;
	public float factorRotationGround;
	public float factorRotationAir;

	public bool hover;

	/// <summary>
	/// Catalogue custom data overrides the inspector speed and rotation factors. A key that is
	/// absent leaves the asset value unchanged. Each present value must be a dot-decimal
	/// string, read alike in every culture, or it throws.
	/// </summary>
	public override void OnCatalogItemReceived(CatalogItem catalogItem)
	{
		base.OnCatalogItemReceived (catalogItem);
		if ((itemCustomStoreData != null) && (itemCustomStoreData.ContainsKey ("factorMaxSpeed"))) factorMaxSpeed = float.Parse ((string)(itemCustomStoreData ["factorMaxSpeed"]), System.Globalization.CultureInfo.InvariantCulture);
		if ((itemCustomStoreData != null) && (itemCustomStoreData.ContainsKey ("factorRotationGround"))) factorRotationGround = float.Parse ((string)(itemCustomStoreData ["factorRotationGround"]), System.Globalization.CultureInfo.InvariantCulture);
		if ((itemCustomStoreData != null) && (itemCustomStoreData.ContainsKey ("factorRotationAir"))) factorRotationAir = float.Parse ((string)(itemCustomStoreData ["factorRotationAir"]), System.Globalization.CultureInfo.InvariantCulture);
	}

}
