// Stand-in for the PlayFab backend title behind the client SDK: not PlayFab's code. One in-process title whose
// configuration is PlayFab/title.json and whose player state is saved to Application.persistentDataPath/playfab.json
// (or the file PLAYFAB_STATE names, which several game processes may share: each call reloads it under a file lock).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;

namespace PlayFab {
	class TitleError : Exception {
		public readonly PlayFabError error;
		public TitleError(PlayFabErrorCode code, string message, int httpCode = 400) : base(message) {
			error = new PlayFabError { Error = code, ErrorMessage = message, HttpCode = httpCode, HttpStatus = httpCode == 401 ? "Unauthorized" : "BadRequest" };
		}
	}

	class CurrencyConfig { public int Initial, RechargeSeconds, RechargeMax; }
	class TournamentConfig { public string Reset, WonStatistic; public int[] Ranks; }

	class TitleConfig {
		public string TitleId;
		public Dictionary<string, CurrencyConfig> Currencies;
		public List<CatalogItem> Catalog;
		public Dictionary<string, List<StoreItem>> Stores;
		public Dictionary<string, string> TitleData;
		public List<TitleNewsItem> News;
		public JArray NewPlayerNotifications;
		public Dictionary<string, TournamentConfig> Tournaments = new Dictionary<string, TournamentConfig>();
	}

	class Stat { public int Value; public string Period = ""; }

	class Account {
		public string PlayFabId, DisplayName, Username, Email, Salt, PasswordHash, CustomId, AvatarUrl;
		// The devices linked to the account (a saved state may name its one device as "AndroidDeviceId").
		public List<string> AndroidDeviceIds = new List<string>();
		[JsonProperty] string AndroidDeviceId { set { AndroidDeviceIds.Add(value); } }
		public bool Banned;
		public DateTime Created;
		public DateTime? LastLogin;
		public Dictionary<string, int> Currencies = new Dictionary<string, int>();
		public Dictionary<string, DateTime> RechargeStart = new Dictionary<string, DateTime>();
		public List<ItemInstance> Inventory = new List<ItemInstance>();
		public Dictionary<string, UserDataRecord> Data = new Dictionary<string, UserDataRecord>();
		public Dictionary<string, UserDataRecord> ReadOnlyData = new Dictionary<string, UserDataRecord>();
		public Dictionary<string, Stat> Stats = new Dictionary<string, Stat>();
		public List<string> Friends = new List<string>();
		public Dictionary<string, int> SpinTargets = new Dictionary<string, int>();
		public string VideoSpinDay, StartedEvent;
	}

	class TitleState {
		public List<Account> Accounts = new List<Account>();
		public Dictionary<string, string> SettledPeriods = new Dictionary<string, string>();
	}

	static partial class PlayFabTitle {
		static readonly object gate = new object();
		static readonly Random random = new Random();
		static TitleConfig title;
		static TitleState state;
		static string statePath;
		/// <summary>
		/// There is one signed-in player per process, and every call acts for this id. The session
		/// ticket that a login returns is never read back, unlike PlayFab, which checks the ticket
		/// sent with each call.
		/// </summary>
		static string sessionPlayFabId;

		// ---- Running a call: the work is done and the answer given on a later engine frame.
		public static void Run<TResult>(Func<TResult> work, Action<TResult> resultCallback, Action<PlayFabError> errorCallback) {
			// Unlike the SDK, no request leaves the process. The work runs under one lock on a
			// later engine frame, and the state is saved only if the work succeeds. Any exception
			// other than TitleError is turned into a 500 Unknown error.
			UnityEngine.EngineLoop.Post(delegate {
				TResult result = default(TResult);
				PlayFabError error = null;
				lock (gate) {
					FileStream shared = null;
					try {
						EnsureLoaded();
						shared = Share();
						Settle();
						result = work();
						Save();
					} catch (TitleError e) {
						error = e.error;
					} catch (Exception e) {
						UnityEngine.Debug.LogError("PlayFab: " + e);
						error = new PlayFabError { Error = PlayFabErrorCode.Unknown, ErrorMessage = "Internal server error", HttpCode = 500, HttpStatus = "InternalServerError" };
					} finally {
						if (shared != null) shared.Dispose();
					}
				}
				if (error != null) {
					UnityEngine.Debug.LogWarning("PlayFab: " + error.Error + " " + error.ErrorMessage);
					if (errorCallback != null) errorCallback(error);
				} else if (resultCallback != null) {
					resultCallback(result);
				}
			});
		}

		public static bool IsLoggedIn() {
			lock (gate) { EnsureLoaded(); return sessionPlayFabId != null; }
		}

		public static void Logout() {
			lock (gate) sessionPlayFabId = null;
		}

		static void EnsureLoaded() {
			if (title == null) title = LoadTitle(Path.Combine(AppContext.BaseDirectory, "PlayFab", "title.json"));
			string path = Environment.GetEnvironmentVariable("PLAYFAB_STATE");
			if (string.IsNullOrEmpty(path)) path = Path.Combine(UnityEngine.Application.persistentDataPath, "playfab.json");
			if (path == statePath) return;
			statePath = path;
			sessionPlayFabId = null;
			state = File.Exists(path) ? JsonConvert.DeserializeObject<TitleState>(File.ReadAllText(path)) : new TitleState();
		}

		// A state file shared with other processes: held locked for the call and read again, as their calls changed it.
		static FileStream Share() {
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PLAYFAB_STATE"))) return null;
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(statePath)));
			for (int i = 0; ; i++) {
				try {
					FileStream held = new FileStream(statePath + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
					if (File.Exists(statePath)) state = JsonConvert.DeserializeObject<TitleState>(File.ReadAllText(statePath));
					return held;
				} catch (IOException) when (i < 200) { System.Threading.Thread.Sleep(10); }
			}
		}

		static void Save() {
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(statePath)));
			File.WriteAllText(statePath, JsonConvert.SerializeObject(state, Formatting.Indented));
		}

		static TitleConfig LoadTitle(string path) {
			JObject json = JObject.Parse(File.ReadAllText(path));
			// Values PlayFab keeps as text (custom data, title data, news bodies) may be written as JSON in title.json.
			foreach (JObject item in json["Catalog"])
				if (item["CustomData"] is JObject) item["CustomData"] = item["CustomData"].ToString(Formatting.None);
			foreach (JObject news in json["News"])
				if (news["Body"] is JObject) news["Body"] = news["Body"].ToString(Formatting.None);
			TitleConfig config = new TitleConfig {
				TitleId = (string)json["TitleId"],
				Currencies = json["Currencies"].ToObject<Dictionary<string, CurrencyConfig>>(),
				Catalog = json["Catalog"].ToObject<List<CatalogItem>>(),
				Stores = json["Stores"].ToObject<Dictionary<string, List<StoreItem>>>(),
				News = json["News"].ToObject<List<TitleNewsItem>>(),
				NewPlayerNotifications = (JArray)json["NewPlayerNotifications"] ?? new JArray(),
				TitleData = new Dictionary<string, string>(),
			};
			foreach (CatalogItem item in config.Catalog) {
				if (item.VirtualCurrencyPrices == null) item.VirtualCurrencyPrices = new Dictionary<string, uint>();
				if (item.Tags == null) item.Tags = new List<string>();
			}
			foreach (JProperty property in ((JObject)json["TitleData"]).Properties())
				config.TitleData[property.Name] = property.Value.ToString(Formatting.None);
			JObject tournaments = json["TitleData"]["Tournaments"] as JObject;
			if (tournaments != null) {
				foreach (JProperty property in tournaments.Properties()) {
					string won = property.Name.StartsWith("League") ? "WonLeagueTournaments" : "Won" + property.Name.Replace("Tournament", "") + "Tournaments";
					config.Tournaments[(string)property.Value["StatisticName"]] = new TournamentConfig {
						Reset = (string)property.Value["Reset"], WonStatistic = won, Ranks = property.Value["Ranks"].ToObject<int[]>() };
				}
			}
			return config;
		}

		// ---- Helpers
		static T Clone<T>(T value) { return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value)); }
		static string NewId() { return Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant(); }
		static bool Same(string a, string b) { return !string.IsNullOrEmpty(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
		static TitleError Fail(PlayFabErrorCode code, string message) { return new TitleError(code, message); }

		static string Hash(string salt, string password) {
			using (SHA256 sha = SHA256.Create())
				return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + password)));
		}

		static Account Current() {
			Account account = sessionPlayFabId == null ? null : Find(sessionPlayFabId);
			if (account == null) throw new TitleError(PlayFabErrorCode.InvalidSessionTicket, "Must be logged in to call this method", 401);
			Recharge(account);
			return account;
		}

		static Account Find(string playFabId) { return state.Accounts.Find(a => a.PlayFabId == playFabId); }

		static CatalogItem CatalogItem(string itemId) { return title.Catalog.Find(i => i.ItemId == itemId); }

		// ---- Accounts and logins
		static Account NewAccount() {
			Account account = new Account { PlayFabId = NewId(), Created = DateTime.UtcNow };
			foreach (KeyValuePair<string, CurrencyConfig> currency in title.Currencies)
				account.Currencies[currency.Key] = currency.Value.Initial;
			SetNotifications(account, (JArray)title.NewPlayerNotifications.DeepClone());
			state.Accounts.Add(account);
			return account;
		}

		public static LoginResult Login(Account account, bool created, GetPlayerCombinedInfoRequestParams info) {
			if (account.Banned) throw Fail(PlayFabErrorCode.AccountBanned, "The account is banned");
			DateTime? last = account.LastLogin;
			account.LastLogin = DateTime.UtcNow;
			sessionPlayFabId = account.PlayFabId;
			Recharge(account);
			return new LoginResult { PlayFabId = account.PlayFabId, SessionTicket = account.PlayFabId + "-" + NewId(), NewlyCreated = created, LastLoginTime = last, InfoResultPayload = Combined(account, info, true) };
		}

		public static LoginResult LoginWithDevice(string deviceId, string customId, bool create, GetPlayerCombinedInfoRequestParams info) {
			if (string.IsNullOrEmpty(deviceId) && string.IsNullOrEmpty(customId)) throw Fail(PlayFabErrorCode.InvalidParams, "A device id is required");
			Account account = deviceId != null ? state.Accounts.Find(a => a.AndroidDeviceIds.Contains(deviceId)) : state.Accounts.Find(a => a.CustomId == customId);
			if (account == null && !create) throw Fail(PlayFabErrorCode.AccountNotFound, "User not found");
			bool created = account == null;
			if (created) {
				account = NewAccount();
				if (deviceId != null) account.AndroidDeviceIds.Add(deviceId);
				account.CustomId = customId;
			}
			return Login(account, created, info);
		}

		public static LoginResult LoginWithPassword(string username, string email, string password, GetPlayerCombinedInfoRequestParams info) {
			if (string.IsNullOrEmpty(username ?? email) || string.IsNullOrEmpty(password)) throw Fail(PlayFabErrorCode.InvalidParams, "Invalid input parameters");
			Account account = state.Accounts.Find(a => username != null ? Same(a.Username, username) : Same(a.Email, email));
			if (account == null) throw Fail(PlayFabErrorCode.AccountNotFound, "User not found");
			if (account.PasswordHash != Hash(account.Salt, password)) throw Fail(PlayFabErrorCode.InvalidUsernameOrPassword, "Invalid username or password");
			return Login(account, false, info);
		}

		public static LoginResult LoginWithToken(PlayFabErrorCode code, string service) {
			// No token of an outside sign-in service can be checked here, so none is accepted.
			throw Fail(code, "The " + service + " sign-in could not be verified");
		}

		public static AddUsernamePasswordResult AddUsernamePassword(AddUsernamePasswordRequest request) {
			Account account = Current();
			if (string.IsNullOrEmpty(request.Username) || request.Username.Length < 3 || request.Username.Length > 20)
				throw Fail(PlayFabErrorCode.InvalidParams, "The username must be 3 to 20 characters");
			if (string.IsNullOrEmpty(request.Password) || request.Password.Length < 6) throw Fail(PlayFabErrorCode.InvalidParams, "The password must be at least 6 characters");
			if (string.IsNullOrEmpty(request.Email) || !request.Email.Contains("@")) throw Fail(PlayFabErrorCode.InvalidParams, "A valid email address is required");
			if (account.Username != null) throw Fail(PlayFabErrorCode.InvalidParams, "This account already has a username");
			if (state.Accounts.Exists(a => Same(a.Username, request.Username))) throw Fail(PlayFabErrorCode.UsernameNotAvailable, "Username not available");
			if (state.Accounts.Exists(a => Same(a.Email, request.Email))) throw Fail(PlayFabErrorCode.EmailAddressNotAvailable, "Email address not available");
			account.Username = request.Username;
			account.Email = request.Email;
			account.Salt = NewId();
			account.PasswordHash = Hash(account.Salt, request.Password);
			if (string.IsNullOrEmpty(account.DisplayName)) account.DisplayName = request.Username;
			return new AddUsernamePasswordResult { Username = request.Username };
		}

		public static SendAccountRecoveryEmailResult SendRecoveryMail(string email) {
			Account account = state.Accounts.Find(a => Same(a.Email, email));
			if (account == null) throw Fail(PlayFabErrorCode.AccountNotFound, "No account with this email address");
			UnityEngine.Debug.Log("PlayFab: account recovery for " + email + " (this stand-in sends no mail)");
			return new SendAccountRecoveryEmailResult();
		}

		public static UnlinkAndroidDeviceIDResult UnlinkDevice(string deviceId) {
			Account account = Current();
			if (!account.AndroidDeviceIds.Remove(deviceId ?? account.AndroidDeviceIds.LastOrDefault() ?? "")) throw Fail(PlayFabErrorCode.InvalidParams, "The device is not linked to this account");
			return new UnlinkAndroidDeviceIDResult();
		}

		// A forced link takes the device from the account it was linked to; the account keeps its other devices.
		public static LinkAndroidDeviceIDResult LinkDevice(string deviceId, bool force) {
			Account account = Current();
			Account other = state.Accounts.Find(a => a.AndroidDeviceIds.Contains(deviceId) && a != account);
			if (other != null && !force) throw Fail(PlayFabErrorCode.InvalidParams, "The device is linked to another account");
			if (other != null) other.AndroidDeviceIds.Remove(deviceId);
			if (!account.AndroidDeviceIds.Contains(deviceId)) account.AndroidDeviceIds.Add(deviceId);
			return new LinkAndroidDeviceIDResult();
		}

		public static EmptyResponse UpdateAvatarUrl(string url) {
			Current().AvatarUrl = url;
			return new EmptyResponse();
		}

		// ---- Profiles
		static UserAccountInfo AccountInfo(Account a, bool self) {
			return new UserAccountInfo {
				PlayFabId = a.PlayFabId, Username = a.Username, Created = a.Created,
				TitleInfo = new UserTitleInfo { DisplayName = a.DisplayName, AvatarUrl = a.AvatarUrl, Created = a.Created, FirstLogin = a.Created, LastLogin = a.LastLogin, isBanned = a.Banned },
				PrivateInfo = self ? new UserPrivateAccountInfo { Email = a.Email } : null,
				AndroidDeviceInfo = self && a.AndroidDeviceIds.Count > 0 ? new UserAndroidDeviceInfo { AndroidDeviceId = a.AndroidDeviceIds[0] } : null,
				CustomIdInfo = self && a.CustomId != null ? new UserCustomIdInfo { CustomId = a.CustomId } : null,
			};
		}

		static PlayerProfileModel Profile(Account a) {
			return new PlayerProfileModel { PlayFabId = a.PlayFabId, DisplayName = a.DisplayName, AvatarUrl = a.AvatarUrl, Created = a.Created, LastLogin = a.LastLogin, Locations = new List<LocationModel>() };
		}

		static Dictionary<string, UserDataRecord> DataFor(Dictionary<string, UserDataRecord> data, List<string> keys, bool self) {
			return data.Where(kv => (keys == null || keys.Count == 0 || keys.Contains(kv.Key)) && (self || kv.Value.Permission != UserDataPermission.Private))
				.ToDictionary(kv => kv.Key, kv => Clone(kv.Value));
		}

		static GetPlayerCombinedInfoResultPayload Combined(Account a, GetPlayerCombinedInfoRequestParams p, bool self) {
			if (p == null) return null;
			GetPlayerCombinedInfoResultPayload payload = new GetPlayerCombinedInfoResultPayload();
			if (p.GetUserAccountInfo) payload.AccountInfo = AccountInfo(a, self);
			if (p.GetUserInventory && self) payload.UserInventory = Clone(a.Inventory);
			if (p.GetUserVirtualCurrency && self) {
				payload.UserVirtualCurrency = Balances(a);
				payload.UserVirtualCurrencyRechargeTimes = RechargeTimes(a);
			}
			if (p.GetUserData) payload.UserData = DataFor(a.Data, p.UserDataKeys, self);
			if (p.GetUserReadOnlyData) payload.UserReadOnlyData = DataFor(a.ReadOnlyData, p.UserReadOnlyDataKeys, self);
			if (p.GetPlayerStatistics) payload.PlayerStatistics = Statistics(a).FindAll(s => p.PlayerStatisticNames == null || p.PlayerStatisticNames.Count == 0 || p.PlayerStatisticNames.Contains(s.StatisticName));
			if (p.GetTitleData) payload.TitleData = TitleData(p.TitleDataKeys).Data;
			if (p.GetPlayerProfile) payload.PlayerProfile = Profile(a);
			return payload;
		}

		public static GetPlayerCombinedInfoResult CombinedInfo(GetPlayerCombinedInfoRequest request) {
			Account self = Current();
			Account account = string.IsNullOrEmpty(request.PlayFabId) ? self : Find(request.PlayFabId);
			if (account == null) throw Fail(PlayFabErrorCode.AccountNotFound, "User not found");
			return new GetPlayerCombinedInfoResult { PlayFabId = account.PlayFabId, InfoResultPayload = Combined(account, request.InfoRequestParameters ?? new GetPlayerCombinedInfoRequestParams(), account == self) };
		}

		public static UpdateUserDataResult UpdateUserData(UpdateUserDataRequest request) {
			Account account = Current();
			if (request.Data != null)
				foreach (KeyValuePair<string, string> kv in request.Data) {
					if (kv.Value == null) account.Data.Remove(kv.Key);
					else account.Data[kv.Key] = new UserDataRecord { Value = kv.Value, LastUpdated = DateTime.UtcNow, Permission = request.Permission ?? UserDataPermission.Private };
				}
			if (request.KeysToRemove != null)
				foreach (string key in request.KeysToRemove) account.Data.Remove(key);
			return new UpdateUserDataResult();
		}

		public static GetUserDataResult GetUserReadOnlyData(GetUserDataRequest request) {
			Account self = Current();
			Account account = string.IsNullOrEmpty(request.PlayFabId) ? self : Find(request.PlayFabId);
			if (account == null) throw Fail(PlayFabErrorCode.AccountNotFound, "User not found");
			return new GetUserDataResult { Data = DataFor(account.ReadOnlyData, request.Keys, account == self) };
		}

		// ---- Currencies and inventory
		static int Balance(Account a, string currency) {
			int value;
			return a.Currencies.TryGetValue(currency, out value) ? value : 0;
		}

		static void AddCurrency(Account a, string currency, int amount) {
			if (!title.Currencies.ContainsKey(currency)) throw Fail(PlayFabErrorCode.WrongVirtualCurrency, "Unknown currency " + currency);
			a.Currencies[currency] = Balance(a, currency) + amount;
			Recharge(a);
		}

		static void Recharge(Account a) {
			DateTime now = DateTime.UtcNow;
			foreach (KeyValuePair<string, CurrencyConfig> c in title.Currencies) {
				if (c.Value.RechargeSeconds <= 0) continue;
				int balance = Balance(a, c.Key);
				DateTime start;
				if (balance >= c.Value.RechargeMax) { a.RechargeStart.Remove(c.Key); continue; }
				if (!a.RechargeStart.TryGetValue(c.Key, out start)) { a.RechargeStart[c.Key] = now; continue; }
				while (balance < c.Value.RechargeMax && now >= start.AddSeconds(c.Value.RechargeSeconds)) {
					balance++;
					start = start.AddSeconds(c.Value.RechargeSeconds);
				}
				a.Currencies[c.Key] = balance;
				if (balance >= c.Value.RechargeMax) a.RechargeStart.Remove(c.Key);
				else a.RechargeStart[c.Key] = start;
			}
		}

		static Dictionary<string, int> Balances(Account a) {
			return title.Currencies.Keys.ToDictionary(c => c, c => Balance(a, c));
		}

		static Dictionary<string, VirtualCurrencyRechargeTime> RechargeTimes(Account a) {
			Dictionary<string, VirtualCurrencyRechargeTime> times = new Dictionary<string, VirtualCurrencyRechargeTime>();
			DateTime now = DateTime.UtcNow;
			foreach (KeyValuePair<string, CurrencyConfig> c in title.Currencies) {
				if (c.Value.RechargeSeconds <= 0) continue;
				DateTime start;
				DateTime at = a.RechargeStart.TryGetValue(c.Key, out start) ? start.AddSeconds(c.Value.RechargeSeconds) : now;
				times[c.Key] = new VirtualCurrencyRechargeTime { RechargeTime = at, SecondsToRecharge = Math.Max(0, (int)(at - now).TotalSeconds), RechargeMax = c.Value.RechargeMax };
			}
			return times;
		}

		static GetUserInventoryResult Inventory(Account a) {
			return new GetUserInventoryResult { Inventory = Clone(a.Inventory), VirtualCurrency = Balances(a), VirtualCurrencyRechargeTimes = RechargeTimes(a) };
		}

		public static GetUserInventoryResult GetUserInventory() { return Inventory(Current()); }

		// Adds the item (stacking onto an instance of a stackable item) and the contents of its bundle.
		static void Grant(Account a, CatalogItem item, List<ItemInstance> granted, string parent, string currency, uint price) {
			int? uses = item.Consumable != null && item.Consumable.UsageCount != null ? (int?)(int)item.Consumable.UsageCount : null;
			ItemInstance instance = item.IsStackable ? a.Inventory.Find(i => i.ItemId == item.ItemId) : null;
			if (instance != null) {
				if (uses != null) {
					instance.RemainingUses = (instance.RemainingUses ?? 0) + uses;
					instance.UsesIncrementedBy = uses;
				}
			} else {
				instance = new ItemInstance { ItemId = item.ItemId, ItemInstanceId = NewId(), ItemClass = item.ItemClass, DisplayName = item.DisplayName, CatalogVersion = item.CatalogVersion,
					PurchaseDate = DateTime.UtcNow, RemainingUses = uses, UnitCurrency = currency, UnitPrice = price, BundleParent = parent, CustomData = new Dictionary<string, string>() };
				a.Inventory.Add(instance);
			}
			granted.Add(Clone(instance));
			if (item.Bundle == null) return;
			if (item.Bundle.BundledVirtualCurrencies != null)
				foreach (KeyValuePair<string, uint> c in item.Bundle.BundledVirtualCurrencies) AddCurrency(a, c.Key, (int)c.Value);
			if (item.Bundle.BundledItems != null)
				foreach (string id in item.Bundle.BundledItems) {
					CatalogItem bundled = CatalogItem(id);
					if (bundled != null) Grant(a, bundled, granted, instance.ItemInstanceId, null, 0);
				}
		}

		public static PurchaseItemResult PurchaseItem(PurchaseItemRequest request) {
			Account account = Current();
			CatalogItem item = CatalogItem(request.ItemId);
			if (item == null) throw Fail(PlayFabErrorCode.ItemNotFound, "Item " + request.ItemId + " not found");
			Dictionary<string, uint> prices = item.VirtualCurrencyPrices;
			if (!string.IsNullOrEmpty(request.StoreId)) {
				List<StoreItem> store;
				if (!title.Stores.TryGetValue(request.StoreId, out store)) throw Fail(PlayFabErrorCode.StoreNotFound, "Store " + request.StoreId + " not found");
				StoreItem storeItem = store.Find(i => i.ItemId == request.ItemId);
				if (storeItem == null) throw Fail(PlayFabErrorCode.ItemNotFound, "Item " + request.ItemId + " not in store " + request.StoreId);
				prices = StorePrices(storeItem);
			}
			uint price;
			if (request.VirtualCurrency == null || request.VirtualCurrency == "RM" || prices == null || !prices.TryGetValue(request.VirtualCurrency, out price))
				throw Fail(PlayFabErrorCode.WrongVirtualCurrency, "Item " + request.ItemId + " cannot be bought with " + request.VirtualCurrency);
			if (request.Price != price) throw Fail(PlayFabErrorCode.WrongPrice, "Item " + request.ItemId + " costs " + price + " " + request.VirtualCurrency);
			if (Balance(account, request.VirtualCurrency) < price) throw Fail(PlayFabErrorCode.InsufficientFunds, "Insufficient funds");
			AddCurrency(account, request.VirtualCurrency, -(int)price);
			List<ItemInstance> granted = new List<ItemInstance>();
			Grant(account, item, granted, null, request.VirtualCurrency, price);
			// A pack of currencies alone is unpacked when bought: no instance is kept, so it can be bought again.
			if (item.Bundle != null && item.Bundle.BundledVirtualCurrencies != null && (item.Bundle.BundledItems == null || item.Bundle.BundledItems.Count == 0))
				account.Inventory.RemoveAll(i => i.ItemId == item.ItemId);
			return new PurchaseItemResult { Items = granted };
		}

		public static ValidateGooglePlayPurchaseResult ValidateReceipt(ValidateGooglePlayPurchaseRequest request) {
			Current();
			// No store's signing key is here, so no receipt can be shown genuine: billing answers unpaid.
			throw Fail(PlayFabErrorCode.InvalidReceipt, "The receipt could not be validated");
		}

		public static ConsumeItemResult ConsumeItem(ConsumeItemRequest request) {
			Account account = Current();
			ItemInstance instance = account.Inventory.Find(i => i.ItemInstanceId == request.ItemInstanceId);
			if (instance == null) throw Fail(PlayFabErrorCode.ItemNotFound, "Item instance not found");
			if (request.ConsumeCount < 1 || (instance.RemainingUses ?? 0) < request.ConsumeCount) throw Fail(PlayFabErrorCode.NoRemainingUses, "Not enough uses left");
			instance.RemainingUses -= request.ConsumeCount;
			if (instance.RemainingUses == 0) account.Inventory.Remove(instance);
			return new ConsumeItemResult { ItemInstanceId = instance.ItemInstanceId, RemainingUses = instance.RemainingUses.Value };
		}

		// ---- Friends
		public static GetFriendsListResult GetFriendsList() {
			Account account = Current();
			List<FriendInfo> friends = new List<FriendInfo>();
			foreach (string id in account.Friends) {
				Account friend = Find(id);
				if (friend != null)
					friends.Add(new FriendInfo { FriendPlayFabId = friend.PlayFabId, Username = friend.Username, TitleDisplayName = friend.DisplayName, Tags = new List<string>(), Profile = Profile(friend) });
			}
			return new GetFriendsListResult { Friends = friends };
		}

		public static AddFriendResult AddFriend(AddFriendRequest request) {
			Account account = Current();
			Account friend = state.Accounts.Find(a => a.PlayFabId == request.FriendPlayFabId || Same(a.Username, request.FriendUsername)
				|| Same(a.Email, request.FriendEmail) || Same(a.DisplayName, request.FriendTitleDisplayName));
			if (friend == null) throw Fail(PlayFabErrorCode.AccountNotFound, "User not found");
			if (friend == account) throw Fail(PlayFabErrorCode.InvalidParams, "You cannot add yourself as a friend");
			if (account.Friends.Contains(friend.PlayFabId)) throw Fail(PlayFabErrorCode.UsersAlreadyFriends, "Already friends");
			account.Friends.Add(friend.PlayFabId);
			return new AddFriendResult { Created = true };
		}

		// ---- Title
		public static GetTitleDataResult TitleData(List<string> keys, bool call = false) {
			if (call) Current();
			return new GetTitleDataResult { Data = title.TitleData.Where(kv => keys == null || keys.Count == 0 || keys.Contains(kv.Key)).ToDictionary(kv => kv.Key, kv => kv.Value) };
		}

		public static GetTitleNewsResult TitleNews(int? count) {
			Current();
			return new GetTitleNewsResult { News = Clone(title.News.OrderByDescending(n => n.Timestamp).Take(count ?? 10).ToList()) };
		}

		public static GetCatalogItemsResult Catalog() {
			Current();
			return new GetCatalogItemsResult { Catalog = Clone(title.Catalog) };
		}

		// A store's own prices stand over the catalog's.
		static Dictionary<string, uint> StorePrices(StoreItem storeItem) {
			if (storeItem.VirtualCurrencyPrices != null && storeItem.VirtualCurrencyPrices.Count > 0) return storeItem.VirtualCurrencyPrices;
			CatalogItem item = CatalogItem(storeItem.ItemId);
			return item == null || item.VirtualCurrencyPrices == null ? new Dictionary<string, uint>() : item.VirtualCurrencyPrices;
		}

		public static GetStoreItemsResult Store(string storeId) {
			Current();
			List<StoreItem> store;
			if (storeId == null || !title.Stores.TryGetValue(storeId, out store)) throw Fail(PlayFabErrorCode.StoreNotFound, "Store " + storeId + " not found");
			return new GetStoreItemsResult { StoreId = storeId, Store = store.Select(i => new StoreItem {
				ItemId = i.ItemId, DisplayPosition = i.DisplayPosition,
				VirtualCurrencyPrices = new Dictionary<string, uint>(StorePrices(i)),
				CustomData = i.CustomData is JObject ? ((JObject)i.CustomData).ToObject<Dictionary<string, object>>() : null }).ToList() };
		}
	}
}
