/*
 * Keeps the player's account state and fronts the PlayFab client layer: the profile, catalog,
 * title data, stores, notifications and pending real-money purchases live here. Most methods call
 * the GameEnginePlayerAccountPlayFab singleton with success and error delegates, update local
 * state, raise the static events and then call the caller's own callbacks, turning PlayFab errors
 * into GameEnginePlayerAccountError through FormatError. Cloud script results feed inventory,
 * statistics and notifications back into local state. Awake must run first, because it creates the
 * shared lists and starts a once-per-second re-login check. An offline cache mirrors currencies,
 * and spending done offline is uploaded after the next login.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using System.Linq;
using System.IO;

using Facebook.Unity;

/// <summary>
/// The events below are static members of a generic type, so each closed type T has its own set of
/// subscribers. Listeners must subscribe through the same T the game uses. Many methods reach the
/// live account through GameEngineSingleton&lt;PlayerAccount&gt;.Instance rather than this, so they
/// act on that instance whichever object they are called on.
/// </summary>
[PrefabAttribute("PlayerAccount")]
public abstract class GameEnginePlayerAccount<T> : GameEngineSingleton<T> where T : GameEngineSingleton<T>
{

    /// <summary>
    /// Profile of the logged-in player, created in Awake. Economy updates, cloud script statistics
    /// and the avatar are written into it, and the offline cache reads its currencies, name and ID
    /// from it.
    /// </summary>
    public PlayerAccountProfile userProfile;
    public Sprite userDefaultProfilePicture;

    /// <summary>
    /// OnCatalogItemsReceived walks this list, through the PlayerAccount singleton, and passes each
    /// entry to the item definition with the same ID.
    /// </summary>
    public List<CatalogItem> catalogItems;
    /// <summary>
    /// TitleDataReceived replaces this object as a whole. UpdateStores reads its Stores list to
    /// decide which stores to request.
    /// </summary>
    public PlayerAccountTitleData titleData;
    /// <summary>
    /// FormatError sets this when PlayFab reports an invalid session ticket. While it is true,
    /// IsReLoginRequired returns true.
    /// </summary>
    public bool invalidSession;

    /// <summary>
    /// DateTime.MinValue means no login has happened yet, and it turns off the session-age check in
    /// IsReLoginRequired. OnPlayerLoggedIn stamps this with local time.
    /// </summary>
    public DateTime loginTime = DateTime.MinValue;
    /// <summary>
    /// Session age limit in seconds. With the default of 30, a login at time t is flagged by the
    /// first check at which more than 30 seconds have passed, for example at t+31 s. At exactly
    /// 30.0 s the check still passes, because the comparison is a strict greater-than.
    /// </summary>
    public int loginSessionDurationInSeconds = 30;

    /// <summary>
    /// Real-money purchases waiting for the store's success or failure event. Entries are matched
    /// by item ID and removed when the event arrives, or when the store refuses to start the
    /// purchase.
    /// </summary>
    public List<GameEnginePlayerAccountPurchase> activePurchases;
    /// <summary>
    /// Makes sure a re-login cause is logged and sent to analytics only once. Login clears this
    /// flag, so the next cause after a fresh login is reported again. IsReLoginRequired still
    /// returns true on every call while a cause holds.
    /// </summary>
    bool reloginReasonReported = false;
    /// <summary>
    /// Checked first in IsReLoginRequired. While this is true, every check demands a re-login,
    /// whatever the state of the connection or session.
    /// </summary>
    public bool invalidGameVersion = false;
    public string requiredGameVersion = "0.0.0";
    /// <summary>
    /// GetTitleNews recreates both lists empty. UpdateNotifications appends to playerNotifications.
    /// Lookups search playerNotifications before titleNews.
    /// </summary>
    public List<GameEnginePlayerAccountNotification> titleNews;
    public List<GameEnginePlayerAccountNotification> playerNotifications;

    public List<string> notificationShownInSession;

    /// <summary>
    /// Created empty in Awake through CreateStores. AddStore keeps the store IDs in this list
    /// unique.
    /// </summary>
    public List<GameEngineStore> stores;

    protected GameEnginePlayerAccount()
    {
    }

    /// <summary>
    /// Each event is raised only through its matching virtual On... method below. An override that
    /// skips the base call therefore also silences the event.
    /// </summary>
    public static event Action onAccountInfoUpdated;
    public static event Action onInventoryUpdated;
    public static event Action<GameEnginePlayerAccountNotification> onNotificationReceived;
    public static event Action onVirtualCurrencyChanged;
    public static event Action<GameEngineItemDefinition> onItemPurchased;
    public static event Action onPlayerLogin;
    public static event Action<GameEnginePlayerAccountLoginResult> onPlayerLoginWithResult;
    public static event Action onRewardAvailable;
    public static event Action onReLoginRequired;

    /// <summary>
    /// Subclasses that override this must call the base. Otherwise the profile, the lists and the
    /// stores stay null, and the purchase event handlers and the login timer are never set up.
    /// </summary>
    public virtual void Awake()
    {
        // Created before anything else, so that callbacks and the first LoginCheck, which runs
        // immediately, have a profile to read.
        this.userProfile = new PlayerAccountProfile(true);
        this.activePurchases = new List<GameEnginePlayerAccountPurchase>();
        this.catalogItems = new List<CatalogItem>();
        this.titleData = new PlayerAccountTitleData();

        CreateStores();

        // Store results arrive as events, not as callbacks. OnProductPurchaseSuccess and
        // OnProductPurchaseFailed match them against activePurchases by product ID.
        GameEngineInAppPurchase.productPurchasedEvent += OnProductPurchaseSuccess;
        GameEngineInAppPurchase.productFailedEvent += OnProductPurchaseFailed;

        // Initialises the Facebook SDK at start-up when the build supports it. Any exception from
        // the SDK is swallowed, so a Facebook failure does not stop the account object from
        // starting.
        if (GameEngine.buildConfiguration.isFacebookSDKSupported == true)
        {
            try
            {
                if (FB.IsInitialized == false)
                {
                    FB.Init(delegate
                    {
                        if (FB.IsInitialized)
                            FB.ActivateApp();
                        else
                        { }
                    });
                }
            }
            catch (Exception e)
            { }
        }

        // Runs LoginCheck now and then once a second. IsReLoginRequired does the work, and
        // onReLoginRequired fires on every tick for as long as a cause holds.
        this.InvokeRepeating("LoginCheck", 0.0f, 1.0f);
    }

    /// <summary>
    /// Reports offline when the device has no network, and also when the debug singleton's offline
    /// simulation is on. The simulation lets the offline paths run on a connected device.
    /// </summary>
    public virtual bool InternetReachable()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
            return false;

        if (GameEngineSingleton<GameEngineDebug>.Instance.simulateOfflineMode == true)
            return false;

        return true;        
    }

    /// <summary>
    /// Every login path here calls this before SyncOfflineStorage. The timestamp it records starts
    /// the session-age countdown in IsReLoginRequired, so overrides should call the base.
    /// </summary>
    public virtual void OnPlayerLoggedIn(GameEnginePlayerAccountLoginResult loginResult)
    {
        this.loginTime = System.DateTime.Now;
    }

    public virtual void OnAccountInfoUpdated()
    {
        if (GameEnginePlayerAccount<T>.onAccountInfoUpdated != null)
        {
            GameEnginePlayerAccount<T>.onAccountInfoUpdated();
        }
    }

    public virtual void OnInventoryUpdated()
    {
        if (GameEnginePlayerAccount<T>.onInventoryUpdated != null)
        {
            GameEnginePlayerAccount<T>.onInventoryUpdated();
        }
    }

    public virtual void OnNotificationReceived(GameEnginePlayerAccountNotification notification)
    {
        if (GameEnginePlayerAccount<T>.onNotificationReceived != null)
        {
            GameEnginePlayerAccount<T>.onNotificationReceived(notification);
        }
    }

    public virtual void OnTitleDataReceived()
    {
    }

    public virtual void ReLoginRequired()
    {
        if (GameEnginePlayerAccount<T>.onReLoginRequired != null)
        {
            GameEnginePlayerAccount<T>.onReLoginRequired();
        }
    }

    /// <summary>
    /// Raises the parameterless onPlayerLogin first, then onPlayerLoginWithResult with the same
    /// result.
    /// </summary>
    public virtual void OnPlayerLogin(GameEnginePlayerAccountLoginResult result)
    {
        if (GameEnginePlayerAccount<T>.onPlayerLogin != null)
        {
            GameEnginePlayerAccount<T>.onPlayerLogin();
        }

        if (GameEnginePlayerAccount<T>.onPlayerLoginWithResult != null)
        {
            GameEnginePlayerAccount<T>.onPlayerLoginWithResult(result);
        }
    }

    /// <summary>
    /// Writes one key/value pair as Public user data through the PlayFab layer. When nobody is
    /// logged in, the call does nothing and reports no error.
    /// </summary>
    public virtual void UpdatePlayerData(string key, string value)
    {
        if (GameEngineSingleton<PlayerAccount>.Instance.IsUserLoggedIn() == true)
            GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.UpdateUserData(new Dictionary<string, string>() { { key, value } }, "Public" );
    }

    /// <summary>
    /// Reads only the locally cached userData. Returns null when the key is absent.
    /// </summary>
    public virtual string GetPlayerData(string key)
    {
        if (this.userProfile.userData.ContainsKey(key) == true)
            return this.userProfile.userData[key];
        return null;
    }

    /// <summary>
    /// A null profile means the local player's profile. A missing statistic gives defaultValue, so
    /// GetPlayerStatisticValue("Wins", 0) returns 0 for a player who has never recorded Wins.
    /// </summary>
    public virtual int GetPlayerStatisticValue(string key, int defaultValue, PlayerAccountProfile profile = null)
    {
        if (profile == null)
            profile = this.userProfile;

        int value;
        if (profile.userStatistics.TryGetValue(key, out value) == false)
            return defaultValue;
        return value;
    }

    // Update account profile

    public void UpdateAccountData(Action<GameEnginePlayerAccountUpdateAccountDataResult> _result, Action<GameEnginePlayerAccountError> _error)
    {
        // Refreshes the local profile from PlayFab and reports success as an empty result object.
        // The avatar download below starts at once, without waiting for this request to finish.
        GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.UpdateAccountInfo(this.userProfile, delegate(GetPlayerCombinedInfoResult result)
        {
            if (_result != null)
            {
                _result(new GameEnginePlayerAccountUpdateAccountDataResult());
            }
        }, delegate(PlayFabError error)
        {
            if (_error != null)
            {
                _error(FormatError(error));
            }
        });

        this.UpdateLocalUserAvatar();
    }

    // Update user inventory

    public virtual void UpdateLocalEconomy(List<ItemInstance> _userInventory, Dictionary<string, int> _userVirtualCurrency, Dictionary<string, VirtualCurrencyRechargeTime> _userVirtualCurrencyRechargeTimes)
    {
        // Each part is replaced only when it is supplied. A null inventory keeps the old items,
        // and a null currency map keeps both the balances and the recharge times.
        // onAccountInfoUpdated fires and the offline cache is refreshed even when both are null.
        if (_userInventory != null)
        {
            this.userProfile.userInventory = _userInventory;
            this.OnUserInventoryChanged();
        }

        if (_userVirtualCurrency != null)
        {
            this.userProfile.userVirtualCurrency = _userVirtualCurrency;
            // Recharge times are replaced together with the balances, even when the recharge map
            // passed in is null.
            this.userProfile.userVirtualCurrencyRechargeTimes = _userVirtualCurrencyRechargeTimes;
            this.OnVirtualCurrencyChanged();
        }

        this.OnAccountInfoUpdated();

        // Mirrors the new balances into the offline cache, so offline spending starts from the
        // latest server value.
        this.UpdateOfflineStorage();
    }

    // Errors

    public virtual GameEnginePlayerAccountError FormatError(PlayFabError _error)
    {
        // Wraps the PlayFab error in a fresh base error object. The two-argument overloads do the
        // work.
        return FormatError(new GameEnginePlayerAccountError(), _error);
    }

    public virtual GameEnginePlayerAccountError FormatError(string errorMessage)
    {
        return FormatError(new GameEnginePlayerAccountError(), errorMessage);
    }

    /// <summary>
    /// Appends each ErrorDetails entry to the message on its own line, with the values joined by
    /// commas. For the message "Invalid input" and details {Username: [too short, taken]}, the
    /// result is "Invalid input\ntoo short, taken". Details are skipped when the message is null.
    /// The same instance is filled and returned, so callers can cast the result back to the subtype
    /// they passed in.
    /// </summary>
    public virtual GameEnginePlayerAccountError FormatError(GameEnginePlayerAccountError error, PlayFabError _error)
    {
        string errorMessage = _error.ErrorMessage;

        if (_error.ErrorDetails != null && errorMessage != null)
        {
            foreach (KeyValuePair<string, List<string>> keyValue in _error.ErrorDetails)
                errorMessage = errorMessage + "\n" + string.Join(", ", keyValue.Value.ToArray());
        }

        error.playFabError = _error;
        error.errorMessage = errorMessage;

        // HandleError runs before the session check and may rewrite errorMessage.
        HandleError(error);

        // The next LoginCheck tick sees this flag through IsReLoginRequired and fires
        // onReLoginRequired.
        if (_error.Error == PlayFabErrorCode.InvalidSessionTicket)
            this.invalidSession = true;

        return error;
    }

    /// <summary>
    /// Used for local failures that have no PlayFab error. The caller's error object is filled and
    /// returned as the same instance, which is what makes the subtype casts at the call sites
    /// valid.
    /// </summary>
    public virtual GameEnginePlayerAccountError FormatError(GameEnginePlayerAccountError error, string errorMessage)
    {
        error.playFabError = null;
        error.errorMessage = errorMessage;

        HandleError(error);

        if (error.playFabError != null && error.playFabError.Error == PlayFabErrorCode.InvalidSessionTicket)
            this.invalidSession = true;

        return error;
    }

    /// <summary>
    /// Removes the title ID from the message before it is logged and handed to callers, in its
    /// all-lower-case and all-upper-case forms. With title ID AB12, both "ab12" and "AB12" are
    /// erased.
    /// </summary>
    public virtual void HandleError(GameEnginePlayerAccountError error)
    {
        if (error != null && error.errorMessage != null)
        {
            if (error.errorMessage.Contains(GameEngine.buildConfiguration.titleID.ToLower()) == true)
                error.errorMessage = error.errorMessage.Replace(GameEngine.buildConfiguration.titleID.ToLower(), string.Empty);

            if (error.errorMessage.Contains(GameEngine.buildConfiguration.titleID.ToUpper()) == true)
                error.errorMessage = error.errorMessage.Replace(GameEngine.buildConfiguration.titleID.ToUpper(), string.Empty);
        }

        Debug.Log("GameEnginePlayerAccount: Error '" + error.errorMessage + "'");
    }

    // Account

    public virtual void GetPlayerProfile(string playerID, Action<PlayerAccountProfile> _result, Action<GameEnginePlayerAccountError> _error)
    {
        // Fetches another player's data into a new profile and hands that profile to the caller.
        // The local userProfile is not passed to the request.
        PlayerAccountProfile profile = new PlayerAccountProfile(false);
        profile.userPlayerAccountID = playerID;

        GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.UpdateAccountInfo(profile, delegate(PlayFab.ClientModels.GetPlayerCombinedInfoResult result)
        {
            if (_result != null)
                _result(profile);
        }, delegate(PlayFabError error)
        {
            if (_error != null)
                _error(FormatError(error));
        });
    }

    /// <summary>
    /// Rebuilds the title data by stitching the pairs into one JSON object and deserialising it
    /// into PlayerAccountTitleData. Values are inserted raw, so each must already be valid JSON.
    /// Keys are quoted but not escaped. Empty or null values are skipped, so {Stores: ["main"],
    /// Motd: ""} becomes {"Stores" : ["main"]}.
    /// </summary>
    public void TitleDataReceived(Dictionary<string, string> titleData_)
    {
        // first controls the separator, so no comma comes before the first kept entry. When no
        // entry is kept, the text is just {}.
        bool first = true;
        string value = "{";

        foreach (KeyValuePair<string, string> keyValue in titleData_)
        {
            if (string.IsNullOrEmpty(keyValue.Value) == true)
                continue;

            if (first == false)
                value = value + " , ";

            value = value + "\"" + keyValue.Key + "\" : " + keyValue.Value;
            first = false;
        }

        value = value + "}";

        // Replaces the whole titleData object. Any field missing from this batch takes the type's
        // default value.
        this.titleData = PlayFab.Json.JsonWrapper.DeserializeObject<PlayerAccountTitleData>(value);
    }

    // User avatar

    public string GetLocalUserAvatarURL()
    {
        // Chooses the avatar source by account type, checking Facebook first. A Facebook account
        // gets a 128x128 square Graph API picture URL built from its Facebook ID. Google Play and
        // Game Center accounts both ask GameEngineGameCenter. Any other account yields null, which
        // makes the avatar updates do nothing.
        if (GameEngineSingleton<PlayerAccount>.Instance.userProfile.IsFacebookAccount() == true)
        {
            return "https://graph.facebook.com/" + GameEngineSingleton<PlayerAccount>.Instance.userProfile.FacebookID() + "/picture?type=square&width=128&height=128";
        }

        if (GameEngineSingleton<PlayerAccount>.Instance.userProfile.IsGooglePlayAccount() == true)
        {
            return GameEngineSingleton<GameEngineGameCenter>.Instance.GetAvatarURL();
        }

        if (GameEngineSingleton<PlayerAccount>.Instance.userProfile.IsGameCenterAccount() == true)
        {
            return GameEngineSingleton<GameEngineGameCenter>.Instance.GetAvatarURL();
        }

        return null;
    }

    /// <summary>
    /// Stores the chosen URL on the PlayFab profile, which is where BuildLeaderboardEntry later
    /// reads Profile.AvatarUrl. Nothing is sent for a null or empty URL. Only a failure is
    /// reported, as an error log.
    /// </summary>
    public void SetLocalUserAvatarURL()
    {
        string avatarURL = this.GetLocalUserAvatarURL();

        if (string.IsNullOrEmpty(avatarURL) == false)
        {
            UpdateAvatarUrlRequest updateAvatarURLRequest = new UpdateAvatarUrlRequest();
            updateAvatarURLRequest.ImageUrl = avatarURL;

            PlayFabClientAPI.UpdateAvatarUrl(updateAvatarURLRequest, null, delegate(PlayFabError error)
            {
                Debug.LogError("SetUserAvatarURL: failed to update avatar URL");
            });
        }
    }

    /// <summary>
    /// Coroutine that downloads an image and wraps it in a sprite, with the pivot at the zero
    /// vector. The callback runs once, with null on a download error or a missing texture, so
    /// callers need only a null check.
    /// </summary>
    public static IEnumerator GetAvatarFromURL_(string url, Action<Sprite> _result)
    {
        Sprite sprite = null;
        Texture2D profileTexture = null;

        // The URL is escaped first, so characters such as spaces in an ID do not break the
        // request.
        WWW www = new WWW(System.Uri.EscapeUriString(url));
        yield return www;

        if (string.IsNullOrEmpty(www.error) == false)
        {
            Debug.LogWarning("GetAvatarFromURL_: failed to download '" + url + "' with " + www.error);
        }
        else
        {
            profileTexture = www.texture;

            if (profileTexture != null)
            {
                sprite = Sprite.Create(profileTexture, new Rect(0, 0, profileTexture.width, profileTexture.height), new Vector2());
            }
        }
        // Disposed before the callback on both the error path and the success path.
        www.Dispose();

        if (_result != null)
        {
            _result(sprite);
        }
    }

    /// <summary>
    /// A static method still needs a MonoBehaviour to run the coroutine, so it borrows the
    /// PlayerAccount singleton. An empty or null URL reports null at once and starts no download.
    /// </summary>
    public static void GetAvatarFromURL(string url, Action<Sprite> _result)
    {
        if (string.IsNullOrEmpty(url) == true)
        {
            if (_result != null)
                _result(null);
            return;
        }

        GameEngineSingleton<PlayerAccount>.Instance.StartCoroutine(GetAvatarFromURL_(url, _result));
    }

    /// <summary>
    /// Saves the downloaded avatar as profileImage.png so that GetCachedProfilePicture can reload
    /// it later, then sets it on the profile and raises onAccountInfoUpdated. A failed or skipped
    /// download leaves the old picture in place and fires nothing.
    /// </summary>
    public void UpdateLocalUserAvatar()
    {
        GetAvatarFromURL(GetLocalUserAvatarURL(), delegate(Sprite sprite)
        {
            if (sprite != null)
            {
                GameEngineMisc.SaveTextureToFile(sprite.texture, "profileImage.png");
                userProfile.userProfilePicture = sprite;

                OnAccountInfoUpdated();
            }
        });
    }

    /// <summary>
    /// Builds the large Facebook Graph picture URL for any Facebook ID and downloads it through the
    /// same path as the other avatars.
    /// </summary>
    public static void GetUserFacebookAvatar(string facebookID, Action<Sprite> _result)
    {
        GameEnginePlayerAccount<T>.GetAvatarFromURL("https://graph.facebook.com/" + facebookID + "/picture?type=large", _result);
    }

    /// <summary>
    /// Loads the file written by UpdateLocalUserAvatar, so a picture can be shown before any
    /// download. When the file is missing, the profile's picture is left as it was. LogOut deletes
    /// the same file.
    /// </summary>
    public void GetCachedProfilePicture(GameEnginePlayerAccountProfile profile)
    {
        Texture2D profileTexture = GameEngineMisc.LoadTextureFromFile("profileImage.png");
        if (profileTexture != null)
        {
            Sprite profilePicture = Sprite.Create(profileTexture, new Rect(0, 0, profileTexture.width, profileTexture.height), new Vector2());

            if (profilePicture != null)
                profile.userProfilePicture = profilePicture;
        }
    }

    // CloudScript Execution

    public virtual Dictionary<string, object> ExecuteCloudScriptBuildArguments(Dictionary<string, object> arguments)
    {
        // Adds the client context fields to the caller's dictionary in place and returns it,
        // creating a new dictionary when the argument is null. Dictionary.Add throws if the caller
        // has already used one of these four keys. Platform is always sent as Android.
        if (arguments == null)
            arguments = new Dictionary<string, object>();

        arguments.Add("Platform", "Android");
        arguments.Add("GameVersion", GameEngine.buildConfiguration.gameVersion);
        arguments.Add("IsGuest", GameEngineSingleton<PlayerAccount>.Instance.IsGuest());
        arguments.Add("IsFacebook", GameEngineSingleton<PlayerAccount>.Instance.userProfile.IsFacebookAccount());
        return arguments;
    }

    /// <summary>
    /// Applies the known keys of a script result to local state. UserInventory goes through
    /// UpdateLocalEconomy. UserStatistics overwrites or adds single statistics. Notifications is
    /// merged through UpdateNotifications. Other keys are left for the caller.
    /// </summary>
    public virtual void ExecuteCloudScriptParseResultArguments(Dictionary<string, object> dictionary)
    {
        if (dictionary.ContainsKey("UserInventory") == true)
        {
            // The value is turned into text and parsed again as a PlayFab inventory result, so the
            // script must return the same shape as GetUserInventory.
            GetUserInventoryResult userInventoryResult = PlayFab.Json.JsonWrapper.DeserializeObject<GetUserInventoryResult>(dictionary["UserInventory"].ToString());
            this.UpdateLocalEconomy(userInventoryResult.Inventory, userInventoryResult.VirtualCurrency, userInventoryResult.VirtualCurrencyRechargeTimes);
        }

        if (dictionary.ContainsKey("UserStatistics") == true)
        {
            List<StatisticValue> newStatistics = PlayFab.Json.JsonWrapper.DeserializeObject<List<StatisticValue>>(dictionary["UserStatistics"].ToString());
            if (newStatistics != null)
            {
                // Statistics merge by name, and existing values missing from the list are kept.
                // For example, {Wins:3, Level:2} plus [Wins=5] gives {Wins:5, Level:2}.
                foreach (StatisticValue statistic in newStatistics)
                    userProfile.userStatistics[statistic.StatisticName] = statistic.Value;
            }

            // Fires even when the list parsed to null.
            GameEngineSingleton<PlayerAccount>.Instance.OnAccountInfoUpdated();
        }

        if ((dictionary.ContainsKey("Notifications") == true) && (dictionary["Notifications"] != null))
        {
            this.UpdateNotifications(dictionary["Notifications"].ToString());
        }
    }

    public void ExecuteCloudScript(string methodName, Dictionary<string, object> arguments, Action<GameEnginePlayerAccountExecuteCloudScriptResult, Dictionary<string, object>> _result, Action<GameEnginePlayerAccountErrorExecuteCloudScript> _error)
    {
        ExecuteCloudScript<Dictionary<string, object>>(methodName, arguments, _result, _error);
    }

    /// <summary>
    /// Runs a named cloud script and turns its outcome into the game's result types. Script logs
    /// are echoed as error logs. A script-side error becomes a ScriptNotFound-tagged error carrying
    /// the method name. A transport error goes through FormatError. On success, the function result
    /// is deserialised as JSONObject, and when that is a dictionary its known keys update local
    /// state before the caller sees it.
    /// </summary>
    public void ExecuteCloudScript<JSONObject>(string methodName, Dictionary<string, object> arguments, Action<GameEnginePlayerAccountExecuteCloudScriptResult, JSONObject> _result, Action<GameEnginePlayerAccountErrorExecuteCloudScript> _error)
    {
        GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.ExecuteCloudScript(methodName, arguments, delegate(ExecuteCloudScriptResult result)
        {
            if (result.Logs != null)
            {
                foreach (LogStatement log in result.Logs)
                {
                    Debug.LogError("ExecuteCloudScript: " + log.Message);
                }
            }

            if (result.Error != null)
            {
                // Script-side failures bypass FormatError, so the title-ID stripping in
                // HandleError and the invalid-session flag do not apply to them.
                GameEnginePlayerAccountErrorExecuteCloudScript error = new GameEnginePlayerAccountErrorExecuteCloudScript();
                error.errorMessage = "Script Execution Error, " + result.Error.Error + " , " + result.Error.Message;
                error.playFabError = new PlayFabError();
                error.playFabError.Error = PlayFabErrorCode.ScriptNotFound;
                error.playFabError.ErrorMessage = methodName + "(), " + result.Error.Error;

                string logStr = string.Empty;
                if (result.Logs != null)
                {
                    foreach (LogStatement log in result.Logs)
                        logStr += log.ToString() + "\n";
                }

                Debug.LogError("GameEnginePlayerAccount: '" + methodName + "' Error '" + error.errorMessage + "'.\nStack: " + result.Error.StackTrace + "\nLogs: " + logStr);

                if (_error != null)
                {
                    _error(error);
                }

                return;
            }
            else
            {
                // The result is parsed, and local state updated, only when a result callback is
                // given. With _result null, any inventory, statistics or notifications the script
                // returns are not applied.
                if (_result != null)
                {
                    if (result.FunctionResult != null)
                    {
                        string objectString = result.FunctionResult.ToString();
                        JSONObject jsonObject = PlayFab.Json.JsonWrapper.DeserializeObject<JSONObject>(objectString);
                        // For typed results such as the combined leaderboard type, this cast
                        // yields null and ExecuteCloudScriptParseResultArguments is skipped. Only
                        // dictionary results update local state.
                        Dictionary<string, object> resultArguments = jsonObject as Dictionary<string, object>;

                        if (resultArguments != null)
                        {
                            ExecuteCloudScriptParseResultArguments(resultArguments);
                        }

                        _result(new GameEnginePlayerAccountExecuteCloudScriptResult(), jsonObject);
                    }
                    else
                    {
                        // An empty function result still counts as success and passes
                        // default(JSONObject), which is null for reference types.
                        _result(new GameEnginePlayerAccountExecuteCloudScriptResult(), default(JSONObject));
                    }
                }
            }
        }, delegate(PlayFabError error)
        {
            if (_error != null)
            {
                GameEnginePlayerAccountErrorExecuteCloudScript instance = new GameEnginePlayerAccountErrorExecuteCloudScript();
                // FormatError fills and returns this same instance, so the cast back to the script
                // error type holds.
                instance = (GameEnginePlayerAccountErrorExecuteCloudScript)FormatError(instance, error);
                _error(instance);
            }
        });
    }

    // Virtual currency

    public virtual int GetVirtualCurrencyBalance(string currencyID, PlayerAccountProfile profile = null)
    {
        // Returns 0 both for a missing currency and for a profile with no currency map yet, so a
        // zero balance does not tell empty from not loaded.
        if (profile == null)
            profile = this.userProfile;

        if (profile.userVirtualCurrency == null)
            return 0;

        if (profile.userVirtualCurrency.ContainsKey(currencyID) == true)
            return profile.userVirtualCurrency[currencyID];
        return 0;
    }

    /// <summary>
    /// Compares only the local balance with the listed price, and a balance equal to the price
    /// counts. So 50 coins fund a 50-coin item, but 49 do not. The PlayFab purchase can still fail
    /// with InsufficientFunds.
    /// </summary>
    public virtual bool IsItemFundable(GameEngineItemDefinition item, GameEngineStoreItemPrices prices)
    {
        int availableCurrency = GetVirtualCurrencyBalance(prices.purchaseCurrencyID);
        if (availableCurrency >= prices.purchasePrice)
            return true;
        return false;
    }

    /// <summary>
    /// Grants the item through the GrantItem cloud script, sending only its ID. When no user is
    /// logged in, it fails locally with "Player not logged in" and sends no request. Any inventory
    /// the script returns is applied inside ExecuteCloudScript before the caller is told.
    /// </summary>
    public virtual void GrantItem(GameEngineItemDefinition item, Action<GameEnginePlayerAccountGrantItemResult> _result = null, Action<GameEnginePlayerAccountErrorExecuteCloudScript> _error = null)
    {
        if (GameEngineSingleton<PlayerAccount>.Instance.IsUserLoggedIn() == false)
        {
            if (_error != null)
                _error(new GameEnginePlayerAccountErrorExecuteCloudScript() { errorMessage = "Player not logged in" });
            return;
        }

        ExecuteCloudScript("GrantItem", new Dictionary<string, object>() { { "Item", item.itemID } }, delegate(GameEnginePlayerAccountExecuteCloudScriptResult result, Dictionary<string, object> resultArguments)
        {
            if (_result != null)
                _result(new GameEnginePlayerAccountGrantItemResult());
        }, delegate(GameEnginePlayerAccountErrorExecuteCloudScript error)
        {
            if (_error != null)
                _error(error);
        });
    }

    /// <summary>
    /// The virtual-currency path calls this. The real-money path in OnProductPurchaseSuccess does
    /// not.
    /// </summary>
    public virtual void OnItemPurchased(GameEngineItemDefinition itemDefinition)
    {
        if (GameEnginePlayerAccount<T>.onItemPurchased != null)
        {
            GameEnginePlayerAccount<T>.onItemPurchased(itemDefinition);
        }
    }

    public virtual void OnVirtualCurrencyChanged()
    {
        if (GameEnginePlayerAccount<T>.onVirtualCurrencyChanged != null)
        {
            GameEnginePlayerAccount<T>.onVirtualCurrencyChanged();
        }
    }

    public virtual void OnRewardAvailable()
    {
        if (GameEnginePlayerAccount<T>.onRewardAvailable != null)
        {
            GameEnginePlayerAccount<T>.onRewardAvailable();
        }
    }

    /// <summary>
    /// Hands each PlayFab catalog entry to the item definition with the same ID. Entries the client
    /// has no definition for are logged and skipped.
    /// </summary>
    public virtual void OnCatalogItemsReceived()
    {
        foreach (CatalogItem item in GameEngineSingleton<PlayerAccount>.Instance.catalogItems)
        {
            GameEngineItemDefinition itemDefinition = GameEngineSingleton<Items>.Instance.GetItemDefinitionByID(item.ItemId);

            if (itemDefinition != null)
            {
                itemDefinition.OnCatalogItemReceived(item);
            }
            else
            {
                Debug.LogWarning("GameEnginePlayerAccount: No item for catalogItem '" + item.ItemId + "'");
            }
        }
    }

    /// <summary>
    /// Routes by price type: prices marked as virtual currency go to PlayFab, and all others go to
    /// the platform store. A null store item fails at once with "Item is not purchasable".
    /// </summary>
    public virtual void PurchaseItem(GameEngineStoreItem storeItem, Action<GameEnginePurchaseItemResult> _result, Action<GameEnginePlayerAccountErrorPurchase> _error)
    {
        if (storeItem != null && storeItem.prices.purchaseWithVirtualCurrency == true)
        {
            this.PurchaseItemWithVirtualCurrency(storeItem.itemDefinition, storeItem.prices, storeItem, _result, _error);
        }
        else if (storeItem != null)
        {
            this.PurchaseItemWithRealCurrency(storeItem.itemDefinition, storeItem.prices, storeItem, _result, _error);
        }
        else
        {
            GameEnginePlayerAccountErrorPurchase error = new GameEnginePlayerAccountErrorPurchase();

            if (_error != null)
                _error((GameEnginePlayerAccountErrorPurchase)FormatError(error, "Item is not purchasable"));
        }
    }

    /// <summary>
    /// Same routing using the definition's catalog prices. The PlayFab purchase then receives a
    /// null storeItem.
    /// </summary>
    public virtual void PurchaseItem(GameEngineItemDefinition itemDefinition, Action<GameEnginePurchaseItemResult> _result, Action<GameEnginePlayerAccountErrorPurchase> _error)
    {
        if (itemDefinition != null && itemDefinition.catalogPrices.purchaseWithVirtualCurrency == true)
        {
            this.PurchaseItemWithVirtualCurrency(itemDefinition, itemDefinition.catalogPrices, null, _result, _error);
        }
        else if (itemDefinition != null)
        {
            this.PurchaseItemWithRealCurrency(itemDefinition, itemDefinition.catalogPrices, null, _result, _error);
        }
        else
        {
            GameEnginePlayerAccountErrorPurchase error = new GameEnginePlayerAccountErrorPurchase();

            if (_error != null)
                _error((GameEnginePlayerAccountErrorPurchase)FormatError(error, "Item is not purchasable"));
        }
    }

    /// <summary>
    /// Buys through PlayFab. On success it logs the spend to analytics as a negative amount, so a
    /// 100-coin price logs -100, then raises onItemPurchased and returns the item. These three
    /// steps run only when a result callback was given. An InsufficientFunds error sets
    /// insufficientFunds on the error passed back.
    /// </summary>
    public virtual void PurchaseItemWithVirtualCurrency(GameEngineItemDefinition itemDefinition, GameEngineStoreItemPrices prices, GameEngineStoreItem storeItem, Action<GameEnginePurchaseItemResult> _result, Action<GameEnginePlayerAccountErrorPurchase> _error)
    {
        GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.PurchaseItem(itemDefinition, prices, storeItem, delegate(PurchaseItemResult result)
        {
            if (_result != null)
            {
                GameEngineSingleton<GameEngineAnalytics>.Instance.VirtualCurrencyChanged(-prices.purchasePrice, prices.purchaseCurrencyID, itemDefinition, null, null);

                GameEnginePurchaseItemResult instance = new GameEnginePurchaseItemResult();
                OnItemPurchased(itemDefinition);

                instance.item = itemDefinition;
                _result(instance);
            }
        }, delegate(PlayFabError error)
        {
            GameEnginePlayerAccountErrorPurchase instance = new GameEnginePlayerAccountErrorPurchase();
            if (error.Error == PlayFabErrorCode.InsufficientFunds)
                instance.insufficientFunds = true;

            if (_error != null)
                _error((GameEnginePlayerAccountErrorPurchase)FormatError(instance, error));
        });
    }

    /// <summary>
    /// Registers the pending purchase before starting the store flow, because the store's outcome
    /// arrives later as an event that is looked up by item ID. If the store refuses to start, the
    /// entry is removed again and the caller gets "Item is not purchasable" straight away.
    /// </summary>
    public virtual void PurchaseItemWithRealCurrency(GameEngineItemDefinition itemDefinition, GameEngineStoreItemPrices prices, GameEngineStoreItem storeItem, Action<GameEnginePurchaseItemResult> _result, Action<GameEnginePlayerAccountErrorPurchase> _error)
    {
        GameEnginePlayerAccountPurchase purchase = new GameEnginePlayerAccountPurchase();
        purchase.item = itemDefinition;
        purchase.result = _result;
        purchase.error = _error;
        // Added before PurchaseProduct, so the entry exists even if the store reports back during
        // that call.
        activePurchases.Add(purchase);

        if (GameEngineSingleton<GameEngineInAppPurchase>.Instance.PurchaseProduct(itemDefinition.itemID) == false)
        {
            activePurchases.Remove(purchase);

            GameEnginePlayerAccountErrorPurchase error = new GameEnginePlayerAccountErrorPurchase();

            if (_error != null)
                _error((GameEnginePlayerAccountErrorPurchase)FormatError(error, "Item is not purchasable"));
        }
    }

    /// <summary>
    /// Linear search that returns the first pending purchase for the product ID. When one item is
    /// bought twice before the first purchase completes, events are matched to the oldest entry
    /// first.
    /// </summary>
    public GameEnginePlayerAccountPurchase GetActivePurchase(string productId)
    {
        foreach (GameEnginePlayerAccountPurchase purchase in activePurchases)
        {
            if (purchase.item.itemID == productId)
                return purchase;
        }

        return null;
    }

    /// <summary>
    /// The pending entry is removed first, then the receipt is validated through PlayFab. Only a
    /// valid receipt reaches the caller's result, and a validation failure goes to the caller's
    /// error. Events for products with no pending entry are ignored.
    /// </summary>
    public void OnProductPurchaseSuccess(GameEngineInAppPurchaseProductResult result)
    {
        GameEnginePlayerAccountPurchase purchase = GetActivePurchase(result.productId);
        if (purchase != null)
        {
            activePurchases.Remove(purchase);

            GameEnginePurchaseItemResult purchaseResult = new GameEnginePurchaseItemResult();
            purchaseResult.item = purchase.item;

            GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.ValidateReceipt(result, delegate()
            {
                if (purchase.result != null)
                {
                    purchase.result(purchaseResult);
                }

            }, delegate(PlayFabError error)
            {
                GameEnginePlayerAccountErrorPurchase instance = new GameEnginePlayerAccountErrorPurchase();

                if (purchase.error != null)
                    purchase.error((GameEnginePlayerAccountErrorPurchase)FormatError(instance, error));
            });
        }
    }

    /// <summary>
    /// Clears the pending entry and reports a generic store failure message. The store's own reason
    /// is not included.
    /// </summary>
    public void OnProductPurchaseFailed(GameEngineInAppPurchaseProductResult result)
    {
        GameEnginePlayerAccountPurchase purchase = GetActivePurchase(result.productId);
        if (purchase != null)
        {
            activePurchases.Remove(purchase);

            GameEnginePlayerAccountErrorPurchase error = new GameEnginePlayerAccountErrorPurchase();

            if (purchase.error != null)
                purchase.error((GameEnginePlayerAccountErrorPurchase)FormatError(error, "Failed to purchase item from store"));
        }
    }

    // Inventory

    public virtual void UpdateUserInventory()
    {
        // Fire-and-forget refresh: no callbacks are passed, so neither completion nor errors reach
        // the caller.
        GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.UpdateUserInventory(null, null);
    }

    /// <summary>
    /// Runs the CheckForNotifications script. Any notifications it returns are merged inside
    /// ExecuteCloudScript before updateCallback runs. Does nothing when logged out. Errors are
    /// dropped without calling updateCallback.
    /// </summary>
    public virtual void CheckForNotifications(Action updateCallback)
    {
        if(this.IsUserLoggedIn() == false) 
          return;

        this.ExecuteCloudScript("CheckForNotifications", new Dictionary<string, object>(), delegate(GameEnginePlayerAccountExecuteCloudScriptResult result, Dictionary<string, object> resultArguments)
        {
            updateCallback();
        }, delegate(GameEnginePlayerAccountErrorExecuteCloudScript error)
        {
        });
    }

    /// <summary>
    /// Rebuilds the item instances from scratch: every instance is cleared, then each inventory
    /// entry whose ID has a definition is added back. Unknown item IDs are skipped silently.
    /// onInventoryUpdated fires after the whole set has been rebuilt.
    /// </summary>
    public virtual void OnUserInventoryChanged()
    {
        string inventoryItems = string.Empty;

        // Clearing first stops the counts from doubling, since every call re-adds each item in the
        // inventory.
        GameEngineSingleton<Items>.Instance.RemoveAllInstances();

        foreach (ItemInstance itemInstance in this.userProfile.userInventory)
        {
            GameEngineItemDefinition itemDefinition = GameEngineSingleton<Items>.Instance.GetItemDefinitionByID(itemInstance.ItemId);

            if (itemDefinition == null)
            {
                continue;
            }

            inventoryItems = GameEngineMisc.AddStringList(inventoryItems, itemDefinition.itemName);

            itemDefinition.AddInstance(itemInstance);
        }

        this.OnInventoryUpdated();
    }

    /// <summary>
    /// Logs the instance ID, then asks the PlayFab layer to consume the instance. Errors are
    /// formatted through FormatError.
    /// </summary>
    public virtual void ConsumeItem(GameEngineItemInstance instance, Action _result, Action<GameEnginePlayerAccountError> _error)
    {
        Debug.Log("Consume Item " + instance.instanceId);

        GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.ConsumeItem(instance, delegate()
        {
            if (_result != null)
                _result();
        }, delegate(PlayFabError error)
        {
            if (_error != null)
                _error(FormatError(error));
        });
    }

    public virtual void RewardGrantableItem(GameEngineItemInstance itemInstance, bool reward, Action _result, Action<GameEnginePlayerAccountErrorExecuteCloudScript> _error)
    {
    }

    /// <summary>
    /// Converts a PlayFab row into the game's entry. The zero-based Position becomes one-based, so
    /// position 0 shows as 1. The first listed location supplies the country code. A missing
    /// display name becomes Guest_ plus the player ID. Profile must be present, because its fields
    /// are read directly.
    /// </summary>
    public virtual GameEnginePlayerAccountLeaderboardEntry BuildLeaderboardEntry(PlayerLeaderboardEntry _entry)
    {
        GameEnginePlayerAccountLeaderboardEntry entry = new GameEnginePlayerAccountLeaderboardEntry();
        entry.avatarURL = _entry.Profile.AvatarUrl;

        if(_entry.Profile.Locations != null && _entry.Profile.Locations.Count > 0)
            entry.countryCode = _entry.Profile.Locations[0].CountryCode.ToString();

        entry.playerID = _entry.PlayFabId;
        entry.userDisplayName = _entry.DisplayName;
        if (string.IsNullOrEmpty(entry.userDisplayName) == true)
            entry.userDisplayName = "Guest_" + entry.playerID;

        entry.position = _entry.Position + 1;
        entry.value = _entry.StatValue;

        if (_entry.Profile.Statistics != null)
            Debug.LogError("statistics2");
        return entry;
    }

    /// <summary>
    /// Uses the GetCombinedLeaderboard script to fetch the top list and the player's own row in one
    /// call, deserialised straight into the combined result type. Errors are passed through
    /// unchanged.
    /// </summary>
    public virtual void GetCombinedLeaderboardEntries(string leaderboard, Action<GetLeaderboardResult, GetLeaderboardAroundPlayerResult> _result, Action<GameEnginePlayerAccountErrorExecuteCloudScript> _error)
    {
        GameEngineSingleton<PlayerAccount>.Instance.ExecuteCloudScript<GameEnginePlayerAccountGetCombinedLeadeboardResult>("GetCombinedLeaderboard", new Dictionary<string, object>() { { "StatisticName", leaderboard } }, delegate(GameEnginePlayerAccountExecuteCloudScriptResult result, GameEnginePlayerAccountGetCombinedLeadeboardResult resultArguments)
        {
            if (_result != null)
                _result(resultArguments.Leaderboard, resultArguments.Player);
        }, delegate(GameEnginePlayerAccountErrorExecuteCloudScript error)
        {
            if (_error != null)
                _error(error);
        });
    }

    /// <summary>
    /// Every top-list row becomes an entry, nextReset comes from the player part, and playerEntry
    /// is set only when the player part holds exactly one row. The avatar refresh at the end starts
    /// at once, not after the leaderboard arrives.
    /// </summary>
    public virtual void GetLeaderboardEntries(string leaderboard, Action<GameEnginePlayerAccountLeaderboardResults> _result, Action<GameEnginePlayerAccountError> _error)
    {
        GetCombinedLeaderboardEntries(leaderboard, delegate(GetLeaderboardResult leaderboardResult, GetLeaderboardAroundPlayerResult playerResult)
        {
            GameEnginePlayerAccountLeaderboardResults _leaderboardResult = new GameEnginePlayerAccountLeaderboardResults();
            _leaderboardResult.entries = new List<GameEnginePlayerAccountLeaderboardEntry>();
            _leaderboardResult.nextReset = playerResult.NextReset;
            foreach (PlayerLeaderboardEntry entry in leaderboardResult.Leaderboard)
            {
                GameEnginePlayerAccountLeaderboardEntry _entry = BuildLeaderboardEntry(entry);
                _leaderboardResult.entries.Add(_entry);
            }

            if (playerResult.Leaderboard != null && playerResult.Leaderboard.Count == 1)
            {
                GameEnginePlayerAccountLeaderboardEntry entry = BuildLeaderboardEntry(playerResult.Leaderboard[0]);
                _leaderboardResult.playerEntry = entry;
            }

            _result(_leaderboardResult);
        }, delegate(GameEnginePlayerAccountErrorExecuteCloudScript error)
        {
            if (_error != null)
                _error(error);
        });

        UpdateLocalUserAvatar();
    }

    // Friends

    public virtual void GetFriendsList(Action<GameEnginePlayerAccountFriendsListResults> _result, Action<GameEnginePlayerAccountError> _error)
    {
        // Converts PlayFab friends into game entries, using the same Guest_ fallback as
        // leaderboards. For each friend with a Facebook ID, it also calls AddFriend with that
        // friend's player ID. Nothing is built when no result callback is given.
        GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.GetFriendsList(delegate(GetFriendsListResult result)
        {
            if (_result != null)
            {
                GameEnginePlayerAccountFriendsListResults _friendsListResult = new GameEnginePlayerAccountFriendsListResults();
                _friendsListResult.entries = new List<GameEnginePlayerAccountFriendsListEntry>();

                foreach (FriendInfo entry in result.Friends)
                {
                    GameEnginePlayerAccountFriendsListEntry _entry = new GameEnginePlayerAccountFriendsListEntry();
                    _entry.facebookID = entry.FacebookInfo != null ? entry.FacebookInfo.FacebookId : null;
                    _entry.playerID = entry.FriendPlayFabId;
                    _entry.userDisplayName = entry.TitleDisplayName;
                    if (string.IsNullOrEmpty(_entry.userDisplayName) == true)
                        _entry.userDisplayName = "Guest_" + _entry.playerID;
                    _friendsListResult.entries.Add(_entry);

                    if (string.IsNullOrEmpty(_entry.facebookID) == false)
                    {
                        GameEngineSingleton<PlayerAccount>.Instance.AddFriend(_entry.playerID);
                    }
                }

                _result(_friendsListResult);
            }
        }, delegate(PlayFabError error)
        {
            if (_error != null)
                _error(FormatError(error));
        }, true);
    }

    /// <summary>
    /// Passes the match string and the raw PlayFab callbacks straight through. Unlike most methods
    /// here, errors are not formatted.
    /// </summary>
    public virtual void AddFriend(string playerMatchString, Action _result = null, Action<PlayFabError> _error = null)
    {
        GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.AddFriend(playerMatchString, _result, _error);
    }

    // Facebook

    public virtual void InviteFacebookFriends()
    {
        // Opens the Facebook app-invite dialog with the build's invite and preview URLs and
        // ignores the outcome. The Uri constructor throws if either setting is not an absolute
        // URI.
        FB.Mobile.AppInvite(new System.Uri(GameEngine.buildConfiguration.facebookInviteURL), new System.Uri(GameEngine.buildConfiguration.facebookInvitePreviewURL), delegate(IAppInviteResult result)
        {
        });
    }

    // Login/Logout

    public virtual void Login(Action<GameEnginePlayerAccountLoginResult> _result = null, Action<GameEnginePlayerAccountError> _error = null)
    {
        // Drops the existing PlayFab session before logging in again, and clears
        // reloginReasonReported so the next re-login cause is reported anew. On success it stamps
        // the login time, then syncs offline spending, and only then calls the caller's callback.
        GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.InvalidatePlayfabSession();

        this.reloginReasonReported = false;

        GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.Login(delegate(LoginResult result)
        {
            GameEnginePlayerAccountLoginResult instance = new GameEnginePlayerAccountLoginResult();
            instance.newPlayerAccount = result.NewlyCreated;

            OnPlayerLoggedIn(instance);
            this.SyncOfflineStorage();

            if (_result != null)
            {
                _result(instance);
            }
        }, delegate(PlayFabError error)
        {
            if (_error != null)
                _error(FormatError(error));
        });
    }

    /// <summary>
    /// Uses the same success handling as Login with a user name and password. It neither
    /// invalidates the old session nor resets reloginReasonReported.
    /// </summary>
    public virtual void LoginWithZendatorID(string userName, string password, Action<GameEnginePlayerAccountLoginResult> _result = null, Action<GameEnginePlayerAccountError> _error = null)
    {
        GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.LoginWithZendatorID(userName, password, delegate(LoginResult result)
        {
            GameEnginePlayerAccountLoginResult instance = new GameEnginePlayerAccountLoginResult();
            instance.newPlayerAccount = result.NewlyCreated;

            OnPlayerLoggedIn(instance);
            this.SyncOfflineStorage();

            if (_result != null)
            {
                _result(instance);
            }
        }, delegate(PlayFabError error)
        {
            if (_error != null)
                _error(FormatError(error));
        });
    }

    /// <summary>
    /// Makes sure the Facebook SDK is initialised, then runs the Facebook login followed by a
    /// PlayFab login with its token. An unsupported platform, a failed initialisation or an SDK
    /// exception all end in the error callback rather than a thrown exception.
    /// </summary>
    public virtual void LoginWithFacebook(Action<GameEnginePlayerAccountLoginResult> _result = null, Action<GameEnginePlayerAccountError> _error = null)
    {
        UnityEngine.Debug.Log("GameEnginePlayerAccount: LoginWithFacebook...");

        if (GameEngine.buildConfiguration.isFacebookSDKSupported == false)
        {
            if (_error != null)
                _error(FormatError("Facebook SDK not supported on this platform"));
            return;
        }

        try
        {
            if (FB.IsInitialized == false)
            {
                FB.Init(delegate
                {
                    if (FB.IsInitialized)
                    {
                        FB.ActivateApp();
                        FacebookLoginUser(true, _result, _error);
                    }
                    else if (_error != null)
                        _error(FormatError("Failed to initialize Facebook"));
                });
            }
            else
            {
                FB.ActivateApp();
                FacebookLoginUser(true, _result, _error);
            }
        }
        catch (Exception e)
        {
            if (_error != null)
                _error(FormatError("Failed to initialize Facebook"));
        }
    }

    /// <summary>
    /// Google Play login through the PlayFab layer, with the same success handling as Login.
    /// </summary>
    public virtual void LoginWithGooglePlay(Action<GameEnginePlayerAccountLoginResult> _result = null, Action<GameEnginePlayerAccountError> _error = null)
    {
        UnityEngine.Debug.Log("GameEnginePlayerAccount: LoginWithGooglePlay...");

        GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.LoginWithGooglePlay(true, delegate(LoginResult result)
        {
            GameEnginePlayerAccountLoginResult instance = new GameEnginePlayerAccountLoginResult();
            instance.newPlayerAccount = result.NewlyCreated;

            OnPlayerLoggedIn(instance);
            this.SyncOfflineStorage();

            if (_result != null)
            {
                _result(instance);
            }
        }, delegate(PlayFabError error)
        {
            if (_error != null)
                _error(FormatError(error));
        });
    }

    /// <summary>
    /// Restores a Facebook sign-in without touching PlayFab. If the SDK is not logged in, it runs
    /// the Facebook login only, and a success there refreshes the local avatar. Exceptions are
    /// swallowed.
    /// </summary>
    public virtual void UpdateFacebook()
    {
        if (GameEngine.buildConfiguration.isFacebookSDKSupported == true)
        {
            try
            {
                if (FB.IsInitialized == false)
                {
                    FB.Init(delegate
                    {
                        if (FB.IsInitialized)
                        {
                            FB.ActivateApp();

                            if (FB.IsLoggedIn == false)
                                this.FacebookLoginUser(false);
                        }
                        else
                        { }
                    });
                }
                else
                {
                    FB.ActivateApp();
                        
                    if (FB.IsLoggedIn == false)
                        this.FacebookLoginUser(false);
                }
            }
            catch (Exception e)
            { }
        }
    }

    /// <summary>
    /// Requests the profile, email and friends read permissions. When loginToPlayfab is true, the
    /// current access token is exchanged for a PlayFab login with Login's success handling.
    /// Otherwise a successful Facebook login only refreshes the avatar. A failed or cancelled
    /// Facebook login is reported as "User cancelled facebook login".
    /// </summary>
    void FacebookLoginUser(bool loginToPlayfab, Action<GameEnginePlayerAccountLoginResult> _result = null, Action<GameEnginePlayerAccountError> _error = null)
    {
        List<string> permissions = new List<string>() { "public_profile", "email", "user_friends" };

        FB.LogInWithReadPermissions(permissions, delegate(ILoginResult facebookLoginResult)
        {
            if (FB.IsLoggedIn)
            {
                if (loginToPlayfab == true)
                {
                    AccessToken syncedUserAccessToken = AccessToken.CurrentAccessToken;
                    UnityEngine.Debug.Log("GameEnginePlayerAccount: User token " + syncedUserAccessToken.UserId);

                    GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.LoginWithFacebook(syncedUserAccessToken.TokenString, true, delegate(LoginResult result)
                    {
                        GameEnginePlayerAccountLoginResult instance = new GameEnginePlayerAccountLoginResult();
                        instance.newPlayerAccount = result.NewlyCreated;

                        OnPlayerLoggedIn(instance);
                        this.SyncOfflineStorage();

                        if (_result != null)
                        {
                            _result(instance);
                        }
                    }, delegate(PlayFabError error)
                    {
                        if (_error != null)
                            _error(FormatError(error));
                    });
                }
                else
                {
                    this.UpdateLocalUserAvatar();
                }
            }
            else
            {
                if (_error != null)
                    _error(FormatError("User cancelled facebook login"));
            }
        });
    }

    void FacebookInitCallback()
    {
    }

    void AuthCallback(ILoginResult result)
    {
    }

    // Username/password account

    public virtual void AddZendatorID(string userName, string password, string mail, Action<GameEnginePlayerAccountAddZendatorIDResult> _result, Action<GameEnginePlayerAccountError> _error)
    {
        // Adds a user name, password and mail to the current account through PlayFab. Success is
        // reported as an empty result object.
        GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.AddZendatorID(userName, password, mail, delegate(AddUsernamePasswordResult result)
        {
            if (_result != null)
                _result(new GameEnginePlayerAccountAddZendatorIDResult());
        }, delegate(PlayFabError error)
        {
            if (_error != null)
                _error(FormatError(error));
        });
    }

    /// <summary>
    /// Deletes the cached avatar and signs out of Facebook before asking PlayFab to unlink the
    /// device ID, so these local steps happen even if the unlink fails. On success, the offline
    /// cache is synced.
    /// </summary>
    public virtual void LogOut(Action<GameEnginePlayerAccountLogOutResult> _result, Action<GameEnginePlayerAccountError> _error)
    {
        GameEngineMisc.RemoveTexture("profileImage.png");

        if (FB.IsLoggedIn)
            FB.LogOut();

        GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.UnlinkDeviceID(delegate(LoginResult result)
        {
            SyncOfflineStorage();

            if (_result != null)
            {
                _result(new GameEnginePlayerAccountLogOutResult());
            }
        }, delegate(PlayFabError error)
        {
            if (_error != null)
                _error(FormatError(error));
        });
    }

    public virtual bool IsUserLoggedIn()
    {
        return GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.IsUserLoggedIn();
    }

    /// <summary>
    /// Checks causes in a fixed order and returns at the first one that holds: game version,
    /// internet lost while logged in, invalid session, session age, and, only when asked, a lost
    /// NetworkManager connection. Each cause is sent to analytics once per login through
    /// reloginReasonReported, so the first cause reported wins and later ones stay silent until
    /// Login runs.
    /// </summary>
    public virtual bool IsReLoginRequired(bool photonMustBeConnected = false)
    {
        if (this.invalidGameVersion == true)
        {
            if (reloginReasonReported == false)
            {
                Debug.LogWarning("GameEnginePlayerAccountLogin: game version changed.");
                this.reloginReasonReported = true;
                GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Relogin:Game Version Changed");
            }
            return true;
        }

        // Internet connection lost
        if (this.IsUserLoggedIn() == true && this.InternetReachable() == false)
        {
            if (reloginReasonReported == false)
            {
                Debug.LogWarning("GameEnginePlayerAccountLogin: Re-login required, internet connection lost.");
                this.reloginReasonReported = true;
                GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Relogin:Connection Lost");
            }
            return true;
        }

        // Invalid account session
        if (invalidSession == true)
        {
            if (reloginReasonReported == false)
            {
                Debug.LogWarning("GameEnginePlayerAccountLogin: Re-login required, session expired.");
                this.reloginReasonReported = true;
                GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Relogin:Session expired");
            }
            return true;
        }

        // Session expired
        if (this.loginTime != DateTime.MinValue)
        {
            // The age test also needs a logged-in user, so an expired timer alone does not force a
            // re-login after logout. With the default of 30 seconds, this returns true 30.5
            // seconds after login.
            if ((System.DateTime.Now - this.loginTime).TotalSeconds > this.loginSessionDurationInSeconds && GameEngineSingleton<PlayerAccount>.Instance.IsUserLoggedIn() == true)
            {
                if (reloginReasonReported == false)
                {
                    Debug.LogWarning("GameEnginePlayerAccountLogin: Re-login required, login time expired.");
                    this.reloginReasonReported = true;
                    GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Relogin:Time expired");
                }
                return true;
            }
        }

        // Photon connection
        if (photonMustBeConnected == true)
        {
            if (GameEngineSingleton<NetworkManager>.Instance.IsConnected() == false)
            {
                // This warning is logged on every call while disconnected. Only the analytics
                // event is limited to once.
                Debug.LogWarning("GameEnginePlayerAccountLogin: Photon connection lost");

                if (reloginReasonReported == false)
                {
                    this.reloginReasonReported = true;
                    GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Relogin:Photon Connection lost");
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Asks PlayFab to send a recovery mail. Success is reported as an empty result object, and
    /// errors go through FormatError.
    /// </summary>
    public virtual void SendRecoveryMail(string mail, Action<GameEnginePlayerAccountSendRecoveryMailResult> _result, Action<GameEnginePlayerAccountError> _error)
    {
        GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.SendRecoveryMail(mail, delegate(SendAccountRecoveryEmailResult result)
        {
            if (_result != null)
                _result(new GameEnginePlayerAccountSendRecoveryMailResult());
        }, delegate(PlayFabError error)
        {
            if (_error != null)
                _error(FormatError(error));
        });
    }

    public bool IsGuest()
    {
        return GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.IsGuest();
    }

    /// <summary>
    /// Called every second by Awake's timer and again on resume. Listeners see ReLoginRequired
    /// repeatedly until the cause clears.
    /// </summary>
    public virtual void LoginCheck()
    {
        if (GameEngineSingleton<PlayerAccount>.Instance.IsReLoginRequired() == true)
        {
            this.ReLoginRequired();
        }
    }

    /// <summary>
    /// On resume, the check runs at once rather than waiting for the next timer tick. Pausing does
    /// nothing.
    /// </summary>
    public virtual void OnApplicationPause(bool pause)
    {
        if (pause == false)
        {
            this.LoginCheck();
        }
    }

    /// <summary>
    /// Only the PlayFab layer's session is dropped. The invalidSession flag here is left unchanged.
    /// </summary>
    public void InvalidateSession()
    {
        GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.InvalidatePlayfabSession();
    }

    /// <summary>
    /// Resets both lists, then loads title news. Each body is notification JSON, and the news item
    /// supplies the timestamp, ID and title. Plain notifications are retyped as News, and a missing
    /// sound or header gets a default. Entries whose InitNotification fails are dropped, and those
    /// that ShouldShow raise onNotificationReceived. Errors are ignored.
    /// </summary>
    public void GetTitleNews()
    {
        if (this.notificationShownInSession == null)
            this.notificationShownInSession = new List<string>();

        this.titleNews = new List<GameEnginePlayerAccountNotification>();
        // playerNotifications is emptied as well. Player notifications received earlier are
        // forgotten, and HasNotificationWithID no longer blocks them from being added and raised
        // again.
        this.playerNotifications = new List<GameEnginePlayerAccountNotification>();

        GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.GetTitleNews(delegate(GetTitleNewsResult result)
        {
            foreach (TitleNewsItem titleNewsItem in result.News)
            {
                GameEnginePlayerAccountNotification notification = PlayFab.Json.JsonWrapper.DeserializeObject<GameEnginePlayerAccountNotification>(titleNewsItem.Body);
                notification.Timestamp = titleNewsItem.Timestamp;
                notification.Id = titleNewsItem.NewsId;
                notification.Title = titleNewsItem.Title;

                notification.IsTitleNews = true;

                // Only the exact Notification value is changed here. GetNotificationForTypes
                // treats Type as bit flags.
                if (notification.Type == GameEnginePlayerAccountNotification.NotificationType.Notification)
                    notification.Type = GameEnginePlayerAccountNotification.NotificationType.News;

                if (string.IsNullOrEmpty(notification.Sound) == true)
                {
                    notification.Sound = "News";
                }

                if (string.IsNullOrEmpty(notification.TopHeader) == true)
                {
                    // The default header is the app name in upper case followed by NEWS, so an app
                    // named Demo gets DEMO NEWS.
                    notification.TopHeader = GameEngine.buildConfiguration.appName.ToUpper() + " NEWS";
                }

                if (notification.InitNotification() == false)
                    continue;

                titleNews.Add(notification);

                if (notification.ShouldShow())
                    OnNotificationReceived(notification);
            }
        }, delegate(PlayFabError error)
        {
        });
    }

    /// <summary>
    /// Searches player notifications first, then title news. UpdateNotifications uses it to skip
    /// duplicate IDs across both lists. A null list counts as empty.
    /// </summary>
    public bool HasNotificationWithID(string id)
    {
        if (this.playerNotifications != null)
        {
            foreach (GameEnginePlayerAccountNotification notification in this.playerNotifications)
            {
                if (notification.Id == id)
                    return true;
            }
        }

        if (this.titleNews != null)
        {
            foreach (GameEnginePlayerAccountNotification notification in this.titleNews)
            {
                if (notification.Id == id)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the first notification whose Type shares a flag with type and that ShouldShow,
    /// giving player notifications priority over title news. Asking for News combined with
    /// Notification matches an entry of either type. Returns null when nothing matches.
    /// </summary>
    public GameEnginePlayerAccountNotification GetNotificationForTypes(GameEnginePlayerAccountNotification.NotificationType type)
    {
        if (this.playerNotifications != null)
        {
            foreach (GameEnginePlayerAccountNotification notification in this.playerNotifications)
            {
                if ((notification.Type & type) == 0)
                    continue;

                if (notification.ShouldShow() == false)
                    continue;

                return notification;
            }
        }

        if (this.titleNews != null)
        {
            foreach (GameEnginePlayerAccountNotification notification in this.titleNews)
            {
                if ((notification.Type & type) == 0)
                    continue;

                if (notification.ShouldShow() == false)
                    continue;

                return notification;
            }
        }

        return null;
    }

    /// <summary>
    /// Parses a JSON list and appends each new notification. IDs already held in either list are
    /// skipped, and entries that fail InitNotification are dropped. onNotificationReceived fires
    /// only for entries that ShouldShow. A repeated ID inside one batch is also skipped, because
    /// each accepted entry is added before the next one is checked.
    /// </summary>
    public void UpdateNotifications(string notificationsJSON)
    {
        List<GameEnginePlayerAccountNotification> notifications = PlayFab.Json.JsonWrapper.DeserializeObject<List<GameEnginePlayerAccountNotification>>(notificationsJSON);

        foreach (GameEnginePlayerAccountNotification notification in notifications)
        {
            if (HasNotificationWithID(notification.Id) == true)
                continue;

            if (notification.InitNotification() == false)
                continue;

            playerNotifications.Add(notification);

            if (notification.ShouldShow())
                OnNotificationReceived(notification);
        }
    }

    /// <summary>
    /// Reads the Notifications key of the player's read-only data and merges it through
    /// UpdateNotifications. Errors are ignored.
    /// </summary>
    public void GetNotifications()
    {
        List<string> keys = new List<string>() { "Notifications" };

        GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.GetUserReadOnlyData(keys, delegate(Dictionary<string, PlayFab.ClientModels.UserDataRecord> userData)
        {
            if (userData.ContainsKey("Notifications") == true)
            {
                UpdateNotifications(userData["Notifications"].Value.ToString());
            }
        }, delegate(PlayFabError error)
        {
        });
    }

    /// <summary>
    /// Mirrors the display name, player ID and each currency balance into local storage and saves,
    /// so the offline getters have values when the game later runs without a connection. Skipped
    /// when logged out, which keeps the last online values.
    /// </summary>
    public void UpdateOfflineStorage()
    {
        if (GameEngineSingleton<PlayerAccount>.Instance.IsUserLoggedIn())
        {
            GameEnginePlayerAccountProfile profile = GameEngineSingleton<PlayerAccount>.Instance.userProfile;

            GameEngineSingleton<GameEngineStorage>.Instance.plist.setString("OfflineAccount_UserDispayName", profile.userDisplayName);
            GameEngineSingleton<GameEngineStorage>.Instance.plist.setString("OfflineAccount_UserID", profile.userPlayerAccountID);

            // Only currencies in the current profile are written. A currency missing from the
            // profile keeps its old stored balance.
            foreach (KeyValuePair<string, int> currencyBalance in profile.userVirtualCurrency)
            {
                string currency = currencyBalance.Key;
                int balance = currencyBalance.Value;

                GameEngineSingleton<GameEngineStorage>.Instance.plist.setInt("OfflineAccount_Currency_" + currency, balance);
            }

            GameEngineSingleton<GameEngineStorage>.Instance.Save();
        }
    }

    /// <summary>
    /// Falls back to OFFLINE when no account has ever been stored.
    /// </summary>
    public string GetOfflineUserDisplayName()
    {
        return GameEngineSingleton<GameEngineStorage>.Instance.plist.getString("OfflineAccount_UserDispayName", "OFFLINE");
    }

    /// <summary>
    /// Falls back to 100 when the currency has never been stored, so a first offline session starts
    /// with 100 of each currency.
    /// </summary>
    public int GetOfflineCurrency(string currency)
    {
        return GameEngineSingleton<GameEngineStorage>.Instance.plist.getInt("OfflineAccount_Currency_" + currency, 100);
    }

    /// <summary>
    /// Spends from the cached balance while offline. When funds are enough, it lowers the balance,
    /// adds the amount to a per-currency usage counter for later upload, raises
    /// onVirtualCurrencyChanged and saves. Example: balance 100, spend 30, giving balance 70 and
    /// usage 30. A second spend of 80 then returns false and changes nothing.
    /// </summary>
    public bool OfflineCoinUsage(string currency, int amount)
    {
        int balance = GetOfflineCurrency(currency);

        if (balance >= amount)
        {
            balance -= amount;

            GameEngineSingleton<GameEngineStorage>.Instance.plist.setInt("OfflineAccount_Currency_" + currency, balance);

            GameEngineSingleton<GameEngineStorage>.Instance.plist.addInt("OfflineAccount_CurrencyUsage_" + currency, amount);
            Debug.LogError("mark usage of " + amount + " for " + currency);

            GameEngineSingleton<PlayerAccount>.Instance.OnVirtualCurrencyChanged();

            GameEngineSingleton<GameEngineStorage>.Instance.Save();

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Uploads offline spending after login. For each currency in the profile with a positive usage
    /// counter, the counter is zeroed and saved, then the AccountOffline script is called with that
    /// amount. If any script was started, the cache is refreshed in its success callback; otherwise
    /// it is refreshed at once. Recorded usage of 30 is sent as Amount 30 with that currency's ID.
    /// </summary>
    public void SyncOfflineStorage()
    {
        bool callCloudFunction = false;

        if (GameEngineSingleton<PlayerAccount>.Instance.IsUserLoggedIn())
        {
            GameEnginePlayerAccountProfile profile = GameEngineSingleton<PlayerAccount>.Instance.userProfile;

            foreach (KeyValuePair<string, int> currencyBalance in profile.userVirtualCurrency)
            {
                string currency = currencyBalance.Key;

                int offlineUsage = GameEngineSingleton<GameEngineStorage>.Instance.plist.getInt("OfflineAccount_CurrencyUsage_" + currency, 0);

                if (offlineUsage > 0)
                {
                    // The counter is cleared before the script is called, so a second sync started
                    // in the meantime does not send the same amount again.
                    GameEngineSingleton<GameEngineStorage>.Instance.plist.setInt("OfflineAccount_CurrencyUsage_" + currency, 0);
                    GameEngineSingleton<GameEngineStorage>.Instance.Save();
                }

                // Call cloud fucntion to update data if necessary
                // In any case always re-initialize offline account data
                // Ensure that even in synced mode state of the profile and data in the offline settings is the same, and offline-usages are zero 
                if (offlineUsage > 0)
                {
                    // Marks that the cache refresh will come from the script callback rather than
                    // the direct call at the end.
                    callCloudFunction = true;

                    string methodName = "AccountOffline";

                    Dictionary<string, object> arguments = new Dictionary<string, object>()
                {
                    { "Amount", offlineUsage },
                    { "Currency", currency }
                };

                    ExecuteCloudScript(methodName, arguments, delegate(GameEnginePlayerAccountExecuteCloudScriptResult result, Dictionary<string, object> resultArguments)
                    {
                        UpdateOfflineStorage();
                    }, delegate(GameEnginePlayerAccountErrorExecuteCloudScript error)
                    {
                    });
                }
            }
        }

        if (callCloudFunction == false)
        {
            UpdateOfflineStorage();
        }
    }

    // Stores

    public void CreateStores()
    {
        stores = new List<GameEngineStore>();
    }

    /// <summary>
    /// Find-or-create by ID, so repeated calls for one ID return the same store and the IDs stay
    /// unique.
    /// </summary>
    public GameEngineStore AddStore(string storeId)
    {
        foreach (GameEngineStore store in stores)
        {
            if (store.storeID == storeId)
                return store;
        }

        GameEngineStore newStore = new GameEngineStore();
        newStore.storeID = storeId;
        newStore.storeItems = new List<GameEngineStoreItem>();
        stores.Add(newStore);
        return newStore;
    }

    /// <summary>
    /// Refreshes the PlayFab catalog, then rebuilds the stores and passes the catalog entries to
    /// the item definitions, in that order. Errors are ignored and leave the previous data in
    /// place.
    /// </summary>
    public void UpdateCatalog()
    {
        GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.UpdateCatalogItems(delegate()
        {
            UpdateStores();

            GameEngineSingleton<PlayerAccount>.Instance.OnCatalogItemsReceived();
        }, delegate(PlayFabError error)
        {
        });
    }

    /// <summary>
    /// For each store ID in the title data, empties that store's items and then, when logged in,
    /// fetches its contents asynchronously, adding only entries whose item ID has a client
    /// definition. The store stays empty until the fetch returns, and stays empty when logged out.
    /// </summary>
    public void UpdateStores()
    {
        foreach (string storeId in GameEngineSingleton<PlayerAccount>.Instance.titleData.Stores)
        {
            GameEngineStore store = AddStore(storeId);

            // Cleared even when logged out, so items from an earlier fetch do not remain in the
            // store.
            store.storeItems = new List<GameEngineStoreItem>();

            if (GameEngineSingleton<PlayerAccount>.Instance.IsUserLoggedIn() == true)
            {
                GameEngineSingleton<GameEnginePlayerAccountPlayFab>.Instance.GetStore(store.storeID, delegate(GetStoreItemsResult resultStore)
                {
                    foreach (StoreItem storeItem in resultStore.Store)
                    {
                        string itemId = storeItem.ItemId;
                        GameEngineItemDefinition definition = GameEngineSingleton<Items>.Instance.GetItemDefinitionByID(itemId);
                        if (definition == null)
                        {
                            Debug.LogWarning("GameEnginePlayerAccount: Store item '" + itemId + "' for store '" + store.storeID + "' not available in game client");
                            continue;
                        }
                        GameEngineStoreItem _storeItem = new GameEngineStoreItem(store, storeItem, definition);
                        store.storeItems.Add(_storeItem);
                    }
                }, delegate(PlayFabError error)
                {

                });
            }
        }
    }

    /// <summary>
    /// Looks a store up by ID without creating one. Returns null when the ID is unknown, for
    /// example before UpdateStores has added it.
    /// </summary>
    public GameEngineStore GetStore(string storeID)
    {
        foreach (GameEngineStore store in stores)
        {
            if (store.storeID == storeID)
                return store;
        }

        return null;
    }
}
