using System;
using UnityEngine;

/// <summary>
/// The game's network manager: matchmaking in the selected event's SQL lobby by rank, friend
/// challenge and revenge rooms by name, the opponent of the current room with the profile data
/// the players publish as their properties, and connecting Photon and the chat once logged in.
/// </summary>
public class NetworkManager : GameEngineNetworkManager<NetworkManager>
{
    // Lobby property the rooms expose for the SQL filter (Photon's SQL lobby reads C0..C9)
    private const string kRankProperty = "C0";

    [NonSerialized] public NetworkPlayer    opponentPlayer;
    [NonSerialized] public string           cachedRevengeMessage;
    [NonSerialized] public bool             disconnectedInGame;
    [NonSerialized] public bool             isRevenge;
    [NonSerialized] public string           revengeRoomName;

    public override void Awake()
    {
        base.Awake();
        // Once, whatever instance wakes: the login is handed to the live network manager
        GameEnginePlayerAccount<PlayerAccount>.onPlayerLogin -= OnPlayerLogin;
        GameEnginePlayerAccount<PlayerAccount>.onPlayerLogin += OnPlayerLogin;
    }

    private static void OnPlayerLogin()
    {
        Instance.PlayerAccountChanged();
    }

    // Called on every login: connects Photon (MenuMain waits for the master) and the chat as the account's ID
    public override void PlayerAccountChanged()
    {
        if (!GameEngineSingleton<PlayerAccount>.Instance.IsUserLoggedIn())
        {
            return;
        }

        if (!IsConnected())
        {
            Connect();
        }
        ConnectChat(GameEngineSingleton<PlayerAccount>.Instance.userProfile.userPlayerAccountID);
    }

    // A match needs both players; with true they must also still be connected and in the game
    public bool IsMultiPlayer(bool connected = false)
    {
        if (localPlayer == null || opponentPlayer == null)
        {
            return false;
        }
        if (connected)
        {
            return IsConnected() && !opponentPlayer.leftGame && opponentPlayer.connectionState == GameEngineNetworkPlayer.ConnectionState.Connected;
        }
        return true;
    }

    // The same rule as GameSynchronizer.GetPlayerState, for callers holding the network manager
    public PlayerState GetPlayerState(PhotonView photonView)
    {
        if (photonView == null || !IsMultiPlayer(false))
        {
            return PlayerState.SinglePlayer;
        }
        return photonView.isMine ? PlayerState.MultiplayerMine : PlayerState.MultiplayerRemote;
    }

    public string GetNewRevengeRoomName()
    {
        return "Revenge_" + Guid.NewGuid().ToString("N");
    }

    // Joins a random room of the selected event whose rank lies within rankRange of the player's,
    // or, given a room name, joins or creates that (hidden) room
    public void Match(int rankRange, string roomName = null)
    {
        SetPlayerProperties();

        if (roomName != null)
        {
            PhotonNetwork.JoinOrCreateRoom(roomName, new RoomOptions() { MaxPlayers = 2, IsVisible = false }, GetEventLobby());
            return;
        }

        int rank = GameEngineSingleton<PlayerAccount>.Instance.userProfile.rank;
        JoinRandomRoom(null, 2, MatchmakingMode.FillRoom, GetEventLobby(), kRankProperty + " BETWEEN " + (rank - rankRange) + " AND " + (rank + rankRange));
    }

    // Opens a room of the selected event showing the player's rank in the lobby and waits in it
    public void MatchNewRoom()
    {
        SetPlayerProperties();

        RoomOptions roomOptions = new RoomOptions();
        roomOptions.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable() { { kRankProperty, GameEngineSingleton<PlayerAccount>.Instance.userProfile.rank } };
        roomOptions.CustomRoomPropertiesForLobby = new string[] { kRankProperty };
        CreateRoom(null, 2, GetEventLobby(), roomOptions);
    }

    public void MatchRevenge()
    {
        Match(0, revengeRoomName);
    }

    private TypedLobby GetEventLobby()
    {
        return new TypedLobby() { Name = GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition.eventID, Type = LobbyType.SqlLobby };
    }

    // What the other side shows of this player: name, account ID (the chat ID), rank, country, picture
    private void SetPlayerProperties()
    {
        PlayerAccountProfile profile = GameEngineSingleton<PlayerAccount>.Instance.userProfile;

        ExitGames.Client.Photon.Hashtable properties = new ExitGames.Client.Photon.Hashtable();
        properties["PlayFabId"] = profile.userPlayerAccountID;
        properties["Rank"] = profile.rank;
        properties["Location"] = profile.userCountryCode;
        if (profile.userProfilePicture != null && profile.userProfilePicture.texture != null)
        {
            properties["Picture"] = GameEngineMisc.TextureToString(profile.userProfilePicture.texture, TextureFormat.RGB24, true, 30000);
        }

        PhotonNetwork.playerName = profile.userDisplayName;
        PhotonNetwork.player.SetCustomProperties(properties);
    }

    public override void OnJoinedRoom()
    {
        // A new match: nothing from the last one is carried over
        cachedRevengeMessage = null;
        disconnectedInGame = false;

        base.OnJoinedRoom();
    }

    public override void OnNetworkPlayerJoined(NetworkPlayer player)
    {
        ExitGames.Client.Photon.Hashtable properties = player.photonPlayer.CustomProperties;

        player.playFabId = properties["PlayFabId"] as string;
        if (properties["Rank"] is int)
        {
            player.rank = (int)properties["Rank"];
        }
        player.location = properties["Location"] as string;
        string picture = properties["Picture"] as string;
        if (picture != null)
        {
            player.spriteProfilePicture = GameEngineMisc.StringToSprite(picture);
        }

        player.isOpponent = !player.isLocal;
        if (player.isOpponent)
        {
            opponentPlayer = player;
        }

        base.OnNetworkPlayerJoined(player);
    }

    public override void Reset()
    {
        base.Reset();

        opponentPlayer = null;
        cachedRevengeMessage = null;
        disconnectedInGame = false;
    }
}
