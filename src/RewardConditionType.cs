/// <summary>
/// What a reward item counts towards its unlock (GameEngineItems.AccountForReward).
/// Serialized by name in the item data.
/// </summary>
public enum RewardConditionType
{
    None,
    TutorialStarted,
    GamesPlayed,
    OpenedRewardsMenu
}
