public class PlayerAccountTitleData : GameEnginePlayerAccountTitleData
{
	public global::System.Collections.Generic.Dictionary<string, global::PlayerAccountTitleDataEvent> Events;

	public global::System.Collections.Generic.Dictionary<string, global::PlayerAccountTitleDataLevel> Levels;

	public global::PlayerAccountTitleDataTournamentsConfiguration Tournaments;

	public int[] XP;

	public global::System.Collections.Generic.List<string> Tips;

	/// <summary>
	/// The rank table updates first, before the event and level overrides are applied.
	/// </summary>
	public override void OnTitleDataReceived()
	{
		base.OnTitleDataReceived();
		global::GameEngineSingleton<global::PlayerProfile>.Instance.rankDefinition.UpdateRankDefinition();
		// Title data keys are matched to events by ID and to levels by name; unknown keys are
		// skipped silently.
		if (Events != null)
		{
			foreach (global::System.Collections.Generic.KeyValuePair<string, global::PlayerAccountTitleDataEvent> @event in Events)
			{
				global::EventDefinition onlineEventDefinitionWithID = global::GameEngineSingleton<global::PlayerProfile>.Instance.GetOnlineEventDefinitionWithID(@event.Key);
				if (onlineEventDefinitionWithID != null)
				{
					onlineEventDefinitionWithID.prize = @event.Value.prize;
					onlineEventDefinitionWithID.fee = @event.Value.fee;
					onlineEventDefinitionWithID.xpWin = @event.Value.xpWin;
					onlineEventDefinitionWithID.xpLose = @event.Value.xpLose;
					onlineEventDefinitionWithID.lockRank = @event.Value.rank;
					onlineEventDefinitionWithID.disabled = @event.Value.disabled;
				}
			}
		}
		if (Levels != null)
		{
			foreach (global::System.Collections.Generic.KeyValuePair<string, global::PlayerAccountTitleDataLevel> level in Levels)
			{
				global::LevelDefinition levelDefinitionByName = global::GameEngineSingleton<global::PlayerProfile>.Instance.GetLevelDefinitionByName(level.Key);
				if (levelDefinitionByName != null)
				{
					levelDefinitionByName.lockRankFreeRide = level.Value.rank;
					levelDefinitionByName.disabled = level.Value.disabled;
					levelDefinitionByName.fee = level.Value.fee;
				}
			}
		}
		// A missing Tips entry leaves tips null.
		global::GameEngineSingleton<global::PlayerProfile>.Instance.tips = Tips;
	}
}
