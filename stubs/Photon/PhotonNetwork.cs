// Stand-in for PUN 1.x's PhotonNetwork facade: not Photon's code. Talks to the relay at PHOTON_SERVER (see NetworkingPeer, PhotonRelay).
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonNetwork {
	static bool messageQueueRunning = true;

	public static readonly ServerSettings PhotonServerSettings = new ServerSettings();
	public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();

	/// <summary>When true, reaching the master server joins the default lobby instead of calling OnConnectedToMaster.</summary>
	public static bool autoJoinLobby { get { return PhotonServerSettings.JoinLobby; } set { PhotonServerSettings.JoinLobby = value; } }
	public static float BackgroundTimeout = 60f;
	public static string gameVersion { get { return networkingPeer.version; } }

	/// <summary>While false, incoming events, RPCs and operation results wait in the queue.</summary>
	public static bool isMessageQueueRunning {
		get { return messageQueueRunning; }
		set { messageQueueRunning = value; if (value) EngineLoop.Post(networkingPeer.Dispatch); }
	}

	public static bool connected { get { return networkingPeer.Connected; } }
	public static bool connecting { get { return networkingPeer.State == ClientState.Connecting; } }
	public static bool connectedAndReady {
		get { ClientState s = networkingPeer.State; return s == ClientState.ConnectedToMaster || s == ClientState.JoinedLobby || s == ClientState.Joined; }
	}
	public static bool insideLobby { get { return networkingPeer.insideLobby; } }
	public static bool inRoom { get { return networkingPeer.InRoom; } }

	/// <summary>The lobby joined last (or to be used by room operations given no lobby).</summary>
	public static TypedLobby lobby { get { return networkingPeer.lobby; } set { networkingPeer.lobby = value; } }
	public static System.Collections.Generic.List<TypedLobbyInfo> LobbyStatistics { get { return networkingPeer.lobbyStatistics; } }

	public static Room room { get { return networkingPeer.InRoom ? networkingPeer.room : null; } }
	public static PhotonPlayer player { get { return networkingPeer.local; } }
	public static string playerName { get { return player.NickName; } set { player.NickName = value; } }
	public static PhotonPlayer[] playerList {
		get { return inRoom ? new[] { player }.Concat(networkingPeer.players.Values).OrderBy(p => p.ID).ToArray() : new PhotonPlayer[0]; }
	}
	public static PhotonPlayer[] otherPlayers { get { return inRoom ? networkingPeer.players.Values.ToArray() : new PhotonPlayer[0]; } }
	public static PhotonPlayer masterClient { get { return inRoom ? networkingPeer.Player(room.masterClientId) : null; } }
	public static bool isMasterClient { get { return inRoom && room.masterClientId == player.ID; } }

	/// <summary>Connects to the relay (starting it in this process when nothing listens at PHOTON_SERVER).</summary>
	public static bool ConnectUsingSettings(string gameVersion) { return networkingPeer.Connect(gameVersion); }
	public static void Disconnect() { networkingPeer.Disconnect(); }

	public static bool JoinLobby() { return JoinLobby(null); }
	public static bool JoinLobby(TypedLobby typedLobby) { return networkingPeer.JoinLobby(typedLobby); }
	public static bool LeaveLobby() { return networkingPeer.Send(new Newtonsoft.Json.Linq.JObject { ["op"] = "leaveLobby" }); }

	public static bool CreateRoom(string roomName) { return CreateRoom(roomName, null, null); }
	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) { return networkingPeer.RoomOp("create", roomName, roomOptions, typedLobby); }
	public static bool JoinRoom(string roomName) { return networkingPeer.RoomOp("join", roomName, null, null); }
	public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) { return networkingPeer.RoomOp("joinOrCreate", roomName, roomOptions, typedLobby); }

	public static bool JoinRandomRoom() { return JoinRandomRoom(null, 0); }
	public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers) {
		return JoinRandomRoom(expectedCustomRoomProperties, expectedMaxPlayers, MatchmakingMode.FillRoom, null, null);
	}
	/// <summary>Joins a random open room of the lobby; a SqlLobby applies sqlLobbyFilter to the rooms' lobby properties.</summary>
	public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers = null) {
		return networkingPeer.JoinRandom(expectedCustomRoomProperties, expectedMaxPlayers, matchingType, typedLobby, sqlLobbyFilter);
	}

	public static bool LeaveRoom() { return networkingPeer.LeaveRoom(); }

	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group) { return Instantiate(prefabName, position, rotation, group, null); }
	/// <summary>Instantiates Resources/prefabName here and on the others (late joiners too); its views get ids ownerId*1000+n.</summary>
	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data) {
		return networkingPeer.Instantiate(prefabName, position, rotation, group, data);
	}

	/// <summary>Removes the player's buffered RPCs from the room (own ones, or anyone's as master client).</summary>
	public static void RemoveRPCs(PhotonPlayer targetPlayer) { networkingPeer.RemoveRPCs(targetPlayer); }
}
