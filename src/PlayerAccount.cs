/// <summary>
/// Extends the engine's player account with the game's cloud script calls. Event and free-ride
/// starts send the fee and report either readiness or too few coins. FinishedEvent works out XP,
/// the result code, the pot and any rank change on the client and sends them to the server. The
/// spin methods keep spinConfigurations matched to the server's replies. Login refreshes the spin
/// data, and account updates set analytics dimensions for account type and league.
/// </summary>
public class PlayerAccount : GameEnginePlayerAccount<PlayerAccount>
{
	/// <summary>
	/// None of this class's methods leaves it null, and SpinCanSpin and SpinGetSpinnable read it
	/// without a check.
	/// </summary>
	public PlayerAccountSpinConfigurations spinConfigurations;

	public static event System.Action onSpinWheelConfigurationReceived;

	public override void Awake()
	{
		// Created before base.Awake runs, so spin queries have default configurations from the
		// start.
		spinConfigurations = new PlayerAccountSpinConfigurations();
		base.Awake();
	}

	public override void OnPlayerLoggedIn(GameEnginePlayerAccountLoginResult loginResult)
	{
		base.OnPlayerLoggedIn(loginResult);
		if (loginResult.newPlayerAccount)
		{
			UnityEngine.Debug.Log("PlayerAccount: New user '" + userProfile.userDisplayName + "' logged in");
		}
		else
		{
			UnityEngine.Debug.Log("PlayerAccount: Existing user '" + userProfile.userDisplayName + "' logged in");
		}
	}

	public override void OnPlayerLogin(GameEnginePlayerAccountLoginResult result)
	{
		base.OnPlayerLogin(result);
		// Spin data is reset and fetched again on every login; no callbacks are passed, so nothing
		// waits for the reply.
		SpinUpdateConfigurations(null, null);
	}

	public override void OnTitleDataReceived()
	{
		base.OnTitleDataReceived();
	}

	public override void OnAccountInfoUpdated()
	{
		base.OnAccountInfoUpdated();
		if (GameEngineSingleton<PlayerAccount>.Instance.IsUserLoggedIn())
		{
			if (GameEngineSingleton<PlayerAccount>.Instance.IsGuest())
			{
				// Dimension 1 records whether the account is a guest or registered, and dimension
				// 2 below records the league worked out from the user's current XP.
				GameEngineSingleton<GameEngineAnalytics>.Instance.SetCustomDimension(1, "Guest");
			}
			else
			{
				GameEngineSingleton<GameEngineAnalytics>.Instance.SetCustomDimension(1, "Registered");
			}
			GameEngineSingleton<GameEngineAnalytics>.Instance.SetCustomDimension(2, GameEngineSingleton<PlayerProfile>.Instance.rankDefinition.GetRankInfo(GameEngineSingleton<PlayerAccount>.Instance.userProfile.xp).league.name);
		}
	}

	/// <summary>
	/// Sends only the fee and currency, without the Event key that StartEvent adds.
	/// onInsufficientCoins and onReadyToStart are called without null checks, so callers must pass
	/// both; only _error is optional.
	/// </summary>
	public void PrepareStartEvent(EventDefinition eventDefinition, System.Action onReadyToStart, System.Action onInsufficientCoins, System.Action _error)
	{
		ExecuteCloudScript("PrepareStartEvent", new System.Collections.Generic.Dictionary<string, object>
		{
			{ "Fee", eventDefinition.fee },
			{ "Currency", "CN" }
		}, delegate(GameEnginePlayerAccountExecuteCloudScriptResult result, System.Collections.Generic.Dictionary<string, object> resultArguments)
		{
			// Only the presence of the key matters, not its value; a null argument dictionary
			// counts as ready.
			if (resultArguments != null && resultArguments.ContainsKey("InsufficientFunds"))
			{
				UnityEngine.Debug.Log("PrepareStartEvent: InsufficientCoins");
				onInsufficientCoins();
			}
			else
			{
				onReadyToStart();
			}
		}, delegate
		{
			if (_error != null)
			{
				_error();
			}
		});
	}

	public void StartEvent(EventDefinition eventDefinition, System.Action onReadyToStart, System.Action onInsufficientCoins, System.Action _error)
	{
		ExecuteCloudScript("StartEvent", new System.Collections.Generic.Dictionary<string, object>
		{
			{ "Fee", eventDefinition.fee },
			{ "Currency", "CN" },
			{ "Event", eventDefinition.eventID }
		}, delegate(GameEnginePlayerAccountExecuteCloudScriptResult result, System.Collections.Generic.Dictionary<string, object> resultArguments)
		{
			if (resultArguments != null && resultArguments.ContainsKey("InsufficientFunds"))
			{
				UnityEngine.Debug.Log("InsufficientCoins");
				onInsufficientCoins();
			}
			else
			{
				// Once the server accepts the start, the fee is logged as a negative coin change,
				// e.g. a fee of 200 is recorded as -200.
				GameEngineSingleton<GameEngineAnalytics>.Instance.VirtualCurrencyChanged(-eventDefinition.fee, "CN", null, "Event", eventDefinition.eventName);
				onReadyToStart();
			}
		}, delegate
		{
			if (_error != null)
			{
				_error();
			}
		});
	}

	public void StartFreeRide(LevelDefinition levelDefinition, System.Action onReadyToStart, System.Action onInsufficientCoins, System.Action _error)
	{
		// Free rides call the same StartEvent script but send a Level key in place of Event.
		ExecuteCloudScript("StartEvent", new System.Collections.Generic.Dictionary<string, object>
		{
			{ "Fee", levelDefinition.fee },
			{ "Currency", "CN" },
			{ "Level", levelDefinition.levelName }
		}, delegate(GameEnginePlayerAccountExecuteCloudScriptResult result, System.Collections.Generic.Dictionary<string, object> resultArguments)
		{
			if (resultArguments != null && resultArguments.ContainsKey("InsufficientFunds"))
			{
				UnityEngine.Debug.Log("InsufficientCoins");
				onInsufficientCoins();
			}
			else
			{
				// Free levels log no currency change.
				if (levelDefinition.fee > 0)
				{
					GameEngineSingleton<GameEngineAnalytics>.Instance.VirtualCurrencyChanged(-levelDefinition.fee, "CN", null, "Freeride", levelDefinition.levelName);
				}
				onReadyToStart();
			}
		}, delegate
		{
			if (_error != null)
			{
				_error();
			}
		});
	}

	/// <summary>
	/// A win pays the prize with result code 2, a draw refunds the fee with code 1, and a loss pays
	/// nothing with code 0; draws and losses both earn xpLose.
	/// </summary>
	public void FinishedEvent(EventDefinition eventDefinition, MultiplayerResult multiplayerResult, System.Action _result, System.Action _error)
	{
		int xp = GameEngineSingleton<PlayerAccount>.Instance.userProfile.xp;
		int pot = 0;
		int resultCode = 0;
		int xpEarned = 0;
		if (multiplayerResult.win)
		{
			xpEarned = eventDefinition.xpWin;
			pot = eventDefinition.prize;
			resultCode = 2;
		}
		else if (multiplayerResult.draw)
		{
			xpEarned = eventDefinition.xpLose;
			pot = eventDefinition.fee;
			resultCode = 1;
		}
		else
		{
			xpEarned = eventDefinition.xpLose;
			pot = 0;
			resultCode = 0;
		}
		// The rank change is judged on current XP plus xpEarned before xpLoss sets the sent XP to
		// 0. For example, 950 XP plus 100 into a rank that starts at 1000 still reports RankedUp.
		bool rankedUp = false;
		RankInfo rankInfo = GameEngineSingleton<PlayerProfile>.Instance.rankDefinition.GetRankInfo(GameEngineSingleton<PlayerAccount>.Instance.userProfile.xp);
		RankInfo newRankInfo = GameEngineSingleton<PlayerProfile>.Instance.rankDefinition.GetRankInfo(GameEngineSingleton<PlayerAccount>.Instance.userProfile.xp + xpEarned);
		if (rankInfo.rank != newRankInfo.rank)
		{
			rankedUp = true;
		}
		if (multiplayerResult.xpLoss)
		{
			xpEarned = 0;
		}
		ExecuteCloudScript("FinishedEvent", new System.Collections.Generic.Dictionary<string, object>
		{
			{ "XP", xpEarned },
			{ "Result", resultCode },
			{ "Event", eventDefinition.eventID },
			{ "Score", multiplayerResult.score.Value },
			{ "Pot", pot },
			{ "Currency", "CN" },
			{ "Rank", newRankInfo.rank },
			{ "LastRank", rankInfo.rank },
			{ "LastXP", xp },
			{ "RankedUp", rankedUp },
			{ "LastLeague", rankInfo.league.name },
			{ "League", newRankInfo.league.name },
			{ "XPLoss", multiplayerResult.xpLoss }
		}, delegate
		{
			// pot is captured by the callback, so analytics logs the same amount that was sent.
			if (pot > 0)
			{
				GameEngineSingleton<GameEngineAnalytics>.Instance.VirtualCurrencyChanged(pot, "CN", null, "Event", eventDefinition.eventName);
			}
			if (rankedUp)
			{
				UpdateStores();
			}
			// The rank is read again from the profile's XP inside the callback, and that league's
			// achievement is unlocked.
			RankInfo currentRankInfo = GameEngineSingleton<PlayerProfile>.Instance.rankDefinition.GetRankInfo(GameEngineSingleton<PlayerAccount>.Instance.userProfile.xp);
			GameEngineSingleton<GameEngineGameCenter>.Instance.UnlockAchievement(currentRankInfo.league.achievementIndex);
			if (_result != null)
			{
				_result();
			}
		}, delegate
		{
			if (_error != null)
			{
				_error();
			}
		});
	}

	public override void OnCatalogItemsReceived()
	{
		base.OnCatalogItemsReceived();
		GameEngineSingleton<Items>.Instance.RebuildMinMax();
	}

	public override void ExecuteCloudScriptParseResultArguments(System.Collections.Generic.Dictionary<string, object> dictionary)
	{
		base.ExecuteCloudScriptParseResultArguments(dictionary);
	}

	public virtual void CheckNotifications()
	{
		CheckForNotifications(delegate
		{
			// Fetches spin data again only when no spin is ready but the SF balance is above zero;
			// OnInventoryUpdated fires only if the new data makes a spin available.
			if (!SpinCanSpin() && GameEngineSingleton<PlayerAccount>.Instance.GetVirtualCurrencyBalance("SF", null) > 0)
			{
				SpinUpdateConfigurations(delegate
				{
					if (SpinCanSpin())
					{
						OnInventoryUpdated();
					}
				}, null);
			}
		});
	}

	public void SpinUpdateConfigurations(System.Action _result = null, System.Action<GameEnginePlayerAccountErrorExecuteCloudScript> _error = null)
	{
		// The reset happens before the login check, so a logged-out call leaves default
		// configurations with no spin allowed and never calls _result.
		spinConfigurations = new PlayerAccountSpinConfigurations();
		if (IsUserLoggedIn())
		{
			GameEngineSingleton<PlayerAccount>.Instance.ExecuteCloudScript("UpdateSpins", null, delegate(GameEnginePlayerAccountExecuteCloudScriptResult result, System.Collections.Generic.Dictionary<string, object> resultArguments)
			{
				// Only a Spins key replaces the configuration; without it the defaults set above
				// stay.
				if (resultArguments.ContainsKey("Spins"))
				{
					SpinGotConfiguration(resultArguments["Spins"].ToString());
				}
				if (_result != null)
				{
					_result();
				}
			}, delegate(GameEnginePlayerAccountErrorExecuteCloudScript error)
			{
				if (_error != null)
				{
					_error(error);
				}
			});
		}
	}

	public void SpinWatchedVideo(System.Action _result = null, System.Action<GameEnginePlayerAccountErrorExecuteCloudScript> _error = null)
	{
		GameEngineSingleton<PlayerAccount>.Instance.ExecuteCloudScript("UpdateSpinsVideoWatched", null, delegate(GameEnginePlayerAccountExecuteCloudScriptResult result, System.Collections.Generic.Dictionary<string, object> resultArguments)
		{
			// No reset comes before this call, so the previous configuration stays if the reply
			// has no Spins key.
			if (resultArguments.ContainsKey("Spins"))
			{
				SpinGotConfiguration(resultArguments["Spins"].ToString());
			}
			if (_result != null)
			{
				_result();
			}
		}, delegate(GameEnginePlayerAccountErrorExecuteCloudScript error)
		{
			if (_error != null)
			{
				_error(error);
			}
		});
	}

	public void SpinGotConfiguration(string json)
	{
		// Null or empty JSON, and JSON that deserializes to null, both fall back to fresh
		// defaults.
		if (string.IsNullOrEmpty(json))
		{
			spinConfigurations = null;
		}
		else
		{
			spinConfigurations = PlayFab.Json.JsonWrapper.DeserializeObject<PlayerAccountSpinConfigurations>(json);
		}
		if (spinConfigurations == null)
		{
			spinConfigurations = new PlayerAccountSpinConfigurations();
		}
	}

	public bool SpinCanSpin()
	{
		// Either wheel being ready is enough.
		if (spinConfigurations.Free.CanSpin)
		{
			return true;
		}
		if (spinConfigurations.Premium.CanSpin)
		{
			return true;
		}
		return false;
	}

	public PlayerAccountSpinConfiguration SpinGetSpinnable()
	{
		// Premium wins when both wheels can spin; null means neither can.
		if (spinConfigurations.Premium.CanSpin)
		{
			return spinConfigurations.Premium;
		}
		if (spinConfigurations.Free.CanSpin)
		{
			return spinConfigurations.Free;
		}
		return null;
	}
}
