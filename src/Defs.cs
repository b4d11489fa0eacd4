/// <summary>
/// Constants of the game.
/// </summary>
public static class Defs
{
    // Action ids of the controller map (Rewired); the game reads its actions by name.
    public enum GameEngineInputActionID
    {
    }

    // Background music volume while riding, while a taunt plays, and on the match summary.
    public const float kBackgroundVolume = 1.0f;
    public const float kBackgroundTauntVolume = 0.3f;
    public const float kBackgroundSummaryVolume = 0.5f;

    // Length of a battle run and the seconds the extra-time item adds to it (seconds).
    public const float kBattleTime = 90f;
    public const float kExtraTime = 15f;

    // Frames the replay recorder keeps (five seconds at 60 frames a second).
    public const int recordFrames = 300;
}
