/*
 * Wraps the Photon network and Photon Chat clients in one singleton and relays their callbacks to
 * registered INetworkManagerListener objects. Every notification loops over a copy of the listener
 * list, so a listener may add or remove itself during a callback. Room state is a Hashtable of
 * NetworkPlayer keyed by Photon player ID, rebuilt on each room join. Chat state is a friend list
 * with online status plus a first-in, first-out queue of incoming challenge requests. Update must
 * keep calling Service on the chat client, while CheckConnection every five seconds and
 * OnDisconnected reconnect chat using the user ID last passed to ConnectChat.
 */
using System.Collections.Generic;
using Photon;
using System.Collections;
using UnityEngine;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;


/// <summary>
/// One record per chat user ID, created through AddChatFriend. onlineStatus holds the last status
/// value received in OnStatusUpdate.
/// </summary>
public class GameEngineChatFriend
{
    public string   userID;
    public int      onlineStatus;

}

/// <summary>
/// Incoming requests are built by AddChallengeRequest from a private message. SendChallengeRequest
/// returns the same shape for the outgoing side.
/// </summary>
public class GameEngineChallengeRequest
{
    public string						playerName;
    public string						playerID;
    public Sprite						playerProfileImage;
    public Dictionary<string, object>	data;
}




/// <summary>
/// Implements IChatClientListener so the ChatClient created with this instance in ConnectChat calls
/// back OnConnected, OnDisconnected, OnPrivateMessage, OnStatusUpdate and the other chat methods
/// below.
/// </summary>
[Prefab("GameEngineNetworkManager")]
public abstract class GameEngineNetworkManager<T> : GameEngineSingleton<T>, IChatClientListener where T : GameEngineSingleton<T> 
{
    /// <summary>
    /// Serialized, but Awake replaces it with a new empty list, so any inspector contents are
    /// discarded.
    /// </summary>
    [SerializeField]
    protected List<INetworkManagerListener> listeners;
    /// <summary>
    /// none makes Connect pick the best region; any other value is pinned as the preferred region.
    /// </summary>
    public CloudRegionCode						connectRegionCode = CloudRegionCode.none;
    public ConnectionProtocol					connectProtocol;
    /// <summary>
    /// Maps the int Photon player ID to a NetworkPlayer. It is replaced on room join and in Reset.
    /// </summary>
    public System.Collections.Hashtable			players;				
    /// <summary>
    /// Set by AddPlayer when it meets the local Photon player, and cleared by Reset.
    /// </summary>
    public NetworkPlayer						localPlayer;	
    public PhotonView							photonView;

    private ChatClient                          chatClient;
    /// <summary>
    /// Remembered so OnConnected can re-send this status after every chat connect or reconnect.
    /// </summary>
    private int                                 chatOnlineStatus = ChatUserStatus.Online;
    private string                              chatOnlineMessage = "Online";

    private NetworkingPeerModifiedByZendator  dummy;

    public List<GameEngineChatFriend>			chatFriends;
    /// <summary>
    /// Filled by AddChallengeRequest with at most one request per sender, and drained oldest first
    /// by GetChallengeRequest.
    /// </summary>
    public List<GameEngineChallengeRequest>     challengeRequests;
    
	
	public virtual void Awake()
    {
        chatFriends = new List<GameEngineChatFriend>();

        players = new System.Collections.Hashtable();
        listeners = new List<INetworkManagerListener>();
        // The view used by SendRPC. It must be on the same GameObject.
        photonView = GetComponent<PhotonView>();

        challengeRequests = new List<GameEngineChallengeRequest>();

        // Fix viewID so it's the same on all clients (since we don't really use Network.Instantiate)
        photonView.viewID = 999;

        // Calls CheckConnection at once and then every five seconds for the object's lifetime.
        InvokeRepeating("CheckConnection", 0, 5);
	}

    public void SetBackgroundTimeOut(float time)
    {
        PhotonNetwork.BackgroundTimeout = time;
    }

    // Debug as listener seems to be getting fubar:d every now and then...
    private void LogListeners()
    {
        // Only reports problems: a null entry, or more than one listener when none of their names
        // contains "GameSynchronizer". The built string is not printed anywhere else.
        List<INetworkManagerListener> tempListeners = new List<INetworkManagerListener>(listeners);
        
        if (tempListeners.Count > 0)
        {
            string listenersStr = ">>>>>>>>>>>>>>>>>>>>>>>>  Current listeners: ";
            foreach (INetworkManagerListener listener in tempListeners)
            {
                if (listener == null)
                {
                    Debug.LogError("FATAL ERROR, GameEngineNetworkManager has NULL listener in list");
                    continue;
                }
                listenersStr += listener.ToString() + " ";
            }
            if (tempListeners.Count > 1 && !listenersStr.Contains("GameSynchronizer"))
            {
                Debug.LogError(System.DateTime.Now.ToString() + " FATAL ERROR, GameEngineNetworkManager probably too many listeners in list");
            }
        }
    }

    public virtual void AddListener(INetworkManagerListener listener)
    {
        // There is no duplicate check, so adding a listener twice makes it receive every callback
        // twice. RemoveListener then removes only one of the two entries.
        listeners.Add(listener);
        LogListeners();
    }

    public virtual void RemoveListener(INetworkManagerListener listener)
    {
        if (listeners.Contains(listener))
        {
            listeners.Remove(listener);
        }
        LogListeners();
    }

    public INetworkManagerListener GetListener(int index, out bool indexOk)
    {
        // An index at or past the end returns null with indexOk false.
        if (index >= listeners.Count)
        {
            indexOk = false;
            return null;
        }
        indexOk = true;
        return listeners[index];
    }

    public virtual void PlayerAccountChanged()
    {
    }


    // Basics
    public virtual void Connect()
    {
        Debug.Log("GameEngineNetworkManager::Connect to region '" + this.connectRegionCode + "' using " + this.connectProtocol);

        switch (this.connectRegionCode)
        {
            case CloudRegionCode.none:
                PhotonNetwork.PhotonServerSettings.HostType = ServerSettings.HostingOption.BestRegion;
                break;
            default:
                PhotonNetwork.PhotonServerSettings.HostType = ServerSettings.HostingOption.PhotonCloud;
                PhotonNetwork.PhotonServerSettings.PreferredRegion = this.connectRegionCode;
                break;
        }
        PhotonNetwork.PhotonServerSettings.Protocol = this.connectProtocol;
        // Photon matches only clients that connect with the same game version string, so the build
        // configuration's version separates incompatible builds.
        PhotonNetwork.ConnectUsingSettings(GameEngine.buildConfiguration.gameVersionMultiplayerBase);
	}

    public virtual void ConnectChat(string userID)
    {
        // Replaces any existing chat client and clears the friend list, so friends must be added
        // again after a reconnect.
        if (chatClient != null)
        {
            chatClient.Disconnect();
            chatClient = null;
        }
        chatClient = new ChatClient(this);
        chatFriends = new List<GameEngineChatFriend>();

        // Kept for CheckConnection and OnDisconnected, which reconnect with this ID.
        this.lastChatUser = userID;

        chatClient.Connect(
            PhotonNetwork.PhotonServerSettings.ChatAppID, 
            "1.0",
            new AuthenticationValues(userID) 
            );
    }

    private string lastChatUser;
    private int reconnectTries = 0;

    // Photon seems to die on its own in web build now, need to reconnect manually
    public virtual void CheckConnection()
    {
        // Nothing happens before the first ConnectChat. This check ignores the reconnectTries
        // limit, so it keeps retrying every five seconds after OnDisconnected has given up.
        if (chatClient != null && chatClient.State == ChatState.Disconnected && this.lastChatUser != null)
        {
            ConnectChat(lastChatUser);
        }
    }

    public virtual void SendPrivateMessage(string userID, string message, object payload = null, bool sendProfileImage = false)
    {
        // The receiver's OnPrivateMessage and AddChallengeRequest read these same keys: "Message",
        // "Payload", "SenderPlayerName" and "SenderPlayerImage".
        Dictionary<string, object> messageData = new Dictionary<string, object>();
        messageData.Add("SenderPlayerID", GameEngineSingleton<PlayerAccount>.Instance.userProfile.userPlayerAccountID);
        messageData.Add("SenderPlayerName", GameEngineSingleton<PlayerAccount>.Instance.userProfile.userDisplayName);
        messageData.Add("Message", message);
        messageData.Add("Payload", payload);
        
        // Without a picture (no social login) the message goes without one, as its receiver allows
        if (sendProfileImage && GameEngineSingleton<PlayerAccount>.Instance.userProfile.userProfilePicture != null)
        {
            // The picture is turned into a string here and back into a sprite by
            // GameEngineMisc.StringToSprite in the receiver's AddChallengeRequest.
            messageData.Add("SenderPlayerImage", GameEngineMisc.TextureToString(GameEngineSingleton<PlayerAccount>.Instance.userProfile.userProfilePicture.texture, TextureFormat.RGB24, true, 30000));
        }
            
        chatClient.SendPrivateMessage(userID, messageData, false);
    }

    public virtual GameEngineChatFriend AddChatFriend(string userID)
    {
        // Returns null while no chat client exists, so callers must handle null.
        if (chatClient == null)
        {
            return null;
        }

        GameEngineChatFriend chatFriend = GetChatFriend(userID);
        // A known ID returns the existing record without a second AddFriends call to the server.
        if (chatFriend != null) { return chatFriend; }

        chatFriend = new GameEngineChatFriend();
        chatFriend.userID = userID;
        chatFriends.Add(chatFriend);

        chatClient.AddFriends(new string[] { userID });

        return chatFriend;
    }

    public virtual GameEngineChatFriend GetChatFriend(string userID)
    {
        // Linear search that returns the first record with a matching ID, or null.
        foreach (GameEngineChatFriend chatFriend in this.chatFriends)
        {
            if (chatFriend.userID == userID)
            {
                return chatFriend;
            }
        }
        return null;
    }

    public virtual void Disconnect()
    {
        PhotonNetwork.Disconnect();
    }

    public virtual void OnDisconnectedFromPhoton()
    {
        // The copy lets a listener remove itself from inside its own callback without breaking the
        // loop.
        List<INetworkManagerListener> tempListeners = new List<INetworkManagerListener>(listeners);
        foreach (INetworkManagerListener listener in tempListeners)
        {
            listener.OnNetworkDisconnected();
        }
    }

    public virtual void OnConnectedToPhoton()
    {
        List<INetworkManagerListener> tempListeners = new List<INetworkManagerListener>(listeners);
        foreach (INetworkManagerListener listener in tempListeners)
        {
            listener.OnNetworkConnected();
        }
    }

    public virtual void OnConnectedToMaster()
    {
        List<INetworkManagerListener> tempListeners = new List<INetworkManagerListener>(listeners);
        foreach (INetworkManagerListener listener in tempListeners)
        {
            listener.OnNetworkConnectedMaster();
        }
    }

    public virtual void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        List<INetworkManagerListener> tempListeners = new List<INetworkManagerListener>(listeners);
        foreach (INetworkManagerListener listener in tempListeners)
        {
            listener.OnNetworkConnectFailed(cause);
        }
    }

    public virtual bool IsConnected()
    {
        return PhotonNetwork.connected;
    }

    public virtual bool IsConnectedAndReady()
    {
        return PhotonNetwork.connectedAndReady;
    }

    // Lobby
    public virtual void JoinLobby(string lobbyName, LobbyType lobbyType = LobbyType.Default)
    {
        PhotonNetwork.JoinLobby(new TypedLobby() { Name = lobbyName, Type = lobbyType });
    }

    public virtual void OnJoinedLobby()
    {
        List<INetworkManagerListener> tempListeners = new List<INetworkManagerListener>(listeners);
        foreach (INetworkManagerListener listener in tempListeners)
        {
            // Passes the joined lobby's name, not the name requested in JoinLobby.
            listener.OnNetworkLobbyJoined(PhotonNetwork.lobby.Name);
        }
    }

    public virtual void OnLobbyStatisticsUpdate()
    {
        List<INetworkManagerListener> tempListeners = new List<INetworkManagerListener>(listeners);
        foreach (INetworkManagerListener listener in tempListeners)
        {
            listener.OnNetworkLobbyStatisticsUpdated();
        }
    }

    public virtual int GetPlayerCountInLobby(string lobbyName)
    {
        // In which lobby?
        if (PhotonNetwork.LobbyStatistics != null)
        {
            foreach(TypedLobbyInfo lobbyInfo in PhotonNetwork.LobbyStatistics)
            {
                if (lobbyInfo.Name == lobbyName)
                {
                    return lobbyInfo.PlayerCount;
                }
            }
        }
        // -1 means there are no statistics or no lobby with that name, because 0 is a valid player
        // count.
        return -1;
    }

    // Rooms
    public virtual void LeaveRoom()
    {
        // Does nothing when not in a room.
        if (PhotonNetwork.room != null)
        {
            PhotonNetwork.LeaveRoom();
        }
    }

    public virtual void JoinRandomRoom(ExitGames.Client.Photon.Hashtable expectedCustomRoomProperties = null, byte expectedMaxPlayers = 0, MatchmakingMode matchingType = MatchmakingMode.FillRoom, TypedLobby typedLobby = null, string sqlLobbyFilter = null, string[] expectedUsers = null)
    {
        PhotonNetwork.JoinRandomRoom(expectedCustomRoomProperties, expectedMaxPlayers, matchingType, typedLobby, sqlLobbyFilter, expectedUsers);
    }

    public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        // Element 0 is the error code. Going through ToString lets int.Parse handle whatever
        // numeric type is boxed there.
        int errorCode = int.Parse(codeAndMsg[0].ToString());
        List<INetworkManagerListener> tempListeners = new List<INetworkManagerListener>(listeners);
        foreach (INetworkManagerListener listener in tempListeners)
        {
            listener.OnNetworkRoomJoinRandomFailed(errorCode);
        }
    }

    public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        int errorCode = int.Parse(codeAndMsg[0].ToString());
        List<INetworkManagerListener> tempListeners = new List<INetworkManagerListener>(listeners);
        foreach (INetworkManagerListener listener in tempListeners)
        {
            listener.OnNetworkRoomJoinFailed(errorCode);
        }
    }

    /// <summary>
    /// Non-virtual and empty, so listeners are never told that room creation failed.
    /// </summary>
    public void OnPhotonCreateRoomFailed()
    {
    }

	public virtual void CreateRoom(string roomName, int maxPlayers, TypedLobby typedLobby = null, RoomOptions roomOptions = null)
	{
		if (roomOptions == null)
		{
			roomOptions = new RoomOptions();
		}
		// The unchecked byte cast keeps only the low 8 bits, so 256 becomes 0, which Photon treats
		// as no player limit.
		roomOptions.MaxPlayers = (byte)maxPlayers;
        
	    PhotonNetwork.CreateRoom(roomName, roomOptions, typedLobby);
	}

    public virtual void OnJoinedRoom()
	{
        // Previous entries are dropped, so players from an earlier room never carry over.
        this.players = new System.Collections.Hashtable();

		foreach (PhotonPlayer photonPlayer in PhotonNetwork.playerList) 
		{
			AddPlayer(photonPlayer);
		}

        List<INetworkManagerListener> tempListeners = new List<INetworkManagerListener>(listeners);
        foreach (INetworkManagerListener listener in tempListeners)
        {
            listener.OnNetworkRoomJoined();
        }

		// Listeners see the room join first, then the local player, then each remote player in
		// Hashtable order, which is unspecified.
		this.OnNetworkPlayerJoined(this.localPlayer);

		foreach (NetworkPlayer player in this.players.Values)
		{
			if (!player.isLocal)
			{
				this.OnNetworkPlayerJoined(player);
			}
		}
    }



	// Players
    public virtual void OnPhotonPlayerConnected(PhotonPlayer photonPlayer)
    {
		NetworkPlayer      player = AddPlayer(photonPlayer);
		// A player the room's list already added has been announced.
		if (player != null)
		{
			this.OnNetworkPlayerJoined(player);
		}
	}

    public virtual void OnNetworkPlayerJoined(NetworkPlayer player)
    {
        // Also marks a player as Connected again if it had been marked Disconnected.
        player.connectionState = GameEngineNetworkPlayer.ConnectionState.Connected;

        List<INetworkManagerListener> tempListeners = new List<INetworkManagerListener>(listeners);
        foreach (INetworkManagerListener listener in tempListeners)
        {
            listener.OnNetworkPlayerJoined(player);
        }
    }

	public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
	{
        NetworkPlayer player = this.GetPlayer(otherPlayer.ID);
        if (player != null)
        {
            this.OnNetworkPlayerDisconnected(player);
        }
        else
        {
            // Players unknown to the table are only logged, and listeners are not told.
            Debug.LogError("GameEngineNetworkManager::OnPhotonPlayerDisconnected, player " + otherPlayer.NickName + " disconnected but is not in playerlist!");
        }
	}

    public virtual void OnNetworkPlayerDisconnected(NetworkPlayer discPlayer)
    {
        // The player stays in the table with state Disconnected instead of being removed, so
        // CountPlayers still counts it.
        NetworkPlayer player = GetPlayer(discPlayer.id);
        player.connectionState = GameEngineNetworkPlayer.ConnectionState.Disconnected;
        List<INetworkManagerListener> tempListeners = new List<INetworkManagerListener>(listeners);
        foreach (INetworkManagerListener listener in tempListeners)
        {
            listener.OnNetworkPlayerDisconnected(discPlayer);
        }
    }

	public virtual NetworkPlayer GetPlayer(int id)
	{
		if (this.players.ContainsKey(id))
		{
            return this.players[id] as NetworkPlayer;
		}
		return null;
	}

    /// <summary>
    /// Returns null and logs an error for an ID that is already present. Otherwise it adds the new
    /// player and records it as localPlayer when it is local.
    /// </summary>
    NetworkPlayer AddPlayer(PhotonPlayer photonPlayer)
    {
        NetworkPlayer player = this.GetPlayer(photonPlayer.ID);
        if (player != null)
        {
            Debug.LogError("GameEngineNetworkManager: Player with ID " + photonPlayer.ID + " already added");
            return null;
        }

        player = new NetworkPlayer();

        player.id = photonPlayer.ID;
        player.photonPlayer = photonPlayer;
        player.name = photonPlayer.NickName;
        player.isLocal = photonPlayer.IsLocal;

        if (player.isLocal)
        {
            this.localPlayer = player;
        }

        this.players.Add(player.id, player);

        return player;
    }

    public virtual int CountPlayers()
    {
        // Counts every entry, including players marked Disconnected.
        return players.Keys.Count;
    }

    public virtual void Reset()
    {
        // Only clears local bookkeeping. It neither leaves the room nor touches listeners or chat.
        this.players = new System.Collections.Hashtable();
        this.localPlayer = null;
    }

    public virtual void PauseMessageQueue()
    {
        // While the queue is stopped, Photon holds incoming messages and RPCs until
        // ResumeMessageQueue restarts dispatch.
        PhotonNetwork.isMessageQueueRunning = false;
    }

    public virtual void ResumeMessageQueue()
    {
        PhotonNetwork.isMessageQueueRunning = true;
    }

    public virtual string GetConnectedRegion()
    {
        // Maps the connected cloud region to a display name. Any region not listed, including
        // none, gives "Unknown".
        switch (PhotonNetwork.networkingPeer.CloudRegion)
        {
            case  CloudRegionCode.eu:    return "Europe";
            case CloudRegionCode.us:    return "US East";
            case CloudRegionCode.asia:    return "Asia";
            case CloudRegionCode.jp:    return "Japan";
            case CloudRegionCode.au:    return "Australia";
            case CloudRegionCode.usw:   return "US West";
            case CloudRegionCode.sa:    return "South America";
            case CloudRegionCode.cae:    return "Canada";
            case CloudRegionCode.kr:     return "South Korea";
            case CloudRegionCode.@in:    return "India";

            default:    return "Unknown";
        }

    }


    // We now use mod build Photon .cs files that have this function exposed
    // (we also modified DebugReturn in ChatClient.cs to not spam console when disconnected)
    public virtual void DebugReturn(DebugLevel level, string message) {
    }

    public virtual void OnDisconnected()
    {
        // Allows five reconnects in a row. On the next disconnect reconnectTries goes from 5 to 6
        // and the error is logged once, after which this method does nothing until OnConnected
        // resets the count to 0.
        if (this.lastChatUser != null && reconnectTries < 5)
        {
            reconnectTries++;
            ConnectChat(lastChatUser);
        }
        else if (this.lastChatUser != null && reconnectTries == 5)
        {
            reconnectTries++;
            Debug.LogError("GameEngineNetworkManager: chat disconnected, giving up...");
        }
    }

    public virtual void OnConnected()
    {
        List<INetworkManagerListener> tempListeners = new List<INetworkManagerListener>(listeners);
        foreach (INetworkManagerListener listener in tempListeners)
        {
            listener.OnChatConnected();
        }

        // Re-sends the remembered status, because a fresh chat connection starts without one.
        SetChatOnlineStatus(this.chatOnlineStatus, this.chatOnlineMessage);

        reconnectTries = 0;
    }

    public virtual void SetChatOnlineStatus(int status, string statusMessage)
    {
        this.chatOnlineStatus = status;
        this.chatOnlineMessage = statusMessage;

        // Without a client the status is only stored, and it is sent when OnConnected fires.
        if (chatClient != null)
        {
            chatClient.SetOnlineStatus(status, statusMessage);
        }
    }

    public virtual void OnChatStateChange(ChatState state)
    {

    }

    public virtual void OnGetMessages(string channelName, string[] senders, object[] messages)
    {
        List<INetworkManagerListener> tempListeners = new List<INetworkManagerListener>(listeners);
        foreach (INetworkManagerListener listener in tempListeners)
        {
            listener.OnChatGetMessages(channelName, senders, messages);
        }
    }

    public virtual void OnPrivateMessage(string sender, object message, string channelName)
    {
        // Messages that are not a dictionary are dropped silently. Accepted ones get "ChannelName"
        // written into the received dictionary itself.
        Dictionary<string, object> messageParams = message as Dictionary<string, object>;
        if (messageParams == null)
        {
            return;
        }
        messageParams["ChannelName"] = channelName;

        object messageValue;
        // Drops messages with no "Message" key or a non-string value. A null value passes through,
        // and listeners then get a null message type.
        if (!messageParams.TryGetValue("Message", out messageValue) || (messageValue != null && !(messageValue is string)))
        {
            return;
        }
        string messageType = (string)messageValue;

        // Create challenge object
        if (messageType == "ChallengeRequest")
        {
            object payloadValue;
            messageParams.TryGetValue("Payload", out payloadValue);
            Dictionary<string, object> payload = payloadValue as Dictionary<string, object>;
            if (payload != null)
            {
                AddChallengeRequest(messageParams, sender, payload);
            }
        }

        List<INetworkManagerListener> tempListeners = new List<INetworkManagerListener>(listeners);
        foreach (INetworkManagerListener listener in tempListeners)
        {
            listener.OnChatPrivateMessage(sender, messageType, messageParams);
        }
    }

    public virtual void OnSubscribed(string[] channels, bool[] results)
    {
    }

    public virtual void OnUnsubscribed(string[] channels)
    {
    }

    /// <summary>
    /// Uses the last matching record. An unknown user is registered through AddChatFriend, which
    /// also subscribes to that user on the server. gotMessage and message are not used.
    /// </summary>
    public virtual void OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {
        GameEngineChatFriend chatFriend = null;

        // Update status for specific player
        foreach (GameEngineChatFriend tempChatFriend in this.chatFriends)
        {
            if (tempChatFriend.userID == user)
            {
                chatFriend = tempChatFriend;
            }
        }

        if (chatFriend == null)
        {
            chatFriend = AddChatFriend(user);
        }

        chatFriend.onlineStatus = status;

        List<INetworkManagerListener> tempListeners = new List<INetworkManagerListener>(listeners);
        foreach (INetworkManagerListener listener in tempListeners)
        {
            listener.OnChatOnlineStatusChanged(chatFriend);
        }
    }

    /// <summary>
    /// Rejects requests that come from this account, a sender already in the queue, null
    /// dictionaries, or a missing name or "ChallengeData". The image is optional. Listeners get a
    /// notification with no arguments and fetch the request through GetChallengeRequest.
    /// </summary>
    public void AddChallengeRequest(Dictionary<string, object> messageParams, string sender, Dictionary<string, object> payload)
    {
        // Sanity check, we don't accept our own challenger requests
        if (sender == GameEngineSingleton<PlayerAccount>.Instance.userProfile.userPlayerAccountID)
        {
            return;
        }

        // We don't accept multiple challenge requests from same person
        foreach (GameEngineChallengeRequest request in challengeRequests)
        {
            if (request.playerID == sender)
            {
                return;
            }
        }

        if (messageParams == null || payload == null)
        {
            return;
        }

        object nameValue;
        object imageValue;
        object dataValue;
        messageParams.TryGetValue("SenderPlayerName", out nameValue);
        messageParams.TryGetValue("SenderPlayerImage", out imageValue);
        payload.TryGetValue("ChallengeData", out dataValue);

        string senderName = nameValue as string;
        string senderImage = imageValue as string;
        Dictionary<string, object> challengeData = dataValue as Dictionary<string, object>;
        if (senderName == null || challengeData == null)
        {
            return;
        }

        GameEngineChallengeRequest challengeRequest = new GameEngineChallengeRequest();
        challengeRequest.playerName = senderName;
        challengeRequest.playerID = sender;
        challengeRequest.playerProfileImage = senderImage != null ? GameEngineMisc.StringToSprite(senderImage) : null;
        challengeRequest.data = challengeData;
        challengeRequests.Add(challengeRequest);

        List<INetworkManagerListener> tempListeners = new List<INetworkManagerListener>(listeners);
        foreach (INetworkManagerListener listener in tempListeners)
        {
            listener.OnChallengeRequestReceived();
        }
    }

    /// <summary>
    /// The {"ChallengeData": data} payload matches what AddChallengeRequest reads, and the profile
    /// image is requested. The returned object describes the outgoing challenge and is not added to
    /// challengeRequests.
    /// </summary>
    public GameEngineChallengeRequest SendChallengeRequest(string playerID, string playerName, Sprite playerProfileImage, Dictionary<string, object> challengeData, bool sendInvitation = true, bool sendPushNotification = true)
    {
        // Send an invitation
        if (sendInvitation)
        {
            GameEngineSingleton<NetworkManager>.Instance.SendPrivateMessage(playerID, "ChallengeRequest", new Dictionary<string, object>{
                                                                            {"ChallengeData", challengeData},
                                                                        }, true);
        }

        // Send push notification if offline
        if (sendPushNotification)
        {
            // Runs independently of sendInvitation, so the push goes out even when the chat
            // invitation is also sent.
            GameEngineSingleton<GameEnginePushNotification>.Instance.SendPushNotification(playerID, GameEngineSingleton<PlayerAccount>.Instance.userProfile.userDisplayName + " wants to challenge you!");
        }

        return new GameEngineChallengeRequest
        {
            playerName = playerName,
            playerID = playerID,
            playerProfileImage = playerProfileImage,
            data = challengeData
        };
	}

	public GameEngineChallengeRequest GetChallengeRequest()
	{
		if (challengeRequests.Count == 0)
		{
			return null;
		}

		// Oldest request first. Removing it lets the same sender challenge again.
		GameEngineChallengeRequest challengeRequest = challengeRequests[0];
		challengeRequests.Remove(challengeRequest);
		return challengeRequest;
	}

	public virtual void Update()
    {
        if (chatClient != null)
        {
            // Photon Chat processes incoming and outgoing traffic and fires its callbacks only
            // during Service, so chat stalls if Update stops running.
            chatClient.Service();
        }
    }


    // For sending any RPC necessary for in-game communication
    public void SendRPC(string message, object param, PhotonTargets targets)
	{
		// Every RPC goes through the single OnRPC method, with listeners telling calls apart by
		// message. This depends on every client using the same view ID set in Awake.
		photonView.RPC("OnRPC", targets, message, param);
	}

	[PunRPC]
	public void OnRPC(string message, object param, PhotonMessageInfo info)
	{
		List<INetworkManagerListener> tempListeners = new List<INetworkManagerListener>(listeners);
		foreach (INetworkManagerListener listener in tempListeners)
		{
			listener.OnNetworkRPC(message, param);
		}
	}

	public void RemoveRPCs(NetworkPlayer player)
	{
		// Null players, or players without a Photon player, are ignored.
		if (player != null && player.photonPlayer != null)
		{
			PhotonNetwork.RemoveRPCs(player.photonPlayer);
		}
	}
}

/// <summary>
/// Per-player room record. The manager sets connectionState to Connected or Disconnected as players
/// join and leave.
/// </summary>
public class GameEngineNetworkPlayer
{
    public enum ConnectionState { Connected, Disconnected }
    public int              id;
    public PhotonPlayer     photonPlayer;
    public string           playFabId;
    public string           name;
    public bool             isLocal;
    public ConnectionState	connectionState;
}
