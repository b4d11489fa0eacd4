// Stand-in for PUN 1.x's PhotonPlayer and Room: not Photon's code.
using ExitGames.Client.Photon;

public class PhotonPlayer {
	/// <summary>
	/// Any player's name can be changed through NickName here, while PUN refuses to rename a remote
	/// player and logs an error instead.
	/// </summary>
	string nickName = "";
	public int ID { get; internal set; }
	public bool IsLocal { get; private set; }
	public Hashtable CustomProperties { get; internal set; }

	internal PhotonPlayer(bool isLocal, int id, string name) { IsLocal = isLocal; ID = id; nickName = name ?? ""; CustomProperties = new Hashtable(); }

	/// <summary>The local player's name goes to the relay with the next room operation.</summary>
	public string NickName { get { return nickName; } set { nickName = value ?? ""; } }

	public bool IsMasterClient { get { return PhotonNetwork.room != null && PhotonNetwork.room.masterClientId == ID; } }

	/// <summary>Merges the properties (a null value removes the key) and, in a room, syncs them to everyone.</summary>
	public void SetCustomProperties(Hashtable propertiesToSet) {
		PhotonNetwork.networkingPeer.SetProperties(this, null, propertiesToSet);
	}

	public override string ToString() { return "#" + ID.ToString("00") + " '" + nickName + "'" + (IsMasterClient ? "(master)" : ""); }
}

public class Room {
	internal int masterClientId;
	bool open, visible;
	public string Name { get; private set; }
	public byte MaxPlayers { get; private set; }
	public Hashtable CustomProperties { get; private set; }
	public int PlayerCount { get { return PhotonNetwork.playerList.Length; } }

	internal Room(string name, byte maxPlayers, bool open, bool visible, Hashtable props) {
		Name = name; MaxPlayers = maxPlayers; this.open = open; this.visible = visible; CustomProperties = props ?? new Hashtable();
	}

	public bool IsOpen { get { return open; } set { open = value; PhotonNetwork.networkingPeer.SetProperties(null, this, new Hashtable()); } }
	public bool IsVisible { get { return visible; } set { visible = value; PhotonNetwork.networkingPeer.SetProperties(null, this, new Hashtable()); } }

	internal void SetFlags(bool open, bool visible) { this.open = open; this.visible = visible; }

	public void SetCustomProperties(Hashtable propertiesToSet) { PhotonNetwork.networkingPeer.SetProperties(null, this, propertiesToSet); }

	public override string ToString() {
		return "Room: '" + Name + "' " + (visible ? "visible" : "hidden") + "," + (open ? "open" : "closed") + " " + PlayerCount + "/" + MaxPlayers + " players.";
	}
}
