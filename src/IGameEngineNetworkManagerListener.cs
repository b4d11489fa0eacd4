/// <summary>
/// Marks a listener of the game engine's network manager; the callbacks are INetworkManagerListener's.
/// </summary>
public interface IGameEngineNetworkManagerListener
{
}
