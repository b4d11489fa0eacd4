// Stand-in for the Photon cloud (master, game and chat servers): not Photon's code. A small TCP relay on PHOTON_SERVER.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace ExitGames.Client.Photon {
	/// <summary>Lobbies, rooms, RPC and instantiate routing with the room cache, lobby statistics, and chat.</summary>
	internal class PhotonRelay {
		class Peer {
			public PhotonLink link;
			public string version, nick = "", lobby;	// lobby: key of the joined lobby, or null
			public Hashtable props = new Hashtable();
			public Room room;
			public int actor;
			public string chatUser;
			public int chatStatus = Chat.ChatUserStatus.Online;
			public object chatMessage;
			public HashSet<string> friends = new HashSet<string>();
		}

		class Room {
			public string name, lobby;
			public int max, nextActor = 1, master;
			public bool open = true, visible = true;
			public Hashtable props = new Hashtable();
			public string[] lobbyProps;
			public List<Peer> players = new List<Peer>();
			public List<JObject> cache = new List<JObject>();	// buffered RPCs and instantiations, for late joiners
		}

		static PhotonRelay running;
		readonly object gate = new object();
		readonly List<Peer> peers = new List<Peer>();
		readonly List<Room> rooms = new List<Room>();	// in creation order
		readonly Random random = new Random();
		int roomSerial;

		/// <summary>Starts the relay in this process on PHOTON_SERVER; false when the address is taken.</summary>
		public static bool TryStart() {
			lock (typeof(PhotonRelay)) {
				if (running != null) return true;
				string host; int port;
				PhotonLink.ServerAddress(out host, out port);
				IPAddress ip;
				if (!IPAddress.TryParse(host, out ip)) ip = Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork);
				TcpListener listener = new TcpListener(ip, port);
				try { listener.Start(); }
				catch (SocketException) { return false; }
				running = new PhotonRelay();
				new Thread(() => running.Accept(listener)) { IsBackground = true, Name = "PhotonRelay" }.Start();
				UnityEngine.Debug.Log("Photon relay listening on " + host + ":" + port);
				return true;
			}
		}

		void Accept(TcpListener listener) {
			while (true) {
				PhotonLink link = new PhotonLink(listener.AcceptTcpClient());
				Peer p = new Peer { link = link };
				lock (gate) peers.Add(p);
				new Thread(() => Serve(p)) { IsBackground = true, Name = "PhotonRelayPeer" }.Start();
			}
		}

		void Serve(Peer p) {
			JObject m;
			while ((m = p.link.Receive()) != null) {
				lock (gate) {
					try { Handle(p, m); }
					catch (Exception e) { UnityEngine.Debug.LogError("Photon relay: " + e.Message); }
				}
			}
			lock (gate) {
				peers.Remove(p);
				LeaveRoom(p, false);
				if (p.chatUser != null && !peers.Any(o => o.chatUser == p.chatUser)) { p.chatStatus = Chat.ChatUserStatus.Offline; TellWatchers(p, true); }
				SendStats();
			}
		}

		static JObject Msg(string op) { return new JObject { ["op"] = op }; }
		static string LobbyKey(string version, JToken lobby) {
			return version + "|" + (lobby == null || lobby.Type == JTokenType.Null ? "0|" : (int)lobby["type"] + "|" + (string)lobby["name"]);
		}
		static JObject PlayerInfo(Peer p) { return new JObject { ["id"] = p.actor, ["nick"] = p.nick, ["props"] = PhotonCodec.Encode(p.props) }; }
		void SendRoom(Room r, JObject m, Peer except) { foreach (Peer o in r.players) if (o != except) o.link.Send(m); }

		void Handle(Peer p, JObject m) {
			string op = (string)m["op"];
			if (m["nick"] != null) p.nick = (string)m["nick"];
			if (m["me"] != null) p.props = (Hashtable)PhotonCodec.Decode(m["me"]);
			switch (op) {
				case "hello":
					// No application id is checked, so peers are kept apart only by this version
					// string, whereas the Photon cloud also separates clients by their app id.
					p.version = (string)m["version"];
					p.link.Send(Msg("welcome"));
					SendStats();
					break;
				case "joinLobby":
					p.lobby = LobbyKey(p.version, m["lobby"]);
					p.link.Send(Msg("joinedLobby"));
					SendStats();
					break;
				case "leaveLobby":
					p.lobby = null;
					p.link.Send(Msg("leftLobby"));
					SendStats();
					break;
				case "create":
				case "joinOrCreate":
				case "join": {
					string name = (string)m["name"];
					if (string.IsNullOrEmpty(name) && op == "create") name = "room" + (++roomSerial) + "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
					Room r = rooms.FirstOrDefault(x => x.name == name && x.lobby.StartsWith(p.version + "|"));
					if (op == "create" && r != null) { Fail(p, "createFailed", ErrorCode.GameIdAlreadyExists, "A game with this name exists already."); break; }
					if (op == "join" && r == null) { Fail(p, "joinFailed", ErrorCode.GameDoesNotExist, "Game does not exist."); break; }
					bool created = false;
					if (r == null) {
						JObject o = (JObject)m["options"];
						r = new Room {
							name = name, lobby = LobbyKey(p.version, m["lobby"]), max = (int)o["max"], open = (bool)o["open"], visible = (bool)o["visible"],
							props = (Hashtable)PhotonCodec.Decode(o["props"]) ?? new Hashtable(),
							lobbyProps = o["lobbyProps"].Type == JTokenType.Null ? null : o["lobbyProps"].ToObject<string[]>(),
						};
						rooms.Add(r);
						created = true;
					}
					else if (!r.open) { Fail(p, "joinFailed", ErrorCode.GameClosed, "Game closed."); break; }
					else if (r.max > 0 && r.players.Count >= r.max) { Fail(p, "joinFailed", ErrorCode.GameFull, "Game full."); break; }
					Join(p, r, created);
					break;
				}
				case "joinRandom": {
					string lobby = LobbyKey(p.version, m["lobby"]);
					Hashtable expected = (Hashtable)PhotonCodec.Decode(m["expected"]);
					int expectedMax = (int)m["max"];
					string sql = (string)m["sql"];
					List<Room> found = new List<Room>();
					try {
						foreach (Room r in rooms) {
							if (r.lobby != lobby || !r.open || !r.visible || (r.max > 0 && r.players.Count >= r.max)) continue;
							if (expectedMax > 0 && r.max != expectedMax) continue;
							if (expected != null && expected.Any(kv => !Equals(r.props[kv.Key], kv.Value))) continue;
							if (!string.IsNullOrEmpty(sql) && lobby.Split('|')[1] == ((int)LobbyType.SqlLobby).ToString()) {
								Hashtable listed = new Hashtable();
								if (r.lobbyProps != null) foreach (string k in r.lobbyProps) if (r.props.ContainsKey(k)) listed[k] = r.props[k];
								if (!PhotonSqlFilter.Matches(sql, listed)) continue;
							}
							found.Add(r);
						}
					}
					catch (FormatException e) { Fail(p, "randomFailed", ErrorCode.InvalidOperation, "SQL filter '" + sql + "': " + e.Message); break; }
					if (found.Count == 0) { Fail(p, "randomFailed", ErrorCode.NoRandomMatchFound, "No match found"); break; }
					Join(p, (MatchmakingMode)(int)m["mode"] == MatchmakingMode.RandomMatching ? found[random.Next(found.Count)] : found[0], false);
					break;
				}
				case "leave":
					LeaveRoom(p, true);
					SendStats();
					break;
				case "rpc":
				case "inst": {
					Room r = p.room;
					if (r == null) break;
					m["sender"] = p.actor;
					m["ts"] = (uint)Environment.TickCount;
					string target = op == "inst" ? "OthersBuffered" : (string)m["target"];
					if (target == "MasterClient") { foreach (Peer o in r.players) if (o.actor == r.master) o.link.Send(m); }
					else SendRoom(r, m, target.EndsWith("ViaServer") ? null : p);
					if (target.Contains("Buffered")) r.cache.Add(m);
					break;
				}
				case "removeRpcs":
					if (p.room != null) p.room.cache.RemoveAll(c => (string)c["op"] == "rpc" && (int)c["sender"] == (int)m["actor"]);
					break;
				case "props": {
					Room r = p.room;
					if (r == null) break;
					int actor = (int)m["actor"];
					Hashtable changes = (Hashtable)PhotonCodec.Decode(m["props"]);
					Hashtable into = actor == 0 ? r.props : r.players.Where(o => o.actor == actor).Select(o => o.props).FirstOrDefault();
					if (into == null) break;
					foreach (var kv in changes) { if (kv.Value == null) into.Remove(kv.Key); else into[kv.Key] = kv.Value; }
					if (actor == 0 && m["open"] != null) r.open = (bool)m["open"];
					if (actor == 0 && m["visible"] != null) r.visible = (bool)m["visible"];
					SendRoom(r, m, null);
					break;
				}
				case "chat":
					p.chatUser = (string)m["user"];
					p.chatStatus = Chat.ChatUserStatus.Online;
					p.link.Send(Msg("chatOk"));
					TellWatchers(p, false);
					break;
				case "status":
					p.chatStatus = (int)m["status"];
					if (m["skip"] == null) p.chatMessage = PhotonCodec.Decode(m["message"]);
					TellWatchers(p, m["skip"] == null);
					break;
				case "friends":
					foreach (string f in m["remove"] ?? new JArray()) p.friends.Remove(f);
					foreach (string f in m["add"] ?? new JArray()) {
						if (!p.friends.Add(f)) continue;
						Peer friend = peers.FirstOrDefault(o => o.chatUser == f);
						if (friend != null && friend.chatStatus > Chat.ChatUserStatus.Invisible) p.link.Send(Status(friend, true));
					}
					break;
				case "pm": {
					string to = (string)m["to"];
					JObject pm = Msg("pm");
					pm["from"] = p.chatUser;
					pm["message"] = m["message"];
					pm["channel"] = p.chatUser + ":" + to;
					foreach (Peer o in peers) if (o.chatUser == to && o != p) o.link.Send(pm);
					p.link.Send(pm);
					break;
				}
			}
		}

		static void Fail(Peer p, string op, int code, string message) {
			JObject m = Msg(op);
			m["code"] = code;
			m["message"] = message;
			p.link.Send(m);
		}

		void Join(Peer p, Room r, bool created) {
			p.lobby = null;
			p.actor = r.nextActor++;
			p.room = r;
			r.players.Add(p);
			if (r.players.Count == 1) r.master = p.actor;
			JObject j = Msg("joined");
			j["created"] = created;
			j["name"] = r.name;
			j["max"] = r.max;
			j["open"] = r.open;
			j["visible"] = r.visible;
			j["props"] = PhotonCodec.Encode(r.props);
			j["actor"] = p.actor;
			j["master"] = r.master;
			j["players"] = new JArray(r.players.Select(PlayerInfo));
			p.link.Send(j);
			JObject e = Msg("playerJoined");
			e["player"] = PlayerInfo(p);
			SendRoom(r, e, p);
			foreach (JObject c in r.cache) p.link.Send(c);
			SendStats();
		}

		void LeaveRoom(Peer p, bool answer) {
			Room r = p.room;
			if (r != null) {
				r.players.Remove(p);
				p.room = null;
				// The leaver's cached events are always removed. The cache-cleanup option of
				// RoomOptions is never sent or read, while Photon keeps those events for a room
				// created with that option turned off.
				r.cache.RemoveAll(c => (int)c["sender"] == p.actor);
				if (r.players.Count == 0) rooms.Remove(r);
				else {
					if (r.master == p.actor) r.master = r.players[0].actor;
					JObject e = Msg("playerLeft");
					e["id"] = p.actor;
					e["master"] = r.master;
					SendRoom(r, e, null);
				}
			}
			if (answer) p.link.Send(Msg("left"));
		}

		/// <summary>Lobby statistics to everyone on the master server (connected, not in a room), per game version.</summary>
		void SendStats() {
			foreach (Peer to in peers) {
				if (to.version == null || to.room != null) continue;
				string prefix = to.version + "|";
				Dictionary<string, int[]> counts = new Dictionary<string, int[]>();
				Func<string, int[]> at = k => { int[] c; if (!counts.TryGetValue(k, out c)) counts[k] = c = new int[2]; return c; };
				foreach (Peer o in peers) if (o.lobby != null && o.lobby.StartsWith(prefix)) at(o.lobby)[0]++;
				foreach (Room r in rooms) if (r.lobby.StartsWith(prefix)) { int[] c = at(r.lobby); c[0] += r.players.Count; c[1]++; }
				JArray list = new JArray();
				foreach (var kv in counts) {
					string[] parts = kv.Key.Split(new[] { '|' }, 3);
					list.Add(new JObject { ["type"] = int.Parse(parts[1]), ["name"] = parts[2], ["players"] = kv.Value[0], ["rooms"] = kv.Value[1] });
				}
				JObject m = Msg("stats");
				m["lobbies"] = list;
				to.link.Send(m);
			}
		}

		static JObject Status(Peer p, bool gotMessage) {
			JObject m = Msg("status");
			m["user"] = p.chatUser;
			m["status"] = p.chatStatus == Chat.ChatUserStatus.Invisible ? Chat.ChatUserStatus.Offline : p.chatStatus;	// invisible shows as offline
			m["gotMessage"] = gotMessage;
			m["message"] = PhotonCodec.Encode(p.chatMessage);
			return m;
		}

		void TellWatchers(Peer p, bool gotMessage) {
			JObject m = Status(p, gotMessage);
			foreach (Peer o in peers) if (o.chatUser != null && o.friends.Contains(p.chatUser)) o.link.Send(m);
		}
	}
}
