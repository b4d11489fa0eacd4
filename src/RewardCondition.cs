/// <summary>
/// The unlock condition of a reward item: it unlocks when valueCurrent events of
/// rewardConditionType reach valueRequired.
/// </summary>
[System.Serializable]
public class RewardCondition
{
    public RewardConditionType rewardConditionType;
    public int valueRequired;
    public int valueCurrent;
    public string unlockDescriptionText;

    [System.NonSerialized]
    public GameEngineItemDefinition item;

    // Takes the progress counted elsewhere (the account's stored value).
    public void Sync(int value)
    {
        valueCurrent = value;
    }
}
