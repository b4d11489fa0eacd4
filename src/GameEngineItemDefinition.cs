/*
 * Describes one catalog item as a ScriptableObject asset and tracks the instances of it the player
 * owns. Designer-set fields are combined with data pushed from PlayFab. InitItem resets the
 * runtime state, OnCatalogItemReceived copies prices, bundle contents, texts, tags and
 * stackability, and AddInstance and ConsumeInstance keep the instances list and instancesCount in
 * step. Unlock state comes from the item type, from owned instances, or from a flag cached in
 * GameEngineStorage for offline play. Availability and virtual-currency purchase checks read the
 * instances and the catalog prices. GameEngineItemInstance holds one owned instance with its
 * remaining uses and custom data.
 */
using System;

using UnityEngine;

using System.Collections.Generic;

using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;

/// <summary>
/// One owned copy of an item as received from the server; itemDefinition links back to the
/// definition whose instances list holds it.
/// </summary>
public class GameEngineItemInstance
{
    /// <summary>
    /// usageLeft is 0 when the server sent no remaining uses; the definition's RemainingUses sums
    /// this field over all instances.
    /// </summary>
    public int usageLeft;
    public Dictionary<string, string> customData;
    public string instanceId;
    public GameEngineItemDefinition itemDefinition;

    /// <summary>
    /// customData is only sure to be non-null until AddInstance assigns the server's CustomData
    /// over it.
    /// </summary>
    public GameEngineItemInstance()
    {
        // Ensure that will have an always valid customData object
        customData = new Dictionary<string, string>();
    }
}

/// <summary>
/// The items manager's AddItem calls InitItem before the definition is used, which resets the
/// runtime lists and flags declared below.
/// </summary>
[Serializable]
[CreateAssetMenu(fileName = "GameEngineItemDefinition", menuName = "Zendator/Create GameEngineItemDefinition", order = 1)]
public class GameEngineItemDefinition : ScriptableObject
{
    // --------------------------------------------------
    // Item types
    // --------------------------------------------------
    public enum ItemType
    {
        AlwaysUnlocked,
        Purchasable,
        Rewardable,
        VideoWatch,
        FacebookLike,
        TwitterLike,
        RateApp,
        Spin,
        Grantable,
        FacebookAccount,
        RechargeGrantable
    }

    // --------------------------------------------------
    // Matching the playfab API
    // --------------------------------------------------
    [Header("Base Item")]
    public string itemID;
    public string itemName;
    public string itemCategory;
    public ItemType itemType;
    public bool itemIsCloudEnabled;
    /// <summary>
    /// Reset to empty by InitItem and overwritten with the catalog's Tags in OnCatalogItemReceived.
    /// </summary>
    public List<string> tags;

    /// <summary>
    /// A value of -1 means no achievement; RewardUnlocked only unlocks one when this differs from
    /// -1.
    /// </summary>
    [Header("Achivements")]
    public int achievementID = -1;

    [Header("Analytics")]
    public string itemAnalyticsName;
    public string itemAnalyticsType;

    // --------------------------------------------------
    // Item representation
    // --------------------------------------------------
    [Header("Item Representation")]
    public string itemDescription;
    public Sprite itemSprite;
    public string itemSpriteText;
    public Color itemSpriteTextColor;
    public bool itemIsActivatable;
    public bool itemActivatedOnUnlock;
    public string itemGroupTag;
    public Color itemNodeColorOverride;
    public AudioClip audioClipPurchased;
    public GameEngineShopItem prefabNodeItem;
    /// <summary>
    /// Filled only when the catalog's CustomData string is non-empty, parsed as a JSON object;
    /// otherwise it keeps its previous value.
    /// </summary>
    public Dictionary<string, object> itemCustomStoreData;

    // --------------------------------------------------
    // Available Definition
    // --------------------------------------------------
    public enum ItemAvailable
    {
        Always,
        OwnsInstance,
        DoesntOwnInstance,
        HasVirtualCurrency,
        DoesntOwnInstanceAndHasVirtualCurrency,
        Never
    }

    [Header("Available Definition")]
    public ItemAvailable itemAvailable;
    /// <summary>
    /// itemPurchasable is only compared against DoesntOwnInstanceAndHasVirtualCurrency, in
    /// IsPurchasableWithVirtualCurrency, which then refuses purchase once any instance is owned.
    /// </summary>
    public ItemAvailable itemPurchasable;

    // --------------------------------------------------
    // Reward Definition
    // --------------------------------------------------
    [Header("Reward Definition")]
    public RewardCondition rewardCondition;
    public bool rewardShowMessageOnUnlock;

    /// <summary>
    /// Set by RewardUnlocked so AccountForReward skips this item for the rest of the session even
    /// while unlocked is still false; cleared only by InitItem.
    /// </summary>
    [HideInInspector]
    public bool rewardUnlockedInThisSession;

    // --------------------------------------------------
    // Purchase Definition
    // --------------------------------------------------
    [Header("Purchase Definition")]
    public GameEngineStoreItemPrices catalogPrices;
    /// <summary>
    /// Replaced wholesale by the catalog bundle's dictionary when one is sent.
    /// </summary>
    public Dictionary<string, uint> bundledVirtualCurrencies;
    public List<GameEngineItemDefinition> bundledItems;

    // --------------------------------------------------
    // Offline availability
    // --------------------------------------------------
    [Header("Offline")]
    public bool cacheUnlockForOffline;

    public bool unlocked
    {
        get
        {
            // AlwaysUnlocked items count as unlocked with no instances; any other type needs at
            // least one owned instance.
            if (ItemType.AlwaysUnlocked == itemType)
                return true;
            if (null != instances && instances.Count > 0)
            {
                return true;
            }
            return false;
        }
    }
    public bool unlockedOrOfflineCacheUnlocked
    {
        get
        {
            if (unlocked)
                return true;
            // Reads the flag written by SetCacheUnlockForOffline under the same key,
            // RewardOfflineCache_ plus itemID, defaulting to false.
            return GameEngineSingleton<GameEngineStorage>.Instance.plist.getBool("RewardOfflineCache_" + itemID, false);
        }
    }
    public void SetCacheUnlockForOffline()
    {
        // Only items flagged cacheUnlockForOffline persist the unlock, and storage is saved at
        // once so the flag survives a restart.
        if (cacheUnlockForOffline)
        {
            Debug.Log("GameEngineItemDefinition: Save offline unlocked for " + itemID);
            GameEngineSingleton<GameEngineStorage>.Instance.plist.setBool("RewardOfflineCache_" + itemID, true);
            GameEngineSingleton<GameEngineStorage>.Instance.Save();
        }
    }

    // --------------------------------------------------
    // Receive
    // --------------------------------------------------
    [HideInInspector]
    public bool configurationReceived;

    // --------------------------------------------------
    // Instances
    // --------------------------------------------------
    [ReadOnly]
    public int instancesCount;

    [ReadOnly]
    public List<GameEngineItemInstance> instances;

    /// <summary>
    /// Ids of non-stackable instances consumed locally; AddInstance refuses these ids so a later
    /// server refresh cannot add a consumed copy back.
    /// </summary>
    [ReadOnly]
    public List<string> claimedInstances;
    [ReadOnly]
    public bool isStackable;

    /// <summary>
    /// The getter returns this field, not the stored value; the setter also writes ItemActive_ plus
    /// the asset name to storage, and InitItem sets the field back to false.
    /// </summary>
    private bool active_;

    // --------------------------------------------------
    public void InitItem()
    {
        configurationReceived = false;

        // Prices are reset and the reward condition linked to this item before any catalog data
        // arrives. RemoveAllInstances and the new lists mean a second InitItem drops owned and
        // claimed instances.
        catalogPrices.Reset();

        rewardCondition.item = this;
        rewardUnlockedInThisSession = false;
        active_ = false;
        tags = new List<string>();

        RemoveAllInstances();
        
        claimedInstances = new List<string>();
        
        bundledVirtualCurrencies = new Dictionary<string, uint>();
        bundledItems = new List<GameEngineItemDefinition>();
    }

    // --------------------------------------------------
    public void Sync(int value)
    {
        rewardCondition.Sync(value);
    }

    // --------------------------------------------------
    public bool active
    {
        get
        {
            return active_;
        }
        set
        {
            active_ = value;
            // The key uses the asset name, not itemID as the offline cache key does.
            GameEngineSingleton<GameEngineStorage>.Instance.plist.setBool("ItemActive_" + name, value);
        }
    }

    // --------------------------------------------------
    public bool ShouldSyncItem()
    {
        // Only reward-style items with a non-empty id and a positive valueRequired are synced; for
        // example a Spin item with valueRequired 3 returns true, while a Purchasable or
        // AlwaysUnlocked item never does.
        if (string.IsNullOrEmpty(itemID))
            return false;

        switch(itemType)
        {
            case ItemType.AlwaysUnlocked:
            case ItemType.Purchasable:
                return false;
            default:
            {
                if (rewardCondition.valueRequired > 0)
                    return true;
                break;
            }
        }

        return false;
    }

    // --------------------------------------------------
    public virtual void RemoveAllInstances()
    {
        // Assigns a new list instead of clearing the old one, so a caller still holding the old
        // list keeps its contents.
        instances = new List<GameEngineItemInstance>();
        instancesCount = 0;
    }

    // --------------------------------------------------
    public virtual void ConsumeInstance(GameEngineItemInstance itemInstance)
    {
        // Stackable items keep their instances in the list; non-stackable ones are removed and
        // their id remembered as claimed so AddInstance will not restore them.
        if (!isStackable)
        {
            if (instances.Contains(itemInstance))
                instances.Remove(itemInstance);

            if (!claimedInstances.Contains(itemInstance.instanceId))
                 claimedInstances.Add(itemInstance.instanceId);
        }

        instancesCount = instances.Count;
    }

    // --------------------------------------------------
    public virtual void AddInstance(ItemInstance itemInstance)
    {
        // A duplicate id only refreshes usageLeft: an instance already listed with 3 uses and
        // received again with RemainingUses 5 becomes 5, and no second entry is added.
        if (!isStackable && claimedInstances.Contains(itemInstance.ItemInstanceId))
        {
            Debug.LogWarning("GameEngineItemDefinition: skip already claimed item instance " + itemInstance.ItemInstanceId);
            return;
        }

        foreach (GameEngineItemInstance gInstance in instances)
        {
            if (gInstance.instanceId == itemInstance.ItemInstanceId)
            {
                gInstance.usageLeft = itemInstance.RemainingUses == null ? 0 : (int)itemInstance.RemainingUses;
                Debug.LogWarning("GameEngineItemDefinition: skip already added item instance " + itemInstance.ItemInstanceId);
                return;
            }
        }

        GameEngineItemInstance instance = new GameEngineItemInstance();

        instance.itemDefinition = this;
        instance.customData = itemInstance.CustomData;
        instance.instanceId = itemInstance.ItemInstanceId;
        instance.usageLeft = itemInstance.RemainingUses == null ? 0 : (int)itemInstance.RemainingUses;

        instances.Add(instance);
        instancesCount = instances.Count;
    }

    // --------------------------------------------------
    public virtual void OnCatalogItemReceived(CatalogItem catalogItem)
    {
        catalogPrices.SetFromCatalogItem(catalogItem);

        // Bundled currencies keep their previous value when the catalog has none, while
        // bundledItems below is always rebuilt.
        if (null != catalogItem.Bundle && null != catalogItem.Bundle.BundledVirtualCurrencies)
        {
            bundledVirtualCurrencies = catalogItem.Bundle.BundledVirtualCurrencies;
        }

        // Create all catalog items
        bundledItems = new List<GameEngineItemDefinition>();

        if (null != catalogItem.Bundle && null != catalogItem.Bundle.BundledItems)
        {
            foreach (String bundledItemId in catalogItem.Bundle.BundledItems)
            {
                // Bundle ids with no matching definition in Items are dropped, so a bundled item
                // is only listed if Items already holds its definition.
                GameEngineItemDefinition existingItem = GameEngineSingleton<Items>.Instance.GetItemDefinitionByID(bundledItemId);

                if (null != existingItem)
                {
                    bundledItems.Add(existingItem);
                }
            }
        }

        if (!string.IsNullOrEmpty(catalogItem.DisplayName))
            itemName = catalogItem.DisplayName;

        if (!string.IsNullOrEmpty(catalogItem.Description))
            itemDescription = catalogItem.Description;

        if (!string.IsNullOrEmpty(catalogItem.CustomData))
            itemCustomStoreData = PlayFabSimpleJson.DeserializeObject<Dictionary<string, object>>(catalogItem.CustomData);

        // Tags and stackability are overwritten in every case, unlike name and description, which
        // keep the asset's values when the catalog field is empty.
        tags = catalogItem.Tags;
        isStackable = catalogItem.IsStackable;

        // Set last, so it only turns true once every catalog field above has been applied.
        configurationReceived = true;
    }

    // --------------------------------------------------
    public int RemainingUses()
    {
        // Example: instances with usageLeft 2, 0 and 3 give a total of 5.
        int total = 0;

        foreach (GameEngineItemInstance instance in instances)
        {
            total += instance.usageLeft;
        }
        return total;
    }

    // --------------------------------------------------
    public virtual bool IsAvailable(GameEngineStoreItemPrices prices = null)
    {
        if (null == prices)
            prices = catalogPrices;

        // Only Always, OwnsInstance and DoesntOwnInstance can return true; every other value falls
        // through to false.
        switch (itemAvailable)
        {
            case ItemAvailable.Always: return true;
            case ItemAvailable.OwnsInstance: return instances.Count > 0;
            case ItemAvailable.DoesntOwnInstance: return instances.Count == 0;
        }
        return false;
    }

    // --------------------------------------------------
    public virtual bool IsPurchasableWithVirtualCurrency(GameEngineStoreItemPrices prices = null)
    {
        // Checks go from item type to the price flags to ownership, and only then ask
        // PlayerAccount whether the chosen prices can be funded.
        if (ItemType.AlwaysUnlocked == itemType)
            return false;

        if (null == prices)
            prices = catalogPrices;

        if (!prices.purchaseAble || !prices.purchaseWithVirtualCurrency)
            return false;

        if (itemPurchasable == ItemAvailable.DoesntOwnInstanceAndHasVirtualCurrency && instances.Count > 0)
            return false;

        return GameEngineSingleton<PlayerAccount>.Instance.IsItemFundable(this, prices);
    }

    // --------------------------------------------------
    public int availableInSeconds
    {
        get
        {
            // Returns -1 when no wait applies and 0 when affordable now. Example: balance 10 and
            // price 10 gives 0, price 0 gives -1, and balance 4 with a recharge time 90 seconds
            // ahead gives 90; a recharge time already past clamps to 0.
            if (GameEngineSingleton<PlayerAccount>.Instance.GetVirtualCurrencyBalance(catalogPrices.purchaseCurrencyID) >= catalogPrices.purchasePrice)
            {
                if (0 == catalogPrices.purchasePrice)
                    return -1;
                return 0;
            }
            if (GameEngineSingleton<PlayerAccount>.Instance.userProfile.userVirtualCurrencyRechargeTimes.ContainsKey(catalogPrices.purchaseCurrencyID))
            {
                System.DateTime rechargeTime = GameEngineSingleton<PlayerAccount>.Instance.userProfile.userVirtualCurrencyRechargeTimes[catalogPrices.purchaseCurrencyID].RechargeTime;
                System.DateTime utcNow = System.DateTime.UtcNow;
                int secondsUntilRecharge = (int)(rechargeTime - utcNow).TotalSeconds;
                return Math.Max(secondsUntilRecharge, 0);
            }
            return -1;
        }
    }
}
