using UnityEngine;

/// <summary>
/// The remote configuration (patch) values. Nothing is downloaded here, so the plist stays empty
/// and every read answers its default; patchDownloadedDelegate is raised by a download only.
/// </summary>
public class GameEnginePatch : GameEngineSingleton<GameEnginePatch>
{
    public delegate void PatchDownloadedDelegate();

    public static PatchDownloadedDelegate patchDownloadedDelegate;

    public GameEnginePlist plist = new GameEnginePlist();
}
