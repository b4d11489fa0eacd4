/*
 * Serializable settings for one shop category: name, title and header prefab.
 */
using UnityEngine;

[System.Serializable]
public class GameEngineShopPanelCategory
{
	public string categoryName;
	public string categoryTitle;
	public GameEngineShopCategoryPanel prefabCategoryPanel;
}
