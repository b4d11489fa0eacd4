/*
 * Wraps the PlayFab client calls for the player's account: logging in, linking and unlinking this
 * device, account info, user data, cloud script, economy, friends and news. Every login request
 * goes through OnLogin and OnLoginFailed. The username, Facebook and Google logins first pass
 * through LinkDeviceID, so the device is linked before OnLoginSuccess fetches the combined info
 * and title data and reports to PlayerAccount. Most other calls wrap their error callback in
 * OnError, which runs HandleError first, so PlayerAccount's session and version flags are set
 * before the caller hears of the failure.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;

/// <summary>
/// The account's calls to the PlayFab client API. Every login is followed by the loading of the
/// player's combined info and the title data, and ends in PlayerAccount.OnPlayerLogin, on success
/// and on failure.
/// </summary>
public class GameEnginePlayerAccountPlayFab : GameEngineSingleton<GameEnginePlayerAccountPlayFab>
{
    /// <summary>
    /// Compared with the numeric error code in HandleError; when it matches, PlayerAccount marks
    /// the game version invalid.
    /// </summary>
    private const int InvalidVersionErrorCode = 1124;

    /// <summary>
    /// Set true as soon as the login call succeeds, before the account info and title data arrive.
    /// It goes back to false if either of those loads fails or InvalidatePlayfabSession is called.
    /// </summary>
    bool loggedIn = false;

    // Login/Logout

    public void InvalidatePlayfabSession()
    {
        // Only clears the local flag; no request is sent to the server.
        this.loggedIn = false;
    }

    public bool IsUserLoggedIn()
    {
        return this.loggedIn;
    }

    /// <summary>
    /// A guest has neither a username nor a linked Facebook, Google or Game Center account.
    /// </summary>
    public bool IsGuest()
    {
        PlayerAccountProfile profile = GameEngineSingleton<PlayerAccount>.Instance.userProfile;

        // With no account info loaded there is nothing to show a link or a username, so the player
        // counts as a guest.
        if (profile.userAccountInfo == null)
            return true;

        // Any linked external account makes the player a non-guest, even with no username.
        if (profile.IsFacebookAccount() == true || profile.IsGooglePlayAccount() == true || profile.IsGameCenterAccount() == true)
            return false;

        // Only the username is left to decide: a null or empty one means guest.
        return string.IsNullOrEmpty(profile.userAccountInfo.Username);
    }

    /// <summary>
    /// The device id is made once and kept in storage; it identifies the guest account.
    /// </summary>
    string DeviceID()
    {
        // The stored key is the only place the id is kept, so if it is lost, the next device login
        // uses a newly made id.
        string deviceID = GameEngineSingleton<GameEngineStorage>.Instance.plist.getString("PlayFab_DeviceID", null);

        if (string.IsNullOrEmpty(deviceID) == true)
        {
            // The "N" format gives 32 hex digits with no hyphens.
            deviceID = Guid.NewGuid().ToString("N");
            GameEngineSingleton<GameEngineStorage>.Instance.plist.setString("PlayFab_DeviceID", deviceID);
            // Saved at once, so the id survives a restart even if nothing else saves the storage.
            GameEngineSingleton<GameEngineStorage>.Instance.Save();
        }

        return deviceID;
    }

    public void Login(Action<LoginResult> _result, Action<PlayFabError> _error)
    {
        // Every login sets the global title id from the build configuration before building its
        // request, and the later calls in this class use that setting.
        PlayFabSettings.TitleId = GameEngine.buildConfiguration.titleID;

        LoginWithAndroidDeviceIDRequest request = new LoginWithAndroidDeviceIDRequest();
        request.TitleId = PlayFabSettings.TitleId;
        request.AndroidDeviceId = DeviceID();
        // CreateAccount lets the first login with a new device id make a guest account instead of
        // failing.
        request.CreateAccount = true;

        // The device login is not routed through LinkDeviceID, because the device id is already
        // what it logs in with.
        PlayFabClientAPI.LoginWithAndroidDeviceID(request, OnLogin(_result, _error), OnLoginFailed(_error));
    }

    public void LoginWithZendatorID(string userName, string password, Action<LoginResult> _result, Action<PlayFabError> _error)
    {
        PlayFabSettings.TitleId = GameEngine.buildConfiguration.titleID;

        LoginWithPlayFabRequest request = new LoginWithPlayFabRequest();
        request.TitleId = PlayFabSettings.TitleId;
        request.Username = userName;
        request.Password = password;

        // On success the device id is first linked to this account, then the shared login success
        // path runs.
        PlayFabClientAPI.LoginWithPlayFab(request, LinkDeviceID(OnLogin(_result, _error)), OnLoginFailed(_error));
    }

    public void LoginWithFacebook(string accessToken, bool createAccount, Action<LoginResult> _result, Action<PlayFabError> _error)
    {
        PlayFabSettings.TitleId = GameEngine.buildConfiguration.titleID;

        LoginWithFacebookRequest request = new LoginWithFacebookRequest();
        request.TitleId = PlayFabSettings.TitleId;
        request.AccessToken = accessToken;
        // With createAccount false, a Facebook user with no account makes the login fail instead
        // of getting a new account.
        request.CreateAccount = createAccount;

        PlayFabClientAPI.LoginWithFacebook(request, LinkDeviceID(OnLogin(_result, _error)), OnLoginFailed(_error));
    }

    /// <summary>
    /// Reached only once game services are signed in; the server checks the Google account.
    /// </summary>
    public void LoginWithGooglePlay(bool createAccount, Action<LoginResult> _result, Action<PlayFabError> _error)
    {
        PlayFabSettings.TitleId = GameEngine.buildConfiguration.titleID;

        LoginWithGoogleAccountRequest request = new LoginWithGoogleAccountRequest();
        request.TitleId = PlayFabSettings.TitleId;
        request.CreateAccount = createAccount;

        PlayFabClientAPI.LoginWithGoogleAccount(request, LinkDeviceID(OnLogin(_result, _error)), OnLoginFailed(_error));
    }

    Action<LoginResult> OnLogin(Action<LoginResult> _result, Action<PlayFabError> _error)
    {
        // The closure keeps the caller's callbacks, so OnLoginSuccess can report to them after its
        // own chained requests finish.
        return delegate(LoginResult result)
        {
            OnLoginSuccess(result, _result, _error);
        };
    }

    /// <summary>
    /// A login to another account (username, Facebook, Google) links this device to it, taken from
    /// the guest it was linked to, so the device's next login finds that account; LogOut unlinks it.
    /// The login goes on whether the link succeeds or not.
    /// </summary>
    Action<LoginResult> LinkDeviceID(Action<LoginResult> _result)
    {
        return delegate(LoginResult loginResult)
        {
            LinkAndroidDeviceIDRequest request = new LinkAndroidDeviceIDRequest();
            request.AndroidDeviceId = DeviceID();
            // ForceLink lets the link succeed even when the id is already linked to another
            // account.
            request.ForceLink = true;

            PlayFabClientAPI.LinkAndroidDeviceID(request, delegate(LinkAndroidDeviceIDResult result)
            {
                _result(loginResult);
            }, delegate(PlayFabError error)
            {
                // A failed link still goes through HandleError, so a version or session error is
                // recorded, but the login result is passed on unchanged.
                HandleError(error);
                _result(loginResult);
            });
        };
    }

    Action<PlayFabError> OnLoginFailed(Action<PlayFabError> _error)
    {
        return delegate(PlayFabError error)
        {
            OnLoginError(error, _error);
        };
    }

    /// <summary>
    /// Loads the player's info and the title data, then starts the catalog, news and notifications
    /// and reports the login.
    /// </summary>
    void OnLoginSuccess(LoginResult loginResult, Action<LoginResult> _result, Action<PlayFabError> _error)
    {
        // The account id is stored before the info request because UpdateAccountInfo reads
        // userPlayerAccountID from the profile.
        this.loggedIn = true;
        GameEngineSingleton<PlayerAccount>.Instance.invalidSession = false;
        GameEngineSingleton<PlayerAccount>.Instance.userProfile.userPlayerAccountID = loginResult.PlayFabId;

        UpdateAccountInfo(GameEngineSingleton<PlayerAccount>.Instance.userProfile, delegate(GetPlayerCombinedInfoResult infoResult)
        {
            // Runs once the combined info is in the profile and before the title data is
            // requested.
            GameEngineSingleton<Items>.Instance.SyncItems();
            PlayFabClientAPI.GetTitleData(new GetTitleDataRequest(), delegate(GetTitleDataResult titleDataResult)
            {
                PlayerAccount playerAccount = GameEngineSingleton<PlayerAccount>.Instance;

                playerAccount.TitleDataReceived(titleDataResult.Data);
                playerAccount.titleData.OnTitleDataReceived();
                playerAccount.OnTitleDataReceived();

                playerAccount.UpdateCatalog();
                playerAccount.GetTitleNews();
                playerAccount.GetNotifications();

                // The caller's success callback runs before PlayerAccount.OnPlayerLogin is told of
                // the login.
                if (_result != null)
                    _result(loginResult);

                GameEnginePlayerAccountLoginResult accountLoginResult = new GameEnginePlayerAccountLoginResult();
                // NewlyCreated is true only when this login made the account, such as the first
                // device login with a new id.
                accountLoginResult.newPlayerAccount = loginResult.NewlyCreated;
                playerAccount.OnPlayerLogin(accountLoginResult);
            }, delegate(PlayFabError error)
            {
                // A failed step after the login itself clears loggedIn again, and the whole login
                // is reported as a failure through OnLoginError.
                this.loggedIn = false;
                OnLoginError(error, _error);
            });
        }, delegate(PlayFabError error)
        {
            this.loggedIn = false;
            OnLoginError(error, _error);
        });
    }

    void OnLoginError(PlayFabError error, Action<PlayFabError> _error)
    {
        // HandleError runs first, so the version and session flags are set before the caller and
        // OnPlayerLogin see the error.
        HandleError(error);

        if (_error != null)
            _error(error);

        // Every failed login reaches PlayerAccount.OnPlayerLogin with a result built from the
        // error, whichever step failed.
        GameEngineSingleton<PlayerAccount>.Instance.OnPlayerLogin(new GameEnginePlayerAccountLoginResult(error));
    }

    /// <summary>
    /// Notes what an error says about the session: the version code marks the game version
    /// invalid (the required version comes in the error details), an invalid ticket the session.
    /// </summary>
    void HandleError(PlayFabError error)
    {
        // The enum is cast to int so it can be matched against the numeric constant.
        if ((int)error.Error == InvalidVersionErrorCode)
        {
            GameEngineSingleton<PlayerAccount>.Instance.invalidGameVersion = true;

            if (error.ErrorDetails != null)
            {
                // Each detail entry with values overwrites requiredGameVersion, and only the first
                // string of each list is taken. With several entries, the last non-empty one wins.
                foreach (KeyValuePair<string, List<string>> keyValue in error.ErrorDetails)
                {
                    if (keyValue.Value != null && keyValue.Value.Count > 0)
                        GameEngineSingleton<PlayerAccount>.Instance.requiredGameVersion = keyValue.Value[0];
                }
            }
        }

        // An invalid session ticket sets invalidSession, which the next successful login clears in
        // OnLoginSuccess.
        if (error.Error == PlayFabErrorCode.InvalidSessionTicket)
            GameEngineSingleton<PlayerAccount>.Instance.invalidSession = true;
    }

    Action<PlayFabError> OnError(Action<PlayFabError> _error)
    {
        // Unlike OnLoginFailed, this does not report to OnPlayerLogin. It only records the error
        // and passes it on, and a null callback is allowed.
        return delegate(PlayFabError error)
        {
            HandleError(error);

            if (_error != null)
                _error(error);
        };
    }

    /// <summary>
    /// Unlinks this device from the account and logs in again with it, which makes a new guest.
    /// </summary>
    public void UnlinkDeviceID(Action<LoginResult> _result, Action<PlayFabError> _error)
    {
        UnlinkAndroidDeviceIDRequest request = new UnlinkAndroidDeviceIDRequest();
        request.AndroidDeviceId = DeviceID();

        PlayFabClientAPI.UnlinkAndroidDeviceID(request, delegate(UnlinkAndroidDeviceIDResult result)
        {
            // The session flag is dropped before the new device login, so IsUserLoggedIn reports
            // false until that login succeeds.
            InvalidatePlayfabSession();
            Login(_result, _error);
        }, OnError(_error));
    }

    public void AddZendatorID(string userName, string password, string mail, Action<AddUsernamePasswordResult> _result, Action<PlayFabError> _error)
    {
        AddUsernamePasswordRequest request = new AddUsernamePasswordRequest();
        request.Username = userName;
        request.Password = password;
        request.Email = mail;

        PlayFabClientAPI.AddUsernamePassword(request, delegate(AddUsernamePasswordResult result)
        {
            PlayerAccountProfile profile = GameEngineSingleton<PlayerAccount>.Instance.userProfile;
            // The cached account info is patched locally instead of reloaded. With no info loaded,
            // only OnAccountInfoUpdated runs.
            if (profile.userAccountInfo != null)
                profile.userAccountInfo.Username = userName;

            GameEngineSingleton<PlayerAccount>.Instance.OnAccountInfoUpdated();

            if (_result != null)
                _result(result);
        }, OnError(_error));
    }

    public void SendRecoveryMail(string mail, Action<SendAccountRecoveryEmailResult> _result, Action<PlayFabError> _error)
    {
        SendAccountRecoveryEmailRequest request = new SendAccountRecoveryEmailRequest();
        request.TitleId = GameEngine.buildConfiguration.titleID;
        request.Email = mail;

        // The caller's success callback is passed straight to the API, while errors still go
        // through HandleError.
        PlayFabClientAPI.SendAccountRecoveryEmail(request, _result, OnError(_error));
    }

    // Account

    /// <summary>
    /// Fills the profile with the player's combined info. The local user's currencies and
    /// inventory go through UpdateLocalEconomy, so the items and the offline mirror follow.
    /// </summary>
    public void UpdateAccountInfo(PlayerAccountProfile profile, Action<GetPlayerCombinedInfoResult> _result, Action<PlayFabError> _error)
    {
        GetPlayerCombinedInfoRequest request = new GetPlayerCombinedInfoRequest();
        // The id comes from the profile, so for the local user it must be set first, as
        // OnLoginSuccess does.
        request.PlayFabId = profile.userPlayerAccountID;
        request.InfoRequestParameters = new GetPlayerCombinedInfoRequestParams();
        request.InfoRequestParameters.GetUserAccountInfo = true;
        request.InfoRequestParameters.GetUserInventory = true;
        request.InfoRequestParameters.GetUserVirtualCurrency = true;
        request.InfoRequestParameters.GetUserData = true;
        request.InfoRequestParameters.GetPlayerStatistics = true;
        request.InfoRequestParameters.GetPlayerProfile = true;

        PlayFabClientAPI.GetPlayerCombinedInfo(request, delegate(GetPlayerCombinedInfoResult result)
        {
            GetPlayerCombinedInfoResultPayload info = result.InfoResultPayload;

            profile.userPlayerAccountID = result.PlayFabId;
            profile.userAccountInfo = info.AccountInfo;
            // Reset first, so it stays null when the info carries no title display name.
            profile.userDisplayName = null;
            if (info.AccountInfo != null && info.AccountInfo.TitleInfo != null)
                profile.userDisplayName = info.AccountInfo.TitleInfo.DisplayName;

            // Unlike the display name, the country code is not reset, so it keeps its last value
            // when no location comes back.
            if (info.PlayerProfile != null && info.PlayerProfile.Locations != null && info.PlayerProfile.Locations.Count > 0)
                profile.userCountryCode = info.PlayerProfile.Locations[0].CountryCode;

            // The data and statistics dictionaries are replaced, not merged, so keys the server no
            // longer returns are dropped.
            profile.userData = new Dictionary<string, string>();
            if (info.UserData != null)
            {
                foreach (KeyValuePair<string, UserDataRecord> keyValue in info.UserData)
                    profile.userData[keyValue.Key] = keyValue.Value.Value;
            }

            profile.userStatistics = new Dictionary<string, int>();
            if (info.PlayerStatistics != null)
            {
                foreach (StatisticValue statistic in info.PlayerStatistics)
                    profile.userStatistics[statistic.StatisticName] = statistic.Value;
            }

            // Missing lists and maps become empty ones, so neither branch below stores or passes
            // null.
            List<ItemInstance> inventory = info.UserInventory ?? new List<ItemInstance>();
            Dictionary<string, int> virtualCurrency = info.UserVirtualCurrency ?? new Dictionary<string, int>();
            Dictionary<string, VirtualCurrencyRechargeTime> rechargeTimes = info.UserVirtualCurrencyRechargeTimes ?? new Dictionary<string, VirtualCurrencyRechargeTime>();

            // Only the local user's economy goes through PlayerAccount; another player's profile
            // just keeps the raw values.
            if (profile.isLocalUser == true)
            {
                GameEngineSingleton<PlayerAccount>.Instance.UpdateLocalEconomy(inventory, virtualCurrency, rechargeTimes);
            }
            else
            {
                profile.userInventory = inventory;
                profile.userVirtualCurrency = virtualCurrency;
                profile.userVirtualCurrencyRechargeTimes = rechargeTimes;
            }

            if (_result != null)
                _result(result);
        }, OnError(_error));
    }

    /// <summary>
    /// The local copy of the data is updated once the server has taken it.
    /// </summary>
    public void UpdateUserData(Dictionary<string, string> data, string permission = "Public")
    {
        UpdateUserDataRequest request = new UpdateUserDataRequest();
        request.Data = data;
        // The permission string must be a UserDataPermission member name such as the default
        // "Public"; Enum.Parse throws for any other text.
        request.Permission = (UserDataPermission)Enum.Parse(typeof(UserDataPermission), permission);

        PlayFabClientAPI.UpdateUserData(request, delegate(UpdateUserDataResult result)
        {
            // The local copy is written only on success and only for the keys sent. Errors go
            // through HandleError with no caller callback.
            foreach (KeyValuePair<string, string> keyValue in data)
                GameEngineSingleton<PlayerAccount>.Instance.userProfile.userData[keyValue.Key] = keyValue.Value;
        }, OnError(null));
    }

    public void GetUserReadOnlyData(List<string> keys, Action<Dictionary<string, UserDataRecord>> _result, Action<PlayFabError> _error)
    {
        GetUserDataRequest request = new GetUserDataRequest();
        request.Keys = keys;

        PlayFabClientAPI.GetUserReadOnlyData(request, delegate(GetUserDataResult result)
        {
            if (_result != null)
                _result(result.Data ?? new Dictionary<string, UserDataRecord>());
        }, OnError(_error));
    }

    // CloudScript

    public void ExecuteCloudScript(string functionName, Dictionary<string, object> arguments, Action<ExecuteCloudScriptResult> _result, Action<PlayFabError> _error)
    {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest();
        request.FunctionName = functionName;
        // PlayerAccount turns the arguments into the function parameter before the request is
        // sent.
        request.FunctionParameter = GameEngineSingleton<PlayerAccount>.Instance.ExecuteCloudScriptBuildArguments(arguments);

        PlayFabClientAPI.ExecuteCloudScript(request, _result, OnError(_error));
    }

    // Economy

    /// <summary>
    /// Buys with the currency and price given; a store item's store is named so its price applies.
    /// The local coins and inventory are refreshed before the result is reported.
    /// </summary>
    public void PurchaseItem(GameEngineItemDefinition itemDefinition, GameEngineStoreItemPrices prices, GameEngineStoreItem storeItem, Action<PurchaseItemResult> _result, Action<PlayFabError> _error)
    {
        PurchaseItemRequest request = new PurchaseItemRequest();
        request.ItemId = itemDefinition.itemID;
        request.VirtualCurrency = prices.purchaseCurrencyID;
        request.Price = prices.purchasePrice;
        // Without a store item no store id is sent, so the catalog price applies.
        if (storeItem != null)
            request.StoreId = storeItem.store.storeID;

        PlayFabClientAPI.PurchaseItem(request, delegate(PurchaseItemResult result)
        {
            // The purchase has already succeeded, so a failed inventory refresh still reports the
            // purchase result. The refresh error goes through HandleError but never reaches the
            // caller's error callback.
            UpdateUserInventory(delegate()
            {
                if (_result != null)
                    _result(result);
            }, delegate(PlayFabError error)
            {
                if (_result != null)
                    _result(result);
            });
        }, OnError(_error));
    }

    /// <summary>
    /// Has the server check the store's receipt; what it grants shows in the refreshed inventory.
    /// </summary>
    public void ValidateReceipt(GameEngineInAppPurchaseProductResult product, Action _result, Action<PlayFabError> _error)
    {
        ValidateGooglePlayPurchaseRequest request = new ValidateGooglePlayPurchaseRequest();
        request.ReceiptJson = product.receipt;
        request.Signature = product.signature;

        PlayFabClientAPI.ValidateGooglePlayPurchase(request, delegate(ValidateGooglePlayPurchaseResult result)
        {
            // A failed refresh still calls _result, since the validation itself succeeded.
            UpdateUserInventory(_result, delegate(PlayFabError error)
            {
                if (_result != null)
                    _result();
            });
        }, OnError(_error));
    }

    public void UpdateUserInventory(Action _result, Action<PlayFabError> _error)
    {
        PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), delegate(GetUserInventoryResult result)
        {
            // Recharge times may be null in the result and are then replaced by an empty map; the
            // inventory and currency are passed as returned.
            GameEngineSingleton<PlayerAccount>.Instance.UpdateLocalEconomy(result.Inventory, result.VirtualCurrency, result.VirtualCurrencyRechargeTimes ?? new Dictionary<string, VirtualCurrencyRechargeTime>());

            if (_result != null)
                _result();
        }, OnError(_error));
    }

    public void ConsumeItem(GameEngineItemInstance instance, Action _result, Action<PlayFabError> _error)
    {
        ConsumeItemRequest request = new ConsumeItemRequest();
        request.ItemInstanceId = instance.instanceId;
        // Exactly one use is consumed per call.
        request.ConsumeCount = 1;

        PlayFabClientAPI.ConsumeItem(request, delegate(ConsumeItemResult result)
        {
            // The remaining uses come from the server's answer rather than a local decrement, and
            // are set before the definition handles the instance.
            instance.usageLeft = result.RemainingUses;
            instance.itemDefinition.ConsumeInstance(instance);

            if (_result != null)
                _result();
        }, OnError(_error));
    }

    public void UpdateCatalogItems(Action _result, Action<PlayFabError> _error)
    {
        PlayFabClientAPI.GetCatalogItems(new GetCatalogItemsRequest(), delegate(GetCatalogItemsResult result)
        {
            // The whole catalog list replaces the previous one.
            GameEngineSingleton<PlayerAccount>.Instance.catalogItems = result.Catalog;

            if (_result != null)
                _result();
        }, OnError(_error));
    }

    public void GetStore(string storeId, Action<GetStoreItemsResult> _result, Action<PlayFabError> _error)
    {
        GetStoreItemsRequest request = new GetStoreItemsRequest();
        request.StoreId = storeId;

        PlayFabClientAPI.GetStoreItems(request, _result, OnError(_error));
    }

    // Friends

    public void GetFriendsList(Action<GetFriendsListResult> _result, Action<PlayFabError> _error, bool includeFacebookFriends)
    {
        GetFriendsListRequest request = new GetFriendsListRequest();
        request.IncludeFacebookFriends = includeFacebookFriends;

        PlayFabClientAPI.GetFriendsList(request, _result, OnError(_error));
    }

    /// <summary>
    /// The player is looked up by username first, then by player id.
    /// </summary>
    public void AddFriend(string playerMatchString, Action _result, Action<PlayFabError> _error)
    {
        AddFriendRequest request = new AddFriendRequest();
        request.FriendUsername = playerMatchString;

        PlayFabClientAPI.AddFriend(request, delegate(AddFriendResult result)
        {
            if (_result != null)
                _result();
        }, delegate(PlayFabError error)
        {
            // Any failure of the username lookup, whatever its cause, triggers a second try by
            // player id. Only a failure of that second try reaches HandleError and the caller.
            AddFriendRequest requestByID = new AddFriendRequest();
            requestByID.FriendPlayFabId = playerMatchString;

            PlayFabClientAPI.AddFriend(requestByID, delegate(AddFriendResult result)
            {
                if (_result != null)
                    _result();
            }, OnError(_error));
        });
    }

    // News

    public void GetTitleNews(Action<GetTitleNewsResult> _result, Action<PlayFabError> _error)
    {
        PlayFabClientAPI.GetTitleNews(new GetTitleNewsRequest(), _result, OnError(_error));
    }
}
