using System.IO;
using UnityEngine;

/// <summary>
/// The game's local key/value store: a plist kept in a file under Application.persistentDataPath.
/// Changes are written by Save(), and at the end of the frame in which they were made.
/// </summary>
public class GameEngineStorage : GameEngineSingleton<GameEngineStorage>
{
    public GameEnginePlist plist;

    private static string FilePath
    {
        get { return Path.Combine(Application.persistentDataPath, "GameEngineStorage.json"); }
    }

    void Awake()
    {
        plist = File.Exists(FilePath) ? GameEnginePlist.FromJson(File.ReadAllText(FilePath)) : new GameEnginePlist();
    }

    void LateUpdate()
    {
        if (plist.changed)
            Save();
    }

    public void Save()
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(FilePath, plist.ToJson());
        plist.changed = false;
    }
}
