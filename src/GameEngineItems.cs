/*
 * Generic singleton base that holds the item definitions and turns gameplay events into reward
 * unlocks. AddItem initializes each definition before storing it. AccountForReward increments
 * matching reward counters and calls RewardUnlocked once a counter reaches its target; that caches
 * the unlock offline, grants the item through PlayerAccount, raises a persisted new-reward flag,
 * fires onItemUnlockedByReward and may unlock an achievement. The other methods read the list for
 * unlock text, progress percentages, lookup by id and resetting instances.
 */
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using UnityEngine;

[Prefab("Items")]
public class GameEngineItems<T> : GameEngineSingleton<T> where T : GameEngineSingleton<T>
{
    // --------------------------------------------------
    // Virtual Items
    // --------------------------------------------------
	public List<GameEngineItemDefinition> items;

    public bool isNewRewardAvailable
    {
        get
        {
            // Persisted under NewRewardAvailable; RewardUnlocked sets it to true and this class
            // never sets it back.
            return GameEngineSingleton<GameEngineStorage>.Instance.plist.getBool("NewRewardAvailable", false);
        }
        set
        {
            GameEngineSingleton<GameEngineStorage>.Instance.plist.setBool("NewRewardAvailable", value);
        }
    }

    public event Action<GameEngineItemDefinition> onItemUnlockedByReward;

    // --------------------------------------------------
    private PlayerProfile playerProfile;

    // --------------------------------------------------
    public virtual void Awake()
    {
        // Starts empty, so definitions only appear through AddItem, which initializes each one
        // first.
        items = new List<GameEngineItemDefinition>();
    }

	// --------------------------------------------------
	public virtual void AddItem(GameEngineItemDefinition item)
    {
        item.InitItem();
        items.Add(item);
    }

    // --------------------------------------------------
	public virtual void AccountForReward(RewardConditionType type, string optionalKey = null)
    {
        foreach (GameEngineItemDefinition rewardItem in items)
        {
            // Skipping items already unlocked this session prevents a second grant while unlocked
            // is still false.
            if (rewardItem.unlocked || rewardItem.rewardUnlockedInThisSession)
                continue;
            if (rewardItem.rewardCondition.rewardConditionType == type)
            {
                rewardItem.rewardCondition.valueCurrent += 1;
                // Example: with valueRequired 3, the third matching call unlocks the item, after
                // which it is skipped.
                if (rewardItem.rewardCondition.valueCurrent >= rewardItem.rewardCondition.valueRequired)
                {
                    RewardUnlocked(rewardItem);
                }
            }
        }
    }

    // --------------------------------------------------
    protected virtual void RewardUnlocked(GameEngineItemDefinition rewardItem, bool byPlaying = true)
    {
        Debug.Log("GameEngineItemManager: Reward '" + rewardItem.itemID + "' unlocked");

        rewardItem.SetCacheUnlockForOffline();

        GameEngineSingleton<PlayerAccount>.Instance.GrantItem(rewardItem);
        rewardItem.rewardUnlockedInThisSession = true;

        isNewRewardAvailable = true;
        
        if (rewardItem.itemActivatedOnUnlock)
        {
            rewardItem.active = true;
        }

        if (null != onItemUnlockedByReward)
            onItemUnlockedByReward(rewardItem);

        // Passing byPlaying false grants the reward without reporting an achievement.
        if (byPlaying && rewardItem.achievementID != -1)
            GameEngineSingleton<GameEngineGameCenter>.Instance.UnlockAchievement(rewardItem.achievementID);
    }

    // --------------------------------------------------
	public virtual string GetUnlockTextForItem(GameEngineItemDefinition rewardItem)
    {
        string description = string.Empty;

        if (rewardItem.rewardCondition.rewardConditionType != RewardConditionType.None)
        {
            string textDescription = rewardItem.rewardCondition.unlockDescriptionText;

            // Example: 2 of 5 with text "wins" gives "2 / 5 wins"; a target of 1 shows the text
            // alone.
            if (rewardItem.rewardCondition.valueRequired > 1)
            {
                description += "" + rewardItem.rewardCondition.valueCurrent + " / " + rewardItem.rewardCondition.valueRequired + " " + textDescription;
            }
            else
            {
                description += textDescription;
            }
            return description;
        }
        return description;
    }

    // --------------------------------------------------
    public virtual float GetUnlockProgressForItem(GameEngineItemDefinition rewardItem)
	{
		if (rewardItem.unlocked)
			return 100;
		
		// If not unlocked, return percent progress towards unlocked
		float percent = 0;
		
		if (rewardItem.rewardCondition.rewardConditionType != RewardConditionType.None)
		{
			// Example: valueRequired 4 and valueCurrent 1 give 25.
			percent = (100f / rewardItem.rewardCondition.valueRequired) * rewardItem.rewardCondition.valueCurrent;
		}

        return percent;
	}

	// --------------------------------------------------
	public virtual GameEngineItemDefinition GetItemDefinitionByID(string itemID)
	{
        // Linear search returning the first match, so a duplicate id resolves to the earliest
        // added definition; null when nothing matches.
        foreach (GameEngineItemDefinition item in items)
        {
            if (item.itemID == itemID)
                return item;
        }
		return null;
	}

	// --------------------------------------------------
	public virtual void RemoveAllInstances()
	{
        foreach (GameEngineItemDefinition item in items)
        {
            item.RemoveAllInstances();
        }
	}
}
