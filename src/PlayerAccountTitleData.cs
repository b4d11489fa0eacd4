/// <summary>
/// Title data from the server that overrides local definitions when it arrives. OnTitleDataReceived
/// rebuilds the rank definition, then copies prize, fee, XP rewards, unlock rank and disabled flag
/// onto each matching event, and unlock rank, disabled flag and fee onto each matching level. Last,
/// it hands the tips list to the player profile.
/// </summary>
public class PlayerAccountTitleData : GameEnginePlayerAccountTitleData
{
	public System.Collections.Generic.Dictionary<string, PlayerAccountTitleDataEvent> Events;

	public System.Collections.Generic.Dictionary<string, PlayerAccountTitleDataLevel> Levels;

	public PlayerAccountTitleDataTournamentsConfiguration Tournaments;

	public int[] XP;

	public System.Collections.Generic.List<string> Tips;

	public override void OnTitleDataReceived()
	{
		base.OnTitleDataReceived();
		GameEngineSingleton<PlayerProfile>.Instance.rankDefinition.UpdateRankDefinition();
		// A null Events or Levels map skips its whole loop, leaving the local values as they are.
		if (Events != null)
		{
			foreach (System.Collections.Generic.KeyValuePair<string, PlayerAccountTitleDataEvent> eventEntry in Events)
			{
				EventDefinition eventDefinition = GameEngineSingleton<PlayerProfile>.Instance.GetOnlineEventDefinitionWithID(eventEntry.Key);
				// Keys with no matching local event are ignored.
				if (eventDefinition != null)
				{
					eventDefinition.prize = eventEntry.Value.prize;
					eventDefinition.fee = eventEntry.Value.fee;
					eventDefinition.xpWin = eventEntry.Value.xpWin;
					eventDefinition.xpLose = eventEntry.Value.xpLose;
					eventDefinition.lockRank = eventEntry.Value.rank;
					eventDefinition.disabled = eventEntry.Value.disabled;
				}
			}
		}
		if (Levels != null)
		{
			foreach (System.Collections.Generic.KeyValuePair<string, PlayerAccountTitleDataLevel> level in Levels)
			{
				LevelDefinition levelDefinition = GameEngineSingleton<PlayerProfile>.Instance.GetLevelDefinitionByName(level.Key);
				if (levelDefinition != null)
				{
					levelDefinition.lockRankFreeRide = level.Value.rank;
					levelDefinition.disabled = level.Value.disabled;
					levelDefinition.fee = level.Value.fee;
				}
			}
		}
		// Assigned even when null, so title data without Tips sets the profile's tips to null.
		GameEngineSingleton<PlayerProfile>.Instance.tips = Tips;
	}
}
