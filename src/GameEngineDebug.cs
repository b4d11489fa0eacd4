using UnityEngine;

/// <summary>
/// Debug switches of the build: all off in a release build.
/// </summary>
public class GameEngineDebug : GameEngineSingleton<GameEngineDebug>
{
    public bool isDebugBuild;
    public bool presentationMode;
    public bool simulateOfflineMode;

    public static void EnableDebugLog(bool enable)
    {
        Debug.unityLogger.logEnabled = enable;
    }
}
