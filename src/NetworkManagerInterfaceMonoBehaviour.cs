/// <summary>
/// Gives a Unity component empty virtual handlers for network connection, lobby, room, player,
/// chat, challenge and RPC callbacks, so a subclass overrides only the events it cares about and
/// the rest do nothing.
/// </summary>
public class NetworkManagerInterfaceMonoBehaviour : UnityEngine.MonoBehaviour, INetworkManagerListener, IGameEngineNetworkManagerListener
{
	public virtual void OnNetworkConnected()
	{
	}

	public virtual void OnNetworkConnectedMaster()
	{
	}

	public virtual void OnNetworkDisconnected()
	{
	}

	/// <summary>
	/// Only the disconnect cause is passed in; nothing reacts to a failed connect unless a subclass
	/// overrides this.
	/// </summary>
	public virtual void OnNetworkConnectFailed(DisconnectCause cause)
	{
	}

	public virtual void OnNetworkLobbyJoined(string name)
	{
	}

	public virtual void OnNetworkLobbyStatisticsUpdated()
	{
	}

	public virtual void OnNetworkRoomJoinRandomFailed(int errorCode)
	{
	}

	public virtual void OnNetworkRoomJoinFailed(int errorCode)
	{
	}

	public virtual void OnNetworkRoomJoined()
	{
	}

	public virtual void OnNetworkPlayerJoined(NetworkPlayer player)
	{
	}

	public virtual void OnNetworkPlayerDisconnected(NetworkPlayer player)
	{
	}

	public virtual void OnChatGetMessages(string channelName, string[] senders, object[] messages)
	{
	}

	public virtual void OnChatPrivateMessage(string sender, string message, System.Collections.Generic.Dictionary<string, object> messageData)
	{
	}

	public virtual void OnChatConnected()
	{
	}

	public virtual void OnChatOnlineStatusChanged(GameEngineChatFriend friend)
	{
	}

	public virtual void OnChallengeRequestReceived()
	{
	}

	public virtual void OnNetworkRPC(string message, object param)
	{
	}
}
