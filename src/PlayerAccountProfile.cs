/// <summary>
/// Exposes one player's statistics and currency balances as computed properties. Each getter asks
/// the PlayerAccount singleton for a statistic or balance of this profile, so nothing is cached
/// here; rank is derived from xp through the rank definition.
/// </summary>
public class PlayerAccountProfile : GameEnginePlayerAccountProfile
{
	public int xp
	{
		get
		{
			return GameEngineSingleton<PlayerAccount>.Instance.GetPlayerStatisticValue("XP", 0, this);
		}
	}

	public int rank
	{
		get
		{
			// Calls the xp getter each time, so rank follows the latest statistic value.
			return GameEngineSingleton<PlayerProfile>.Instance.rankDefinition.GetRankInfo(xp).rank;
		}
	}

	public int coins
	{
		get
		{
			return GameEngineSingleton<PlayerAccount>.Instance.GetVirtualCurrencyBalance("CN", this);
		}
	}

	public int cash
	{
		get
		{
			return GameEngineSingleton<PlayerAccount>.Instance.GetVirtualCurrencyBalance("CA", this);
		}
	}

	public int winsTotal
	{
		get
		{
			return GameEngineSingleton<PlayerAccount>.Instance.GetPlayerStatisticValue("Wins", 0, this);
		}
	}

	public int wonTournaments
	{
		get
		{
			// Adds the weekly, daily and league tournament wins, e.g. 1 + 2 + 0 gives 3.
			return GameEngineSingleton<PlayerAccount>.Instance.GetPlayerStatisticValue("WonWeeklyTournaments", 0, this) + GameEngineSingleton<PlayerAccount>.Instance.GetPlayerStatisticValue("WonDailyTournaments", 0, this) + GameEngineSingleton<PlayerAccount>.Instance.GetPlayerStatisticValue("WonLeagueTournaments", 0, this);
		}
	}

	public int losesTotal
	{
		get
		{
			return GameEngineSingleton<PlayerAccount>.Instance.GetPlayerStatisticValue("Loses", 0, this);
		}
	}

	public int wonCoinsTotal
	{
		get
		{
			return GameEngineSingleton<PlayerAccount>.Instance.GetPlayerStatisticValue("WonCoinsTotal", 0, this);
		}
	}

	public PlayerAccountProfile(bool _isLocalUser = false)
		: base(_isLocalUser)
	{
	}
}
