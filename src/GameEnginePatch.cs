using System.IO;
using UnityEngine;

/// <summary>
/// The remote configuration (patch) values. Nothing is downloaded here: the plist is the last
/// downloaded patch kept under Application.persistentDataPath (GameEnginePatch.json) when there is
/// one, else empty, so every read answers its default; patchDownloadedDelegate is raised by a
/// download only.
/// </summary>
public class GameEnginePatch : GameEngineSingleton<GameEnginePatch>
{
    public delegate void PatchDownloadedDelegate();

    public static PatchDownloadedDelegate patchDownloadedDelegate;

    public GameEnginePlist plist = new GameEnginePlist();

    void Awake()
    {
        string path = Path.Combine(Application.persistentDataPath, "GameEnginePatch.json");
        if (File.Exists(path))
            plist = GameEnginePlist.FromJson(File.ReadAllText(path));
    }
}
