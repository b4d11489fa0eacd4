/// <summary>
/// Whose a skater or board is: the only player's, the local player's in a match, or the opponent's.
/// </summary>
public enum PlayerState
{
    SinglePlayer,
    MultiplayerMine,
    MultiplayerRemote
}
