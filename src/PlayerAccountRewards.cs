/*
 * Serializable description of one reward: an item ID with its resolved definition, header and body
 * texts, and a currency with an amount.
 */
using UnityEngine;
using System;

[Serializable]
public class PlayerAccountRewards
{
    public string item;
    public string rewardText;
    public string rewardHeader;
    public string currency;
    public int value;
    public GameEngineItemDefinition itemDefinition;
}
