/*
 * Header row for a shop category: remembers the category, tints its Image with the item's colour
 * override and shows the category title.
 */
using UnityEngine;

using UnityEngine.UI;

public class GameEngineShopCategoryPanel : MonoBehaviour
{
	public GameEngineShopPanelCategory category;

	public void SetCategoryItem(GameEngineShopPanelCategory categoryItem, GameEngineItemDefinition item)
	{
		category = categoryItem;
		GetComponent<Image>().color = item.itemNodeColorOverride;
		GetComponentInChildren<Text>().text = categoryItem.categoryTitle;
	}

}
