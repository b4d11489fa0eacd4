/// <summary>
/// Holds one player's match state on top of the engine's network player: turn, board slot, ready
/// and finish flags, rematch and fee state, score and profile display data.
/// </summary>
public class NetworkPlayer : GameEngineNetworkPlayer
{
	public PlayerSkater playerSkater;

	public bool hasTurn;

	public int boardIndex;

	public bool isReady;

	public bool isOpponent;

	public Stick stick;

	public bool hasFinished;

	public bool instantiated;

	public bool revenge;

	public bool leftGame;

	public bool paidFee;

	public bool skippedIntro;

	public GameEngineValueSecure score;

	public int rank = 1;

	public UnityEngine.Sprite spriteProfilePicture;

	public string location;

	public NetworkPlayer()
	{
		// The score is created here so a new player never has a null score.
		score = new GameEngineValueSecure();
	}
}
