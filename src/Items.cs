/*
 * Collects every item definition from PlayerProfile on Awake, skipping nulls and duplicates. It
 * then computes the lowest and highest character, skateboard and trick values. Whenever a reward
 * is counted, the reward progress of each item that ShouldSyncItem is written to the player data
 * under the item's id. SyncItems reads those values back at login, after the account info has
 * loaded.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's items: every item definition of PlayerProfile, and the ranges of the character,
/// skateboard and trick values that the stat bars are drawn against.
/// </summary>
public class Items : GameEngineItems<Items>
{
    public float minAcceleration;
    public float maxAcceleration;
    public float minOllieHeight;
    public float maxOllieHeight;
    public float minMaxSpeed;
    public float maxMaxSpeed;
    public float minRotationGround;
    public float maxRotationGround;
    public float minRotationAir;
    public float maxRotationAir;
    public float minPointsPerSecond;
    public float maxPointsPerSecond;

    public override void Awake()
    {
        base.Awake();

        PlayerProfile playerProfile = GameEngineSingleton<PlayerProfile>.Instance;

        AddItems(playerProfile.itemDefinitions);
        AddItems(playerProfile.characterDefinitions);
        AddItems(playerProfile.skateboardDefinitions);
        AddItems(playerProfile.trickDefinitions);
        AddItems(playerProfile.chatPackDefinitions);
        AddItems(playerProfile.gameModeDefinitions);
        AddItems(playerProfile.onlineGameModeDefinitions);

        RebuildMinMax();
    }

    /// <summary>
    /// A definition listed more than once is added once.
    /// </summary>
    void AddItems<D>(List<D> definitions) where D : GameEngineItemDefinition
    {
        if (definitions == null)
            return;

        foreach (D definition in definitions)
        {
            // A definition found in two lists is added only once, because Contains is checked
            // first.
            if (definition != null && items.Contains(definition) == false)
                AddItem(definition);
        }
    }

    /// <summary>
    /// The count of a reward that ShouldSyncItem is kept with the account, under the item's id.
    /// </summary>
    public override void AccountForReward(RewardConditionType type, string optionalKey = null)
    {
        base.AccountForReward(type, optionalKey);

        foreach (GameEngineItemDefinition item in items)
        {
            // Every item whose reward condition matches the type is written, whatever optionalKey
            // names.
            if (item.rewardCondition.rewardConditionType == type && item.ShouldSyncItem())
                GameEngineSingleton<PlayerAccount>.Instance.UpdatePlayerData(item.itemID, item.rewardCondition.valueCurrent.ToString());
        }
    }

    /// <summary>
    /// At login: each such reward takes back the count kept with the account.
    /// </summary>
    public void SyncItems()
    {
        foreach (GameEngineItemDefinition item in items)
        {
            int value;
            if (item.ShouldSyncItem())
            {
                // A missing or non-numeric value fails TryParse and leaves value at 0, so the item
                // is synced to 0.
                int.TryParse(GameEngineSingleton<PlayerAccount>.Instance.GetPlayerData(item.itemID), out value);
                item.Sync(value);
            }
        }
    }

    public void RebuildMinMax()
    {
        PlayerProfile playerProfile = GameEngineSingleton<PlayerProfile>.Instance;

        // Starting from the extreme floats means the first value sets both min and max. With an
        // empty list, both stay at these extremes, with min above max.
        minAcceleration = minOllieHeight = minMaxSpeed = minRotationGround = minRotationAir = minPointsPerSecond = float.MaxValue;
        maxAcceleration = maxOllieHeight = maxMaxSpeed = maxRotationGround = maxRotationAir = maxPointsPerSecond = float.MinValue;

        foreach (CharacterDefinition character in playerProfile.characterDefinitions)
        {
            minAcceleration = Mathf.Min(minAcceleration, character.factorAcceleration);
            maxAcceleration = Mathf.Max(maxAcceleration, character.factorAcceleration);
            minOllieHeight = Mathf.Min(minOllieHeight, character.factorOllieJumpHeight);
            maxOllieHeight = Mathf.Max(maxOllieHeight, character.factorOllieJumpHeight);
        }

        foreach (SkateboardDefinition skateboard in playerProfile.skateboardDefinitions)
        {
            minMaxSpeed = Mathf.Min(minMaxSpeed, skateboard.factorMaxSpeed);
            maxMaxSpeed = Mathf.Max(maxMaxSpeed, skateboard.factorMaxSpeed);
            minRotationGround = Mathf.Min(minRotationGround, skateboard.factorRotationGround);
            maxRotationGround = Mathf.Max(maxRotationGround, skateboard.factorRotationGround);
            minRotationAir = Mathf.Min(minRotationAir, skateboard.factorRotationAir);
            maxRotationAir = Mathf.Max(maxRotationAir, skateboard.factorRotationAir);
        }

        foreach (TrickDefinition trick in playerProfile.trickDefinitions)
        {
            minPointsPerSecond = Mathf.Min(minPointsPerSecond, trick.pointsPerSecond);
            maxPointsPerSecond = Mathf.Max(maxPointsPerSecond, trick.pointsPerSecond);
        }
    }
}
