// Stand-in for PUN 1.x's NetworkingPeer (the client side of the relay): not Photon's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using ExitGames.Client.Photon;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>The client's link to the relay, its room state, and the dispatch of callbacks and RPCs on the engine's frame.</summary>
public class NetworkingPeer {
	PhotonLink link;
	bool closing;
	readonly Queue<JObject> incoming = new Queue<JObject>();
	internal ClientState State = ClientState.PeerCreated;
	ClientState stateBeforeJoin;
	internal string version;
	internal bool insideLobby;
	internal TypedLobby lobby = TypedLobby.Default;
	internal List<TypedLobbyInfo> lobbyStatistics = new List<TypedLobbyInfo>();
	internal Room room;
	internal readonly PhotonPlayer local = new PhotonPlayer(true, -1, "");
	internal readonly SortedDictionary<int, PhotonPlayer> players = new SortedDictionary<int, PhotonPlayer>();
	internal readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
	readonly Dictionary<int, List<GameObject>> instantiated = new Dictionary<int, List<GameObject>>();
	int lastViewNumber;
	int generation;
	static readonly Dictionary<string, MethodInfo[]> methodCache = new Dictionary<string, MethodInfo[]>();

	/// <summary>The region connected to: the preferred one when the settings name a cloud region, else none.</summary>
	public CloudRegionCode CloudRegion { get; internal set; }

	internal bool Connected { get { return State >= ClientState.ConnectedToMaster && State <= ClientState.Leaving; } }
	internal bool InRoom { get { return State == ClientState.Joined && room != null; } }

	public NetworkingPeer() { EngineLoop.Resetting += Drop; }

	// EngineLoop.Reset (tests): the link and the room state are dropped without callbacks; a link still opening is let go.
	void Drop() {
		generation++;
		if (link != null) link.Close();
		link = null;
		lock (incoming) incoming.Clear();
		instantiated.Clear();
		views.Clear();
		ClearRoom();
		insideLobby = false;
		State = ClientState.PeerCreated;
	}

	internal bool Connect(string gameVersion) {
		if (State != ClientState.PeerCreated && State != ClientState.Disconnected) {
			Debug.LogWarning("ConnectUsingSettings() failed: the client is already connected or connecting (" + State + ").");
			return false;
		}
		version = gameVersion;
		closing = false;
		State = ClientState.Connecting;
		int gen = generation;
		// Unlike PUN, which connects to Photon's servers, this opens a single TCP link with
		// PhotonLink.Open on a background thread and queues every message it receives.
		new Thread(() => {
			PhotonLink l = PhotonLink.Open();
			if (gen != generation) { if (l != null) l.Close(); return; }
			if (l == null) { Enqueue(new JObject { ["op"] = closing ? "closed" : "failed" }); return; }
			link = l;
			if (closing) l.Close();
			else Enqueue(new JObject { ["op"] = "tcp" });
			l.Send(new JObject { ["op"] = "hello", ["version"] = version, ["nick"] = local.NickName });
			JObject m;
			while ((m = l.Receive()) != null && gen == generation) Enqueue(m);
			if (gen == generation) Enqueue(new JObject { ["op"] = "closed" });
		}) { IsBackground = true, Name = "PhotonClient" }.Start();
		return true;
	}

	internal void Disconnect() {
		if (State == ClientState.PeerCreated || State == ClientState.Disconnected || State == ClientState.Disconnecting) return;
		closing = true;
		State = ClientState.Disconnecting;
		if (link != null) link.Close();
	}

	internal bool Send(JObject m, bool needsRoom = false) {
		if (link == null || !Connected || (needsRoom && !InRoom)) {
			Debug.LogError("Photon operation '" + m["op"] + "' not sent: the client is " + (link == null || !Connected ? "not connected" : "not in a room") + " (" + State + ").");
			return false;
		}
		m["nick"] = local.NickName;
		link.Send(m);
		return true;
	}

	internal bool SendRoomOperation(JObject m) {
		if (InRoom || State == ClientState.Joining) { Debug.LogError("Photon " + m["op"] + " failed: the client is in a room or joining one (" + State + ")."); return false; }
		if (!Send(m)) return false;
		if (State != ClientState.Joining) stateBeforeJoin = State;
		State = ClientState.Joining;
		return true;
	}

	internal bool JoinLobby(TypedLobby typedLobby) {
		if (InRoom) { Debug.LogError("JoinLobby failed: the client is in a room."); return false; }
		lobby = typedLobby ?? TypedLobby.Default;
		return Send(new JObject { ["op"] = "joinLobby", ["lobby"] = Lobby(lobby) });
	}

	static JObject Lobby(TypedLobby l) {
		l = l ?? PhotonNetwork.lobby ?? TypedLobby.Default;
		return new JObject { ["name"] = l.Name ?? "", ["type"] = (int)l.Type };
	}

	internal bool RoomOp(string op, string name, RoomOptions options, TypedLobby typedLobby) {
		options = options ?? new RoomOptions();
		JObject m = new JObject { ["op"] = op, ["name"] = name, ["lobby"] = Lobby(typedLobby), ["me"] = PhotonCodec.Encode(local.CustomProperties) };
		m["options"] = new JObject {
			["max"] = (int)options.MaxPlayers, ["open"] = options.IsOpen, ["visible"] = options.IsVisible,
			["props"] = PhotonCodec.Encode(options.CustomRoomProperties),
			["lobbyProps"] = options.CustomRoomPropertiesForLobby == null ? JValue.CreateNull() : new JArray(options.CustomRoomPropertiesForLobby),
		};
		return SendRoomOperation(m);
	}

	internal bool JoinRandom(Hashtable expected, byte maxPlayers, MatchmakingMode mode, TypedLobby typedLobby, string sql) {
		return SendRoomOperation(new JObject {
			["op"] = "joinRandom", ["expected"] = PhotonCodec.Encode(expected), ["max"] = (int)maxPlayers, ["mode"] = (int)mode,
			["lobby"] = Lobby(typedLobby), ["sql"] = sql, ["me"] = PhotonCodec.Encode(local.CustomProperties),
		});
	}

	internal bool LeaveRoom() {
		if (!Send(new JObject { ["op"] = "leave" }, true)) return false;
		State = ClientState.Leaving;
		return true;
	}

	internal void SetProperties(PhotonPlayer player, Room r, Hashtable changes) {
		Merge(player != null ? player.CustomProperties : r.CustomProperties, changes);
		if (!InRoom || (r != null && r != room)) return;
		JObject m = new JObject { ["op"] = "props", ["actor"] = player != null ? player.ID : 0, ["props"] = PhotonCodec.Encode(changes) };
		if (r != null) { m["open"] = r.IsOpen; m["visible"] = r.IsVisible; }
		Send(m, true);
	}

	static void Merge(Hashtable into, Hashtable changes) {
		if (changes == null) return;
		foreach (var kv in changes) { if (kv.Value == null) into.Remove(kv.Key); else into[kv.Key] = kv.Value; }
	}

	internal PhotonPlayer Player(int id) {
		if (id == local.ID && InRoom) return local;
		PhotonPlayer p;
		return players.TryGetValue(id, out p) ? p : null;
	}

	// Incoming messages: queued by the socket thread, handled on the engine's frame while the queue runs.

	void Enqueue(JObject m) {
		lock (incoming) incoming.Enqueue(m);
		EngineLoop.Post(Dispatch);
	}

	internal void Dispatch() {
		while (PhotonNetwork.isMessageQueueRunning) {
			JObject m;
			lock (incoming) {
				if (incoming.Count == 0) return;
				m = incoming.Dequeue();
			}
			try { Handle(m); }
			catch (Exception e) { Debug.LogError("Photon: handling '" + m["op"] + "' failed: " + e); }
		}
	}

	void Handle(JObject m) {
		if (State == ClientState.Disconnecting && (string)m["op"] != "closed") return;
		switch ((string)m["op"]) {
			case "tcp":
				SendCallback("OnConnectedToPhoton");
				break;
			case "failed":
				State = ClientState.Disconnected;
				SendCallback("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
				break;
			case "closed":
				bool wanted = closing;
				link = null;
				ClearRoom();
				insideLobby = false;
				State = ClientState.Disconnected;
				if (!wanted) SendCallback("OnConnectionFail", DisconnectCause.DisconnectByServer);
				SendCallback("OnDisconnectedFromPhoton");
				break;
			case "welcome":
				State = ClientState.ConnectedToMaster;
				CloudRegion = PhotonNetwork.PhotonServerSettings.HostType == ServerSettings.HostingOption.PhotonCloud ? PhotonNetwork.PhotonServerSettings.PreferredRegion : CloudRegionCode.none;
				ToMaster();
				break;
			case "stats":
				if (!PhotonNetwork.PhotonServerSettings.EnableLobbyStatistics) break;
				lobbyStatistics = m["lobbies"].Select(l => new TypedLobbyInfo { Name = (string)l["name"], Type = (LobbyType)(int)l["type"], PlayerCount = (int)l["players"], RoomCount = (int)l["rooms"] }).ToList();
				SendCallback("OnLobbyStatisticsUpdate");
				break;
			case "joinedLobby":
				insideLobby = true;
				if (State == ClientState.ConnectedToMaster) State = ClientState.JoinedLobby;
				SendCallback("OnJoinedLobby");
				break;
			case "leftLobby":
				insideLobby = false;
				if (State == ClientState.JoinedLobby) State = ClientState.ConnectedToMaster;
				SendCallback("OnLeftLobby");
				break;
			case "joined":
				ClearRoom();
				insideLobby = false;
				State = ClientState.Joined;
				room = new Room((string)m["name"], (byte)(int)m["max"], (bool)m["open"], (bool)m["visible"], (Hashtable)PhotonCodec.Decode(m["props"]));
				room.masterClientId = (int)m["master"];
				local.ID = (int)m["actor"];
				lastViewNumber = 0;
				foreach (JObject p in m["players"]) if ((int)p["id"] != local.ID) AddPlayer(p);
				if ((bool)m["created"]) SendCallback("OnCreatedRoom");
				SendCallback("OnJoinedRoom");
				break;
			case "createFailed":
			case "joinFailed":
			case "randomFailed":
				State = stateBeforeJoin;
				string name = (string)m["op"] == "createFailed" ? "OnPhotonCreateRoomFailed" : (string)m["op"] == "joinFailed" ? "OnPhotonJoinRoomFailed" : "OnPhotonRandomJoinFailed";
				SendCallback(name, (object)new object[] { (short)(int)m["code"], (string)m["message"] });
				break;
			case "left":
				ClearRoom();
				State = ClientState.ConnectedToMaster;
				SendCallback("OnLeftRoom");
				ToMaster();
				break;
			case "playerJoined":
				if (InRoom) SendCallback("OnPhotonPlayerConnected", AddPlayer((JObject)m["player"]));
				break;
			case "playerLeft": {
				PhotonPlayer p = Player((int)m["id"]);
				if (p == null) break;
				players.Remove(p.ID);
				DestroyInstantiated(p.ID);
				bool switched = room.masterClientId != (int)m["master"];
				room.masterClientId = (int)m["master"];
				SendCallback("OnPhotonPlayerDisconnected", p);
				if (switched) SendCallback("OnMasterClientSwitched", Player(room.masterClientId));
				break;
			}
			case "props": {
				if (!InRoom) break;
				int actor = (int)m["actor"];
				Hashtable changes = (Hashtable)PhotonCodec.Decode(m["props"]);
				if (actor == 0) {
					Merge(room.CustomProperties, changes);
					room.SetFlags((bool)m["open"], (bool)m["visible"]);
					SendCallback("OnPhotonCustomRoomPropertiesChanged", changes);
				}
				else {
					PhotonPlayer p = Player(actor);
					if (p == null) break;
					Merge(p.CustomProperties, changes);
					SendCallback("OnPhotonPlayerPropertiesChanged", (object)new object[] { p, changes });
				}
				break;
			}
			case "rpc":
				if (InRoom) ExecuteRpc((int)m["view"], (string)m["method"], PhotonCodec.DecodeArgs(m["args"]), Player((int)m["sender"]), (uint)m["ts"]);
				break;
			case "inst": {
				PhotonPlayer owner = InRoom ? Player((int)m["sender"]) : null;
				if (owner == null) break;
				JArray pos = (JArray)m["pos"], rot = (JArray)m["rot"];
				Spawn((string)m["prefab"], new Vector3((float)pos[0], (float)pos[1], (float)pos[2]), new Quaternion((float)rot[0], (float)rot[1], (float)rot[2], (float)rot[3]),
					m["views"].ToObject<int[]>(), PhotonCodec.DecodeArgs(m["data"]), owner, (uint)m["ts"]);
				break;
			}
		}
	}

	void ToMaster() {
		if (PhotonNetwork.autoJoinLobby) JoinLobby(lobby);
		else SendCallback("OnConnectedToMaster");
	}

	PhotonPlayer AddPlayer(JObject p) {
		PhotonPlayer player = new PhotonPlayer(false, (int)p["id"], (string)p["nick"]);
		player.CustomProperties = (Hashtable)PhotonCodec.Decode(p["props"]) ?? new Hashtable();
		players[player.ID] = player;
		return player;
	}

	void ClearRoom() {
		foreach (int owner in instantiated.Keys.ToList()) DestroyInstantiated(owner);
		room = null;
		players.Clear();
		local.ID = -1;
	}

	void DestroyInstantiated(int owner) {
		List<GameObject> list;
		if (!instantiated.TryGetValue(owner, out list)) return;
		instantiated.Remove(owner);
		foreach (GameObject go in list) if (go) UnityEngine.Object.Destroy(go);
	}

	// Callbacks: called by method name on every live MonoBehaviour that has one (without parameters, or taking these arguments).

	internal static void SendCallback(string name, params object[] args) {
		// PhotonNetwork.SendMonoMessageTargets is not read here, so every live MonoBehaviour is
		// searched, whereas PUN 1.x limits callbacks to those target objects when the set is
		// given.
		foreach (UnityEngine.MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>()) Call(mb, name, args);
	}

	static void Call(object target, string name, object[] args) {
		for (Type t = target.GetType(); t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType) {
			MethodInfo mi = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
				.FirstOrDefault(x => x.Name == name && (x.GetParameters().Length == 0 || Fits(x.GetParameters(), args)));
			if (mi == null) continue;
			try { mi.Invoke(target, mi.GetParameters().Length == 0 ? null : args); }
			catch (TargetInvocationException e) { Debug.LogError(name + " on " + target.GetType().Name + " threw: " + e.InnerException); }
			return;
		}
	}

	static bool Fits(ParameterInfo[] ps, object[] args) {
		if (ps.Length != args.Length) return false;
		for (int i = 0; i < ps.Length; i++) {
			Type pt = ps[i].ParameterType;
			if (args[i] == null ? pt.IsValueType && Nullable.GetUnderlyingType(pt) == null : !pt.IsInstanceOfType(args[i])) return false;
		}
		return true;
	}

	// RPCs and network instantiation.

	internal void Rpc(PhotonView view, string method, PhotonTargets target, object[] args) {
		if (!InRoom) { Debug.LogError("RPC " + method + " not sent: not in a room."); return; }
		JObject m = new JObject { ["op"] = "rpc", ["view"] = view.viewID, ["method"] = method, ["target"] = target.ToString(), ["args"] = PhotonCodec.EncodeArgs(args) };
		Send(m, true);
		if (target == PhotonTargets.All || target == PhotonTargets.AllBuffered) ExecuteRpc(view.viewID, method, args ?? new object[0], local, (uint)Environment.TickCount);
	}

	internal void ExecuteRpc(int viewId, string method, object[] args, PhotonPlayer sender, uint timestamp) {
		PhotonView view;
		if (!views.TryGetValue(viewId, out view) || view == null) {
			Debug.LogWarning("Received RPC \"" + method + "\" for view ID " + viewId + " but this PhotonView does not exist.");
			return;
		}
		args = args ?? new object[0];
		object[] withInfo = args.Concat(new object[] { new PhotonMessageInfo(sender, timestamp, view) }).ToArray();
		bool found = false;
		foreach (UnityEngine.MonoBehaviour mb in view.GetComponents<UnityEngine.MonoBehaviour>()) {
			string key = mb.GetType().FullName + "." + method;
			MethodInfo[] candidates;
			lock (methodCache) {
				if (!methodCache.TryGetValue(key, out candidates))
					methodCache[key] = candidates = mb.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
						.Where(x => x.Name == method && x.IsDefined(typeof(PunRPC), true)).ToArray();
			}
			foreach (MethodInfo mi in candidates) {
				ParameterInfo[] ps = mi.GetParameters();
				object[] pass = Fits(ps, args) ? args : Fits(ps, withInfo) ? withInfo : null;
				if (pass == null) continue;
				found = true;
				try { mi.Invoke(mb, pass); }
				catch (TargetInvocationException e) { Debug.LogError("RPC " + method + " on " + mb.GetType().Name + " threw: " + e.InnerException); }
				break;
			}
		}
		if (!found) Debug.LogError("PhotonView with ID " + viewId + " has no [PunRPC] method \"" + method + "\" taking " + args.Length + " argument(s).");
	}

	internal GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data) {
		if (!InRoom) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room."); return null; }
		GameObject prefab = Resources.Load(prefabName, typeof(GameObject)) as GameObject;
		if (prefab == null) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder."); return null; }
		int[] ids = new int[prefab.GetComponentsInChildren<PhotonView>(true).Length];
		for (int i = 0; i < ids.Length; i++) ids[i] = local.ID * 1000 + (++lastViewNumber);
		uint now = (uint)Environment.TickCount;
		Send(new JObject {
			["op"] = "inst", ["prefab"] = prefabName, ["pos"] = new JArray(position.x, position.y, position.z), ["rot"] = new JArray(rotation.x, rotation.y, rotation.z, rotation.w),
			["group"] = group, ["views"] = new JArray(ids), ["data"] = data == null ? JValue.CreateNull() : PhotonCodec.EncodeArgs(data),
		}, true);
		return Spawn(prefabName, position, rotation, ids, data, local, now);
	}

	GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, int[] ids, object[] data, PhotonPlayer owner, uint timestamp) {
		GameObject prefab = Resources.Load(prefabName, typeof(GameObject)) as GameObject;
		if (prefab == null) { Debug.LogError("Photon: prefab " + prefabName + " not found for a network instantiation."); return null; }
		// The copy's views carry their ids and owner already while its components wake up.
		PhotonView[] templates = prefab.GetComponentsInChildren<PhotonView>(true);
		for (int i = 0; i < templates.Length && i < ids.Length; i++) templates[i].SetUp(ids[i], owner.ID, data, false);
		GameObject go = UnityEngine.Object.Instantiate(prefab, position, rotation);
		foreach (PhotonView t in templates) t.SetUp(0, 0, null, false);
		PhotonView[] made = go.GetComponentsInChildren<PhotonView>(true);
		for (int i = 0; i < made.Length && i < ids.Length; i++) made[i].SetUp(ids[i], owner.ID, data, true);
		List<GameObject> list;
		if (!instantiated.TryGetValue(owner.ID, out list)) instantiated[owner.ID] = list = new List<GameObject>();
		list.Add(go);
		PhotonMessageInfo info = new PhotonMessageInfo(owner, timestamp, made.Length > 0 ? made[0] : null);
		foreach (UnityEngine.MonoBehaviour mb in go.GetComponents<UnityEngine.MonoBehaviour>()) Call(mb, "OnPhotonInstantiate", new object[] { info });
		return go;
	}

	internal void RemoveRPCs(PhotonPlayer player) {
		if (!player.IsLocal && !PhotonNetwork.isMasterClient) { Debug.LogError("RemoveRPCs: only the master client may remove another player's RPCs."); return; }
		Send(new JObject { ["op"] = "removeRpcs", ["actor"] = player.ID }, true);
	}
}
