using UnityEngine;
using System.Collections.Generic;
using PlayFab.ClientModels;

/// <summary>
/// A player's account as loaded from the backend: the local user's or another player's. Every
/// dictionary and list starts empty, so it can be read before anything is loaded.
/// </summary>
public class GameEnginePlayerAccountProfile
{
    public bool isLocalUser;

    public string userPlayerAccountID;
    public string userDisplayName;
    public string userCountryCode;
    public Sprite userProfilePicture;

    public Dictionary<string, string> userData = new Dictionary<string, string>();
    public Dictionary<string, int> userStatistics = new Dictionary<string, int>();
    public List<ItemInstance> userInventory = new List<ItemInstance>();
    public Dictionary<string, int> userVirtualCurrency = new Dictionary<string, int>();
    public Dictionary<string, VirtualCurrencyRechargeTime> userVirtualCurrencyRechargeTimes = new Dictionary<string, VirtualCurrencyRechargeTime>();
    public UserAccountInfo userAccountInfo;

    public GameEnginePlayerAccountProfile(bool _isLocalUser)
    {
        isLocalUser = _isLocalUser;
    }

    public bool IsFacebookAccount()
    {
        return userAccountInfo != null && userAccountInfo.FacebookInfo != null;
    }

    public string FacebookID()
    {
        return IsFacebookAccount() ? userAccountInfo.FacebookInfo.FacebookId : null;
    }

    public bool IsGooglePlayAccount()
    {
        return userAccountInfo != null && userAccountInfo.GoogleInfo != null;
    }

    public bool IsGameCenterAccount()
    {
        return userAccountInfo != null && userAccountInfo.GameCenterInfo != null;
    }
}
