using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

public class NetworkTests : EngineTest
{
	Probe probe;

	public override void Dispose()
	{
		// Photon's client is static: it ends disconnected, not halfway, for the next test
		if (probe != null && NetworkManager.Instance.IsConnected())
		{
			NetworkManager.Instance.Disconnect();
			StepUntil(() => probe.disconnected);
		}
		base.Dispose();
	}

	static void StepUntil(Func<bool> done)
	{
		for (int i = 0; i < 3000 && !done(); i++)
		{
			EngineLoop.Step(1f / 60f);
			Thread.Sleep(2);
		}
		Assert.True(done(), "timed out");
	}

	public class Probe : NetworkManagerInterfaceMonoBehaviour
	{
		[NonSerialized] public bool connected, connectedMaster, disconnected;
		[NonSerialized] public string lobby;
		[NonSerialized] public int randomJoinFailures;

		public override void OnNetworkConnected() { connected = true; }
		public override void OnNetworkConnectedMaster() { connectedMaster = true; }
		public override void OnNetworkDisconnected() { disconnected = true; }
		public override void OnNetworkLobbyJoined(string name) { lobby = name; }
		public override void OnNetworkRoomJoinRandomFailed(int errorCode) { randomJoinFailures++; }
	}

	void LogInAndConnect()
	{
		probe = new GameObject("Probe").AddComponent<Probe>();
		NetworkManager.Instance.AddListener(probe);
		PlayerAccount.Instance.Login();
		// The login itself connects Photon and the chat (NetworkManager.PlayerAccountChanged)
		StepUntil(() => probe.connectedMaster);
	}

	[Fact]
	public void ListenerHearsTheConnectOnLoginAndTheLobbyJoined()
	{
		LogInAndConnect();
		Assert.True(probe.connected);
		Assert.True(NetworkManager.Instance.IsConnectedAndReady());

		NetworkManager.Instance.JoinLobby("event_1vs1", LobbyType.SqlLobby);
		StepUntil(() => probe.lobby != null);
		Assert.Equal("event_1vs1", probe.lobby);
	}

	[Fact]
	public void MenuMatchWidensTheRankWindowOnEachMissThenOpensARoomWithItsRank()
	{
		LogInAndConnect();
		EventDefinition eventDefinition = ScriptableObject.CreateInstance<EventDefinition>();
		eventDefinition.eventID = "event_1vs1";
		PlayerProfile.Instance.selectedEventDefinition = eventDefinition;

		// The menu's own failure handler drives the search (an inactive object: no menu Awake)
		GameObject menuObject = new GameObject("MenuMatch");
		menuObject.SetActive(false);
		MenuMatch menuMatch = menuObject.AddComponent<MenuMatch>();
		NetworkManager.Instance.AddListener(menuMatch);

		NetworkManager.Instance.Match(0);
		StepUntil(() => PhotonNetwork.room != null);

		// Windows 0, then per round the closest (5) and a wider one (5, 10, 15...), until the
		// window covers the whole rank scale on both sides
		int rank = PlayerAccount.Instance.userProfile.rank;
		int maxRank = PlayerProfile.Instance.rankDefinition.maxRank;
		int lastWindow = 5;
		while (rank - lastWindow > 0 || rank + lastWindow <= maxRank) lastWindow += 5;
		Assert.Equal(lastWindow, menuMatch.rankRange);
		Assert.Equal(2 * lastWindow / 5, probe.randomJoinFailures);
		Assert.Equal(rank, PhotonNetwork.room.CustomProperties["C0"]);
		Assert.Equal(2, PhotonNetwork.room.MaxPlayers);
		Assert.NotNull(NetworkManager.Instance.localPlayer);
		Assert.Equal(PlayerAccount.Instance.userProfile.userPlayerAccountID, NetworkManager.Instance.localPlayer.playFabId);
		Assert.False(NetworkManager.Instance.IsMultiPlayer());

		// A connect event for a player the room's list already holds adds no one.
		NetworkManager.Instance.OnPhotonPlayerConnected(PhotonNetwork.player);
		Assert.Equal(1, NetworkManager.Instance.CountPlayers());
	}
}
