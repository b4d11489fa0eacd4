/// <summary>
/// Marks the modified Photon build whose PhotonNetwork.networkingPeer is public (its CloudRegion is
/// read by GameEngineNetworkManager.GetConnectedRegion); it holds nothing itself.
/// </summary>
public class NetworkingPeerModifiedByZendator
{
}
