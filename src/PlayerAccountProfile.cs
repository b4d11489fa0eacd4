/// <summary>
/// Every stat is read fresh from the account on each access; none is cached here.
/// </summary>
public class PlayerAccountProfile : global::GameEnginePlayerAccountProfile
{
	public int xp
	{
		get
		{
			return global::GameEngineSingleton<global::PlayerAccount>.Instance.GetPlayerStatisticValue("XP", 0, this);
		}
	}

	public int rank
	{
		get
		{
			return global::GameEngineSingleton<global::PlayerProfile>.Instance.rankDefinition.GetRankInfo(xp).rank;
		}
	}

	public int coins
	{
		get
		{
			return global::GameEngineSingleton<global::PlayerAccount>.Instance.GetVirtualCurrencyBalance("CN", this);
		}
	}

	public int cash
	{
		get
		{
			return global::GameEngineSingleton<global::PlayerAccount>.Instance.GetVirtualCurrencyBalance("CA", this);
		}
	}

	public int winsTotal
	{
		get
		{
			return global::GameEngineSingleton<global::PlayerAccount>.Instance.GetPlayerStatisticValue("Wins", 0, this);
		}
	}

	public int wonTournaments
	{
		get
		{
			// The total is the sum of the weekly, daily and league tournament wins.
			return global::GameEngineSingleton<global::PlayerAccount>.Instance.GetPlayerStatisticValue("WonWeeklyTournaments", 0, this) + global::GameEngineSingleton<global::PlayerAccount>.Instance.GetPlayerStatisticValue("WonDailyTournaments", 0, this) + global::GameEngineSingleton<global::PlayerAccount>.Instance.GetPlayerStatisticValue("WonLeagueTournaments", 0, this);
		}
	}

	public int losesTotal
	{
		get
		{
			return global::GameEngineSingleton<global::PlayerAccount>.Instance.GetPlayerStatisticValue("Loses", 0, this);
		}
	}

	public int wonCoinsTotal
	{
		get
		{
			return global::GameEngineSingleton<global::PlayerAccount>.Instance.GetPlayerStatisticValue("WonCoinsTotal", 0, this);
		}
	}

	public PlayerAccountProfile(bool _isLocalUser = false)
		: base(_isLocalUser)
	{
	}
}
