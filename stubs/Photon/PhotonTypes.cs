// Stand-in for PUN 1.x's small types (enums, options, settings, helpers): not Photon's code.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ExitGames.Client.Photon {
	/// <summary>Photon's hashtable: a dictionary whose indexer answers null for a missing key.</summary>
	public class Hashtable : Dictionary<object, object> {
		public Hashtable() { }
		public Hashtable(int capacity) : base(capacity) { }
		public new object this[object key] {
			get { object v; return TryGetValue(key, out v) ? v : null; }
			set { base[key] = value; }
		}
		public override string ToString() {
			List<string> parts = new List<string>();
			foreach (var kv in this) parts.Add(kv.Key + "=" + kv.Value);
			return "{" + string.Join(", ", parts) + "}";
		}
	}

	public enum ConnectionProtocol : byte { Udp = 0, Tcp = 1, WebSocket = 4, WebSocketSecure = 5 }

	public enum DebugLevel : byte { OFF = 0, ERROR = 1, WARNING = 2, INFO = 3, ALL = 5 }
}

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public enum LobbyType : byte { Default = 0, SqlLobby = 2, AsyncRandomLobby = 3 }

public enum MatchmakingMode : byte { FillRoom = 0, SerialMatching = 1, RandomMatching = 2 }

public enum CloudRegionCode { eu = 0, us = 1, asia = 2, jp = 3, au = 5, usw = 6, sa = 7, cae = 8, kr = 9, @in = 10, none = 4 }

public enum DisconnectCause { DisconnectByServer, ExceptionOnConnect, Exception, InternalReceiveException, DisconnectByClientTimeout }

/// <summary>Where the client stands.</summary>
internal enum ClientState { PeerCreated, Connecting, ConnectedToMaster, JoinedLobby, Joining, Joined, Leaving, Disconnecting, Disconnected }

/// <summary>The operation error codes the relay answers with (the first element of codeAndMsg).</summary>
public static class ErrorCode {
	public const int InvalidOperation = -2;
	public const int GameIdAlreadyExists = 32766;
	public const int GameFull = 32765;
	public const int GameClosed = 32764;
	public const int GameDoesNotExist = 32758;
	public const int NoRandomMatchFound = 32760;
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public class TypedLobby {
	public string Name;
	public LobbyType Type;
	public static readonly TypedLobby Default = new TypedLobby();
	public TypedLobby() { Name = string.Empty; }
	public TypedLobby(string name, LobbyType type) { Name = name; Type = type; }
	public override string ToString() { return "lobby '" + Name + "' (" + Type + ")"; }
}

public class TypedLobbyInfo : TypedLobby {
	public int PlayerCount;
	public int RoomCount;
}

public class RoomOptions {
	public byte MaxPlayers;
	public bool IsVisible = true;
	public bool IsOpen = true;
	public ExitGames.Client.Photon.Hashtable CustomRoomProperties;
	/// <summary>The custom room properties the lobby (and its SQL filter) sees, e.g. "C0".</summary>
	public string[] CustomRoomPropertiesForLobby;
}

/// <summary>The user id PUN and Chat authenticate with (one type serves both).</summary>
public class AuthenticationValues {
	public string UserId;
	public AuthenticationValues() { }
	public AuthenticationValues(string userId) { UserId = userId; }
}

/// <summary>The PhotonServerSettings asset, as the game's settings had it: no auto-joined lobby, lobby statistics on.</summary>
public class ServerSettings {
	public enum HostingOption { NotSet, PhotonCloud, SelfHosted, OfflineMode, BestRegion }
	public HostingOption HostType = HostingOption.BestRegion;
	public CloudRegionCode PreferredRegion = CloudRegionCode.none;
	public ExitGames.Client.Photon.ConnectionProtocol Protocol = ExitGames.Client.Photon.ConnectionProtocol.Tcp;
	public string AppID = "";
	public string ChatAppID = "";
	public bool JoinLobby;
	public bool EnableLobbyStatistics = true;
}

public struct PhotonMessageInfo {
	public PhotonPlayer sender;
	public PhotonView photonView;
	readonly uint timeInt;
	public PhotonMessageInfo(PhotonPlayer player, uint timestamp, PhotonView view) { sender = player; timeInt = timestamp; photonView = view; }
	/// <summary>Server time of sending, in seconds.</summary>
	public double timestamp { get { return timeInt / 1000.0; } }
	public override string ToString() { return "[PhotonMessageInfo: Sender='" + sender + "' Timestamp=" + timestamp + "]"; }
}

public static class SceneManagerHelper {
	public static string ActiveSceneName { get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; } }
}

public static class GameObjectExtensions {
	public static bool GetActive(this GameObject target) { return target.activeInHierarchy; }
}
