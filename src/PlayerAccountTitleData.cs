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
			foreach (global::System.Collections.Generic.KeyValuePair<string, global::PlayerAccountTitleDataEvent> eventEntry in Events)
			{
				global::EventDefinition eventDefinition = global::GameEngineSingleton<global::PlayerProfile>.Instance.GetOnlineEventDefinitionWithID(eventEntry.Key);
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
			foreach (global::System.Collections.Generic.KeyValuePair<string, global::PlayerAccountTitleDataLevel> level in Levels)
			{
				global::LevelDefinition levelDefinition = global::GameEngineSingleton<global::PlayerProfile>.Instance.GetLevelDefinitionByName(level.Key);
				if (levelDefinition != null)
				{
					levelDefinition.lockRankFreeRide = level.Value.rank;
					levelDefinition.disabled = level.Value.disabled;
					levelDefinition.fee = level.Value.fee;
				}
			}
		}
		// A missing Tips entry leaves tips null.
		global::GameEngineSingleton<global::PlayerProfile>.Instance.tips = Tips;
	}
}
