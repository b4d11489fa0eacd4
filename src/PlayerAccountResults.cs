/*
 * Serializable containers for player account results: a combined leaderboard pairing PlayFab top
 * and around-player results with a location, simplified leaderboard and friends-list entries, and
 * a login result that wraps a PlayFab error and can tell whether it is the invalid-version error.
 */
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;

[Serializable]
public class GameEnginePlayerAccountGetCombinedLeadeboardResult
{
    public GetLeaderboardResult Leaderboard;
    public GetLeaderboardAroundPlayerResult Player;
    public string Location;
}

[Serializable]
public class GameEnginePlayerAccountLeaderboardEntry
{
    public string playerID;
    public string userDisplayName;
    public int value;
    public int position;
    public string avatarURL;
    public int rank;
    public string countryCode;
}

[Serializable]
public class GameEnginePlayerAccountLeaderboardResults
{
    public List<GameEnginePlayerAccountLeaderboardEntry> entries;
    public GameEnginePlayerAccountLeaderboardEntry playerEntry;
    public DateTime? nextReset;
}

[Serializable]
public class GameEnginePlayerAccountFriendsListEntry
{
    public string playerID;
    public string userDisplayName;
    public string facebookID;
}

[Serializable]
public class GameEnginePlayerAccountFriendsListResults
{
    public List<GameEnginePlayerAccountFriendsListEntry> entries;
}

[Serializable]
public class GameEnginePlayerAccountLoginResult
{
    /// <summary>
    /// Compared with the numeric value of the PlayFab error code by IsInvalidVersion.
    /// </summary>
    private const int InvalidVersionErrorCode = 1124;

    public bool newPlayerAccount;
    public GameEnginePlayerAccountError error;

    /// <summary>
    /// Converts the PlayFab error through PlayerAccount.FormatError; newPlayerAccount stays false.
    /// </summary>
    public GameEnginePlayerAccountLoginResult(PlayFabError error_)
    {
        error = GameEngineSingleton<PlayerAccount>.Instance.FormatError(error_);
    }

    public GameEnginePlayerAccountLoginResult()
    {
    }

    /// <summary>
    /// Returns false when either error or its playFabError is null, so a result without an error
    /// never counts as an invalid version.
    /// </summary>
    public bool IsInvalidVersion()
    {
        if (error != null)
        {
            if (error.playFabError != null)
            {
                if ((int)error.playFabError.Error == InvalidVersionErrorCode)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
