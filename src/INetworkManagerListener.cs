/*
 * Lists the callbacks a network manager makes to its listener, and an implementer must provide
 * every one. They cover connecting to the network and the master, lobby joins and statistics, room
 * joins and failures, players arriving and leaving, chat messages and friend status, challenge
 * requests and RPC messages.
 */
using System.Collections.Generic;

/// <summary>
/// Told by the network manager of every network, lobby, room, player, chat and RPC event.
/// </summary>
public interface INetworkManagerListener
{
    void OnNetworkConnected();
    void OnNetworkConnectedMaster();
    void OnNetworkDisconnected();
    void OnNetworkConnectFailed(DisconnectCause cause);
    void OnNetworkLobbyJoined(string name);
    void OnNetworkLobbyStatisticsUpdated();
    void OnNetworkRoomJoinRandomFailed(int errorCode);
    void OnNetworkRoomJoinFailed(int errorCode);
    void OnNetworkRoomJoined();
    void OnNetworkPlayerJoined(NetworkPlayer player);
    void OnNetworkPlayerDisconnected(NetworkPlayer player);
    void OnChatGetMessages(string channelName, string[] senders, object[] messages);
    void OnChatPrivateMessage(string sender, string message, Dictionary<string, object> messageData);
    void OnChatConnected();
    void OnChatOnlineStatusChanged(GameEngineChatFriend friend);
    void OnChallengeRequestReceived();
    void OnNetworkRPC(string message, object param);
}
