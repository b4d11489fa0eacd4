using UnityEngine;

/// <summary>
/// Debug switches of the build: all off in a release build.
/// </summary>
public class GameEngineDebug : GameEngineSingleton<GameEngineDebug>
{
    public bool isDebugBuild = Debug.isDebugBuild;
    public bool presentationMode;
    public bool simulateOfflineMode;

    // The log is always on here (every Debug line is written), so enabling it changes nothing.
    public static void EnableDebugLog(bool enable)
    {
    }
}
