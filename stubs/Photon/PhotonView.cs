// Stand-in for PUN 1.x's PhotonView and the Photon.MonoBehaviour / Photon.PunBehaviour bases: not Photon's code.
using System;
using UnityEngine;

public class PhotonView : Photon.MonoBehaviour {
	[SerializeField] int viewIdField;
	public int ownerId;
	[NonSerialized] object[] instantiationDataField;

	/// <summary>Setting it registers the view for RPCs under that id (the same id on every client).</summary>
	public int viewID {
		get { return viewIdField; }
		set { viewIdField = value; if (value != 0) PhotonNetwork.networkingPeer.views[value] = this; }
	}

	public object[] instantiationData { get { return instantiationDataField; } set { instantiationDataField = value; } }

	/// <summary>The owning player; null for a scene view (ownerId 0).</summary>
	public PhotonPlayer owner { get { return PhotonNetwork.networkingPeer.Player(ownerId); } }

	/// <summary>Owned by the local player, or a scene view on the master client.</summary>
	public bool isMine { get { return (ownerId != 0 && ownerId == PhotonNetwork.player.ID) || (ownerId == 0 && PhotonNetwork.isMasterClient); } }

	internal void SetUp(int id, int owner, object[] data, bool register) {
		if (register) viewID = id; else viewIdField = id;
		ownerId = owner;
		instantiationDataField = data;
	}

	/// <summary>Calls the [PunRPC] method on this view's object on the targets; arguments cross as values.</summary>
	public void RPC(string methodName, PhotonTargets target, params object[] parameters) {
		PhotonNetwork.networkingPeer.Rpc(this, methodName, target, parameters);
	}

	public override string ToString() { return "View (" + viewID + ") on " + (gameObject != null ? gameObject.name : "-") + " owner " + ownerId; }
}

namespace Photon {
	/// <summary>A MonoBehaviour with the photonView of its GameObject.</summary>
	public class MonoBehaviour : UnityEngine.MonoBehaviour {
		PhotonView cachedView;
		public PhotonView photonView { get { if (cachedView == null) cachedView = GetComponent<PhotonView>(); return cachedView; } }
	}

	/// <summary>A MonoBehaviour with PUN's callbacks as virtual methods; the dispatch calls the override once.</summary>
	public class PunBehaviour : MonoBehaviour {
		public virtual void OnConnectedToPhoton() { }
		public virtual void OnConnectedToMaster() { }
		public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
		public virtual void OnConnectionFail(DisconnectCause cause) { }
		public virtual void OnDisconnectedFromPhoton() { }
		public virtual void OnJoinedLobby() { }
		public virtual void OnLeftLobby() { }
		public virtual void OnLobbyStatisticsUpdate() { }
		public virtual void OnCreatedRoom() { }
		public virtual void OnJoinedRoom() { }
		public virtual void OnLeftRoom() { }
		public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
		public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
		public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
		public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
		public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
		public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
		public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) { }
		public virtual void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged) { }
		public virtual void OnPhotonInstantiate(PhotonMessageInfo info) { }
	}
}
