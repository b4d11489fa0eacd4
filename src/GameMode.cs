/// <summary>
/// How a game mode is played (GameModeDefinition.gameMode). Serialized by name in the data.
/// </summary>
public enum GameMode
{
    Tutorial,
    FreeRide,
    OneVsOne
}
