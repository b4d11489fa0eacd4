// Stand-in for the PlayFab title's CloudScript functions, statistics and tournaments: not PlayFab's code, and not
// the game's server scripts. Each function does the plain bookkeeping its name and arguments say.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;

namespace PlayFab {
	class ScriptError : Exception {
		public readonly string code;
		public ScriptError(string message, string code = "JavascriptException") : base(message) { this.code = code; }
	}

	static partial class PlayFabTitle {
		public static ExecuteCloudScriptResult ExecuteCloudScript(ExecuteCloudScriptRequest request) {
			Account account = Current();
			JObject args = request.FunctionParameter == null ? new JObject() : JObject.FromObject(request.FunctionParameter);
			// Logs is always an empty list here, and ExecutionTimeSeconds, APIRequestsIssued,
			// HttpRequestsIssued and MemoryConsumedBytes keep their defaults, whereas the PlayFab
			// service fills Logs with the script's log calls and reports each run's time and
			// request counts.
			ExecuteCloudScriptResult result = new ExecuteCloudScriptResult { FunctionName = request.FunctionName, Logs = new List<LogStatement>() };
			try {
				result.FunctionResult = Function(account, request.FunctionName, args);
			} catch (ScriptError e) {
				result.Error = new ScriptExecutionError { Error = e.code, Message = e.Message, StackTrace = "at " + request.FunctionName };
			} catch (Exception e) {
				result.Error = new ScriptExecutionError { Error = "JavascriptException", Message = e.Message, StackTrace = e.StackTrace };
			}
			return result;
		}

		static JObject Function(Account a, string name, JObject args) {
			switch (name) {
				case "GrantItem": return GrantItem(a, (string)args["Item"]);
				case "CheckForNotifications": return new JObject { { "Notifications", Notifications(a) }, { "UserInventory", JObject.FromObject(Inventory(a)) } };
				case "CompleteNotification": return CompleteNotification(a, (string)args["Id"], (bool?)args["Completed"] == true);
				case "GetCombinedLeaderboard": return Leaderboard(a, (string)args["StatisticName"]);
				case "AccountOffline": return AccountOffline(a, (int?)args["Amount"] ?? 0, (string)args["Currency"]);
				case "PrepareStartEvent": return StartEvent(a, args, false);
				case "StartEvent": return StartEvent(a, args, true);
				case "FinishedEvent": return FinishedEvent(a, args);
				case "UpdateSpins": return new JObject { { "Spins", Spins(a) }, { "UserInventory", JObject.FromObject(Inventory(a)) } };
				case "UpdateSpinsVideoWatched": return VideoSpin(a);
				case "RewardSpin": return RewardSpin(a, (bool?)args["Reward"] == true, (bool?)args["Premium"] == true);
			}
			throw new ScriptError("No function named " + name + " was found", "CloudScriptNotFound");
		}

		static JObject WithInventory(Account a, JObject result) {
			result["UserInventory"] = JObject.FromObject(Inventory(a));
			return result;
		}

		static JObject GrantItem(Account a, string itemId) {
			CatalogItem item = CatalogItem(itemId);
			if (item == null || item.Tags == null || !item.Tags.Contains("Grantable")) throw new ScriptError("Item " + itemId + " cannot be granted");
			if (!item.IsStackable && a.Inventory.Exists(i => i.ItemId == itemId)) throw new ScriptError("Item " + itemId + " was already granted");
			Grant(a, item, new List<ItemInstance>(), null, null, 0);
			return WithInventory(a, new JObject());
		}

		static JObject AccountOffline(Account a, int amount, string currency) {
			// Coins spent while offline are taken now; nothing is ever added this way.
			if (amount <= 0 || currency == null || !title.Currencies.ContainsKey(currency)) throw new ScriptError("Invalid offline usage");
			AddCurrency(a, currency, -Math.Min(amount, Balance(a, currency)));
			return WithInventory(a, new JObject());
		}

		// ---- Events: the fee is the title data's where it names the event or level, else the one asked.
		static JObject EventConfig(string key, string id) {
			string json;
			if (id == null || !title.TitleData.TryGetValue(key, out json)) return null;
			return JObject.Parse(json)[id] as JObject;
		}

		static JObject StartEvent(Account a, JObject args, bool take) {
			string currency = (string)args["Currency"] ?? "CN";
			string eventId = (string)args["Event"], level = (string)args["Level"];
			JObject config = EventConfig("Events", eventId) ?? EventConfig("Levels", level == null ? null : level.Replace(" ", string.Empty));
			int fee = config != null ? (int)config["fee"] : (int?)args["Fee"] ?? 0;
			if (fee < 0 || !title.Currencies.ContainsKey(currency)) throw new ScriptError("Invalid fee");
			if (Balance(a, currency) < fee) return new JObject { { "InsufficientFunds", true } };
			if (!take) return new JObject();
			AddCurrency(a, currency, -fee);
			a.StartedEvent = eventId;
			return WithInventory(a, new JObject());
		}

		static JObject FinishedEvent(Account a, JObject args) {
			string eventId = (string)args["Event"];
			if (eventId == null || a.StartedEvent != eventId) throw new ScriptError("Event " + eventId + " was not started");
			a.StartedEvent = null;
			int result = (int?)args["Result"] ?? 0;
			JObject config = EventConfig("Events", eventId);
			int pot = config == null ? Math.Max(0, (int?)args["Pot"] ?? 0) : result == 2 ? (int)config["prize"] : result == 1 ? (int)config["fee"] : 0;
			int xp = config == null ? Math.Max(0, (int?)args["XP"] ?? 0) : result == 2 ? (int)config["xpWin"] : (int)config["xpLose"];
			if ((bool?)args["XPLoss"] == true) xp = 0;
			if (pot > 0) AddCurrency(a, (string)args["Currency"] ?? "CN", pot);
			AddStatistic(a, "XP", xp);
			if (result == 2) { AddStatistic(a, "Wins", 1); AddStatistic(a, "WonCoinsTotal", pot); }
			if (result == 0) AddStatistic(a, "Loses", 1);
			int score = Math.Max(0, (int?)args["Score"] ?? 0);
			JObject tournaments = JObject.Parse(title.TitleData["Tournaments"]);
			foreach (string key in new[] { "DailyTournament", "WeeklyTournament", "League" + (string)args["League"] })
				if (tournaments[key] != null) AddStatistic(a, (string)tournaments[key]["StatisticName"], score);
			return WithInventory(a, new JObject { { "UserStatistics", JArray.FromObject(Statistics(a)) } });
		}

		// ---- Statistics: tournament statistics count within their period (day or week, UTC) only.
		static DateTime PeriodStart(string reset, DateTime utc) {
			if (reset == "Day") return utc.Date;
			if (reset == "Week") return utc.Date.AddDays(-(((int)utc.DayOfWeek + 6) % 7));
			return DateTime.MinValue;
		}

		static string Period(string statistic, DateTime utc) {
			TournamentConfig config;
			if (!title.Tournaments.TryGetValue(statistic, out config) || PeriodStart(config.Reset, utc) == DateTime.MinValue) return "";
			return PeriodStart(config.Reset, utc).ToString("yyyy-MM-dd");
		}

		static DateTime? NextReset(string statistic) {
			TournamentConfig config;
			if (!title.Tournaments.TryGetValue(statistic, out config)) return null;
			DateTime start = PeriodStart(config.Reset, DateTime.UtcNow);
			if (start == DateTime.MinValue) return null;
			return DateTime.SpecifyKind(start.AddDays(config.Reset == "Day" ? 1 : 7), DateTimeKind.Utc);
		}

		static int StatisticValue(Account a, string statistic) {
			Stat stat;
			return a.Stats.TryGetValue(statistic, out stat) && stat.Period == Period(statistic, DateTime.UtcNow) ? stat.Value : 0;
		}

		static void AddStatistic(Account a, string statistic, int delta) {
			a.Stats[statistic] = new Stat { Value = StatisticValue(a, statistic) + delta, Period = Period(statistic, DateTime.UtcNow) };
		}

		static List<StatisticValue> Statistics(Account a) {
			return a.Stats.Keys.Where(k => a.Stats[k].Period == Period(k, DateTime.UtcNow))
				.Select(k => new StatisticValue { StatisticName = k, Value = a.Stats[k].Value }).ToList();
		}

		static List<Account> Ranking(string statistic, string period) {
			Stat stat;
			return state.Accounts.Where(x => x.Stats.TryGetValue(statistic, out stat) && stat.Period == period)
				.OrderByDescending(x => x.Stats[statistic].Value).ThenBy(x => x.Created).ToList();
		}

		static PlayerLeaderboardEntry Entry(Account a, int position, int value) {
			return new PlayerLeaderboardEntry { PlayFabId = a.PlayFabId, DisplayName = a.DisplayName, Position = position, StatValue = value, Profile = Profile(a) };
		}

		static JObject Leaderboard(Account a, string statistic) {
			if (string.IsNullOrEmpty(statistic)) throw new ScriptError("StatisticName is required");
			List<Account> ranking = Ranking(statistic, Period(statistic, DateTime.UtcNow));
			DateTime? reset = NextReset(statistic);
			int index = ranking.IndexOf(a);
			GetLeaderboardResult top = new GetLeaderboardResult { NextReset = reset,
				Leaderboard = ranking.Take(100).Select((x, i) => Entry(x, i, x.Stats[statistic].Value)).ToList() };
			GetLeaderboardAroundPlayerResult player = new GetLeaderboardAroundPlayerResult { NextReset = reset,
				Leaderboard = new List<PlayerLeaderboardEntry> { Entry(a, index < 0 ? ranking.Count : index, index < 0 ? 0 : a.Stats[statistic].Value) } };
			return new JObject { { "Leaderboard", JObject.FromObject(top) }, { "Player", JObject.FromObject(player) }, { "Location", null } };
		}

		// When a tournament's period has ended, its best players get their prize as a reward notification.
		static void Settle() {
			DateTime now = DateTime.UtcNow;
			foreach (KeyValuePair<string, TournamentConfig> t in title.Tournaments) {
				string current = Period(t.Key, now), last;
				if (current == "") continue;
				if (state.SettledPeriods.TryGetValue(t.Key, out last) && last != current) {
					List<Account> ranking = Ranking(t.Key, last).FindAll(x => x.Stats[t.Key].Value > 0);
					for (int i = 0; i < ranking.Count && i < t.Value.Ranks.Length; i++) {
						if (i == 0) AddStatistic(ranking[i], t.Value.WonStatistic, 1);
						AddNotification(ranking[i], new JObject {
							{ "Id", t.Key + "_" + last + "_" + (i + 1) }, { "Type", "Reward" }, { "Title", "TOURNAMENT RESULT" },
							{ "Message", "You finished #" + (i + 1) + " in " + t.Key + "." }, { "ActionLabel", "COLLECT" },
							{ "RewardCurrency", "CN" }, { "RewardCurrencyValue", t.Value.Ranks[i] } });
					}
				}
				state.SettledPeriods[t.Key] = current;
			}
		}

		// ---- Notifications: kept per account in the read-only data "Notifications", completed by id.
		static JArray Notifications(Account a) {
			UserDataRecord record;
			return a.ReadOnlyData.TryGetValue("Notifications", out record) ? JArray.Parse(record.Value) : new JArray();
		}

		static void SetNotifications(Account a, JArray notifications) {
			a.ReadOnlyData["Notifications"] = new UserDataRecord { Value = notifications.ToString(Formatting.None), LastUpdated = DateTime.UtcNow, Permission = UserDataPermission.Private };
		}

		static void AddNotification(Account a, JObject notification) {
			JArray notifications = Notifications(a);
			notifications.Add(notification);
			SetNotifications(a, notifications);
		}

		static JObject CompleteNotification(Account a, string id, bool completed) {
			JArray notifications = Notifications(a);
			JToken notification = notifications.FirstOrDefault(n => (string)n["Id"] == id);
			if (notification == null) return new JObject();
			notifications.Remove(notification);
			SetNotifications(a, notifications);
			if (completed) {
				string currency = (string)notification["RewardCurrency"], item = (string)notification["RewardItem"];
				int value = (int?)notification["RewardCurrencyValue"] ?? 0;
				if (!string.IsNullOrEmpty(currency) && value > 0) AddCurrency(a, currency, value);
				if (!string.IsNullOrEmpty(item) && CatalogItem(item) != null) Grant(a, CatalogItem(item), new List<ItemInstance>(), null, null, 0);
			}
			return WithInventory(a, new JObject());
		}

		// ---- Spins: the free spin is the recharging currency, the premium spin a consumable item; each wheel
		// keeps the pie it will pay until it is spun.
		static JObject SpinConfiguration() { return JObject.Parse(title.TitleData["SpinConfiguration"]); }

		static ItemInstance PremiumSpins(Account a, JObject config) {
			return a.Inventory.Find(i => i.ItemId == (string)config["PremiumItem"] && (i.RemainingUses ?? 0) > 0);
		}

		static int PickPie(JArray pies) {
			int total = pies.Sum(p => (int?)p["Weight"] ?? 1), pick = random.Next(total);
			for (int i = 0; i < pies.Count; i++) {
				pick -= (int?)pies[i]["Weight"] ?? 1;
				if (pick < 0) return i;
			}
			return 0;
		}

		static bool CanSpin(Account a, JObject config, bool premium) {
			return premium ? PremiumSpins(a, config) != null : Balance(a, (string)config["FreeCurrency"]) > 0;
		}

		static JObject Spins(Account a) {
			JObject config = SpinConfiguration(), spins = new JObject();
			foreach (string kind in new[] { "Free", "Premium" }) {
				JArray pies = (JArray)config[kind];
				if (!a.SpinTargets.ContainsKey(kind)) a.SpinTargets[kind] = PickPie(pies);
				bool premium = kind == "Premium", canSpin = CanSpin(a, config, premium);
				spins[kind] = new JObject {
					{ "Target", a.SpinTargets[kind] }, { "Premium", premium }, { "CanSpin", canSpin },
					{ "VideoSpinAvailable", !premium && !canSpin && a.VideoSpinDay != DateTime.UtcNow.ToString("yyyy-MM-dd") },
					{ "Pies", new JArray(pies.Select(p => new JObject { { "Type", p["Type"] }, { "Value", p["Value"] } })) } };
			}
			return spins;
		}

		static JObject VideoSpin(Account a) {
			JObject config = SpinConfiguration();
			string today = DateTime.UtcNow.ToString("yyyy-MM-dd");
			if (CanSpin(a, config, false) || a.VideoSpinDay == today) throw new ScriptError("No video spin available");
			a.VideoSpinDay = today;
			AddCurrency(a, (string)config["FreeCurrency"], 1);
			return WithInventory(a, new JObject { { "Spins", Spins(a) } });
		}

		static JObject RewardSpin(Account a, bool reward, bool premium) {
			JObject config = SpinConfiguration();
			string kind = premium ? "Premium" : "Free";
			if (!CanSpin(a, config, premium)) throw new ScriptError("No " + kind.ToLowerInvariant() + " spin available");
			Spins(a);
			if (premium) {
				ItemInstance spin = PremiumSpins(a, config);
				spin.RemainingUses--;
				if (spin.RemainingUses == 0) a.Inventory.Remove(spin);
			} else {
				AddCurrency(a, (string)config["FreeCurrency"], -1);
			}
			JObject pie = (JObject)config[kind][a.SpinTargets[kind]];
			if (reward && title.Currencies.ContainsKey((string)pie["Type"])) AddCurrency(a, (string)pie["Type"], (int)pie["Value"]);
			a.SpinTargets[kind] = PickPie((JArray)config[kind]);
			return WithInventory(a, new JObject { { "Spins", Spins(a) } });
		}
	}
}
