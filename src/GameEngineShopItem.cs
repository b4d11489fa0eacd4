/*
 * Base row for one shop item. SetStoreItem fills the name, description, preview sprite, usage
 * count and sales text from the store item, then hides every action button so that subclasses can
 * call it first and enable only the buttons their item type needs. GetFocusable and
 * UpdateFocusable keep controller selection on a visible button, and the SetNavigation methods
 * pass navigation targets down to child GameEngineFocusable components. UpdateAllItems raises
 * onUpdate so whoever owns the rows can refresh them, and the empty virtuals are hooks for
 * subclasses.
 */
using UnityEngine;

using UnityEngine.UI;

public class GameEngineShopItem : MonoBehaviour
{
	public Image					imagePreview;
	public Text						labelName;
	public Text						labelDescription;
	public Text						labelImageText;
	public RectTransform			panelUsage;
	public Text						labelUsageLeft;
	public bool						showEmptyUsage = false;
	public RectTransform			panelInfo;
	public RectTransform			viewport;
	public Button					buttonForFocusNavigation;
	public RectTransform			contentTransform;
	public RectTransform			rectTransform;
	
	public Button[]					actionButtons;
	
	[HideInInspector]
	public GameEngineStoreItem		storeItem;
	/// <summary>
	/// Subclass click handlers go through panelItems.menu for the spinner, so this must be set
	/// before any button is used.
	/// </summary>
	[HideInInspector]
	public GameEngineShopPanel		panelItems;
	
	private Image					image;
	
	public Text labelSalesText;
	public RectTransform panelSalesText;

	public virtual void Awake()
	{
		// May be null when the row has no Image component; SetStoreItem checks for that before
		// tinting.
		image = GetComponent <Image>();
		rectTransform = GetComponent<RectTransform>();
	}
	
	public virtual void SetStoreItem(GameEngineStoreItem storeItem_)
	{
		storeItem = storeItem_;
		if(image != null) image.color = storeItem.itemDefinition.itemNodeColorOverride;

		labelName.text = storeItem.itemDefinition.itemName.ToUpper();
		labelDescription.text = storeItem.itemDefinition.itemDescription;
		if(string.IsNullOrEmpty(labelDescription.text))
		{
			labelDescription.gameObject.SetActive(false);
		}
		else
		{
			labelDescription.gameObject.SetActive(true);
		}

		// The image caption is shown only when the item has both a sprite and sprite text.
		labelImageText.gameObject.SetActive(false);
		if(storeItem.itemDefinition.itemSprite != null)
		{
			imagePreview.sprite = storeItem.itemDefinition.itemSprite;

			if(!string.IsNullOrEmpty(storeItem.itemDefinition.itemSpriteText))
			{
				labelImageText.text = storeItem.itemDefinition.itemSpriteText;
				labelImageText.color = storeItem.itemDefinition.itemSpriteTextColor;
				labelImageText.gameObject.SetActive(true);
			}
		}


		foreach(Button button in actionButtons)
		{
			button.gameObject.SetActive(false);
		}
		
		// A cloud-enabled item with no configuration yet hides the whole row and returns early, so
		// usage and sales text are left as they were.
		if(storeItem.itemDefinition.itemIsCloudEnabled && storeItem.itemDefinition.configurationReceived == false)
		{
			gameObject.SetActive(false);
			return;
		}
		else
		{
			gameObject.SetActive(true);
		}
		
		if(panelUsage != null)
		{
			// Zero remaining uses hides the usage panel unless showEmptyUsage is set; 3 uses shows
			// "3 left".
			if(storeItem.itemDefinition.RemainingUses() == 0 && showEmptyUsage==false)
			{
				panelUsage.gameObject.SetActive(false);
			}
			else
			{
				panelUsage.gameObject.SetActive(true);
				labelUsageLeft.text = "" + storeItem.itemDefinition.RemainingUses() + " left";
			}
		}

		panelSalesText.gameObject.SetActive(false);

		// The store item's own customData wins over the definition's itemCustomStoreData: with
		// "SALE" on the definition and "50% OFF" on the store item, "50% OFF" is shown. If both
		// are empty, the panel stays hidden.
		string salesText = string.Empty;
		if(storeItem.itemDefinition.itemCustomStoreData != null)
		{
			if(storeItem.itemDefinition.itemCustomStoreData.ContainsKey("SalesText"))
			{
				salesText = storeItem.itemDefinition.itemCustomStoreData["SalesText"].ToString();
			}
		}

		if(storeItem.customData != null)
		{
			if(storeItem.customData.ContainsKey("SalesText"))
			{
				salesText = storeItem.customData["SalesText"].ToString();
			}
		}

		if(!string.IsNullOrEmpty(salesText))
		{
			labelSalesText.text = salesText;
			panelSalesText.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// The first loop shows buttonForFocusNavigation only when no other action button is active, so
	/// the row always keeps something to focus. With ifActiveOnly, the second loop goes on only
	/// when the selected object is one of these buttons and that button is inactive. It then
	/// returns the first active action button. Without ifActiveOnly it returns the first active
	/// button at once, and it returns null when none is active.
	/// </summary>
	public Selectable GetFocusable(bool ifActiveOnly = false)
	{
		bool anyFound = false;
		foreach(Button button in actionButtons)
		{
			if(button == buttonForFocusNavigation) continue;

			if(button.gameObject.activeSelf)
			{
				anyFound = true;
				break;
			}
		}
		
		if(anyFound == false)
		{
			buttonForFocusNavigation.gameObject.SetActive(true);
		}
		else
		{
			buttonForFocusNavigation.gameObject.SetActive(false);
		}
		bool found = false;
		foreach(Button button in actionButtons)
		{
			if(found)
			{
				break;
			}
			if(ifActiveOnly)
			{
				if(GameEngineSingleton<GameEngineInput>.Instance.selectedGameObject != button.gameObject)
				{
					continue;
				}
				if(GameEngineSingleton<GameEngineInput>.Instance.selectedGameObject.activeSelf)
				{
					continue;
				}
			}
			
			foreach(Button actionButton in actionButtons)
			{
				if(actionButton.gameObject.activeSelf)
				{
					found = true;
					return actionButton;
				}
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Moves selection only when it sits on one of this row's buttons that has just been hidden;
	/// any other selection is left alone.
	/// </summary>
	public virtual void UpdateFocusable()
	{
		Selectable firstActiveObject = GetFocusable(true);
		if(firstActiveObject != null)
		{
			GameEngineSingleton<GameEngineInput>.Instance.selectedGameObject = firstActiveObject.gameObject;
		}
	}
	
	public virtual void UpdateActiveState()
	{
	}
	
	public virtual void Update()
	{
	}
	
	/// <summary>
	/// Subclasses also schedule this by name with Invoke, so renaming it breaks those calls.
	/// </summary>
	public virtual void UpdateAllItems()
	{
		if(onUpdate != null)
		{
			onUpdate();
		}
	}

	public delegate void onUpdateDelegate();
	public onUpdateDelegate onUpdate;

	/// <summary>
	/// GetComponentsInChildren without includeInactive skips inactive children, so buttons hidden
	/// at this point get no new navigation target.
	/// </summary>
	public void SetNavigationUp(Selectable next)
	{
		GameEngineFocusable[] focusables = GetComponentsInChildren<GameEngineFocusable>();
		foreach(GameEngineFocusable f in focusables)
		{
			f.SetNavigationUp(next);
		}
	}
	
	public void SetNavigationDown(Selectable next)
	{
		GameEngineFocusable[] focusables = GetComponentsInChildren<GameEngineFocusable>();
		foreach(GameEngineFocusable f in focusables)
		{
			f.SetNavigationDown(next);
		}
	}
	
	public void SetNavigationLeft(Selectable next)
	{
		GameEngineFocusable[] focusables = GetComponentsInChildren<GameEngineFocusable>();
		foreach(GameEngineFocusable f in focusables)
		{
			f.SetNavigationLeft(next);
		}
	}
	
	public void SetNavigationRight(Selectable next)
	{
		GameEngineFocusable[] focusables = GetComponentsInChildren<GameEngineFocusable>();
		foreach(GameEngineFocusable f in focusables)
		{
			f.SetNavigationRight(next);
		}
	}

	/// <summary>
	/// ShowInfoPanel runs only when the panel opens, and after it has been activated.
	/// </summary>
	public void OnInfoClicked()
	{
		if(panelInfo == null) return;

		GameEngineSingleton<GameEngineAudio>.Instance.Click();
		if(panelInfo.gameObject.activeSelf == false)
		{
			panelInfo.gameObject.SetActive(true);
			ShowInfoPanel();
		}
		else
		{
			panelInfo.gameObject.SetActive(false);
		}
	}
	
	public virtual void ShowInfoPanel()
	{
	}

	/// <summary>
	/// Hook for buying a different store item from this row; purchase subclasses override it.
	/// </summary>
	public virtual void PurchaseOverride(GameEngineStoreItem storeItem)
	{
	}
}
