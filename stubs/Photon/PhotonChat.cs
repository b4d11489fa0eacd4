// Stand-in for Photon Chat's client (ExitGames.Client.Photon.Chat): not Photon's code. Runs over the same relay as PUN.
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace ExitGames.Client.Photon.Chat {
	public enum ChatState { Uninitialized, ConnectingToFrontEnd, ConnectedToFrontEnd, Disconnecting, Disconnected }

	/// <summary>The status values friends see (a game may use its own above 6).</summary>
	public static class ChatUserStatus {
		public const int Offline = 0;
		public const int Invisible = 1;
		public const int Online = 2;
		public const int Away = 3;
		public const int DND = 4;
		public const int LFG = 5;
		public const int Playing = 6;
	}

	public interface IChatClientListener {
		void DebugReturn(DebugLevel level, string message);
		void OnDisconnected();
		void OnConnected();
		void OnChatStateChange(ChatState state);
		void OnGetMessages(string channelName, string[] senders, object[] messages);
		void OnPrivateMessage(string sender, object message, string channelName);
		void OnSubscribed(string[] channels, bool[] results);
		void OnUnsubscribed(string[] channels);
		void OnStatusUpdate(string user, int status, bool gotMessage, object message);
	}

	/// <summary>A chat connection; its callbacks are delivered by Service(), which the game calls each frame.</summary>
	public class ChatClient {
		readonly IChatClientListener listener;
		readonly Queue<JObject> incoming = new Queue<JObject>();
		PhotonLink link;
		bool closing;

		public ChatState State { get; private set; }
		public AuthenticationValues AuthValues { get; set; }
		public string UserId { get { return AuthValues != null ? AuthValues.UserId : null; } }
		public string AppId { get; private set; }
		public string AppVersion { get; private set; }
		public bool CanChat { get { return State == ChatState.ConnectedToFrontEnd; } }

		/// <summary>
		/// The protocol argument is ignored in this stub; in Photon Chat it selects the transport
		/// the client connects over.
		/// </summary>
		public ChatClient(IChatClientListener listener, ConnectionProtocol protocol = ConnectionProtocol.Udp) { this.listener = listener; State = ChatState.Uninitialized; }

		/// <summary>Connects as authValues.UserId (starting the relay in this process when nothing listens at PHOTON_SERVER).</summary>
		public bool Connect(string appId, string appVersion, AuthenticationValues authValues) {
			if (State != ChatState.Uninitialized && State != ChatState.Disconnected) { listener.DebugReturn(DebugLevel.WARNING, "Connect: already connected or connecting."); return false; }
			AppId = appId; AppVersion = appVersion; AuthValues = authValues;
			closing = false;
			SetState(ChatState.ConnectingToFrontEnd);
			string user = UserId;
			new Thread(() => {
				PhotonLink l = PhotonLink.Open();
				if (l == null) { Enqueue(new JObject { ["op"] = "closed" }); return; }
				link = l;
				if (closing) l.Close();
				l.Send(new JObject { ["op"] = "chat", ["user"] = user });
				JObject m;
				while ((m = l.Receive()) != null) Enqueue(m);
				Enqueue(new JObject { ["op"] = "closed" });
			}) { IsBackground = true, Name = "PhotonChat" }.Start();
			return true;
		}

		public void Disconnect() {
			if (State != ChatState.ConnectingToFrontEnd && State != ChatState.ConnectedToFrontEnd) return;
			closing = true;
			SetState(ChatState.Disconnecting);
			if (link != null) link.Close();
		}

		/// <summary>Delivers the chat callbacks received since the last call.</summary>
		public void Service() {
			while (true) {
				JObject m;
				lock (incoming) { if (incoming.Count == 0) return; m = incoming.Dequeue(); }
				// Only these ops are handled here, so OnGetMessages, OnSubscribed and
				// OnUnsubscribed are never called in this stub, whereas Photon Chat raises them
				// when channels are subscribed and messages arrive.
				switch ((string)m["op"]) {
					case "state":
						listener.OnChatStateChange((ChatState)(int)m["state"]);
						break;
					case "chatOk":
						if (closing) break;
						State = ChatState.ConnectedToFrontEnd;
						listener.OnChatStateChange(State);
						listener.OnConnected();
						break;
					case "closed":
						link = null;
						State = ChatState.Disconnected;
						listener.OnChatStateChange(State);
						if (!closing) listener.DebugReturn(DebugLevel.WARNING, "Chat connection lost.");
						listener.OnDisconnected();
						break;
					case "status":
						listener.OnStatusUpdate((string)m["user"], (int)m["status"], (bool)m["gotMessage"], PhotonCodec.Decode(m["message"]));
						break;
					case "pm":
						listener.OnPrivateMessage((string)m["from"], PhotonCodec.Decode(m["message"]), (string)m["channel"]);
						break;
				}
			}
		}

		void Enqueue(JObject m) { lock (incoming) incoming.Enqueue(m); }
		void SetState(ChatState s) { State = s; Enqueue(new JObject { ["op"] = "state", ["state"] = (int)s }); }

		bool Send(string what, JObject m) {
			if (!CanChat) { listener.DebugReturn(DebugLevel.ERROR, what + " called while not connected to chat (" + State + ")."); return false; }
			link.Send(m);
			return true;
		}

		public bool SetOnlineStatus(int status) { return Send("SetOnlineStatus", new JObject { ["op"] = "status", ["status"] = status, ["skip"] = true }); }
		/// <summary>Friends watching this user get OnStatusUpdate with the status and message.</summary>
		public bool SetOnlineStatus(int status, object message, bool skipMessage = false) {
			JObject m = new JObject { ["op"] = "status", ["status"] = status, ["message"] = PhotonCodec.Encode(message) };
			if (skipMessage) m["skip"] = true;
			return Send("SetOnlineStatus", m);
		}

		/// <summary>Watches these users; those online answer at once with OnStatusUpdate.</summary>
		public bool AddFriends(string[] friends) { return Send("AddFriends", new JObject { ["op"] = "friends", ["add"] = new JArray(friends) }); }
		public bool RemoveFriends(string[] friends) { return Send("RemoveFriends", new JObject { ["op"] = "friends", ["remove"] = new JArray(friends) }); }

		/// <summary>Sends a message to the user connected with that id; the sender gets it back too (same channel name).</summary>
		public bool SendPrivateMessage(string target, object message, bool forwardAsWebhook = false) {
			// forwardAsWebhook is ignored here; Photon Chat can pass the message on to a
			// configured webhook.
			return Send("SendPrivateMessage", new JObject { ["op"] = "pm", ["to"] = target, ["message"] = PhotonCodec.Encode(message) });
		}
	}
}
