using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Small helpers: child objects, comma-separated lists, textures as files and strings.
/// </summary>
public static class GameEngineMisc
{
    // Destroys every child of parent. Detached children leave parent at once (childCount is 0
    // right away, even though Destroy takes effect at the end of the frame); immediate destroys
    // them at once; includeInactive false keeps the inactive ones.
    public static void DestroyChildGameObjects(Transform parent, bool detach = true, bool immediate = false, bool includeInactive = true)
    {
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            Transform child = parent.GetChild(i);
            if (!includeInactive && !child.gameObject.activeSelf)
                continue;
            if (detach)
                child.SetParent(null);
            if (immediate)
                UnityEngine.Object.DestroyImmediate(child.gameObject);
            else
                UnityEngine.Object.Destroy(child.gameObject);
        }
    }

    // --------------------------------------------------
    public static string AddStringList(string list, string item)
    {
        return string.IsNullOrEmpty(list) ? item : list + ", " + item;
    }

    public static bool CommaSeparatedStringMatches(string list, string value)
    {
        foreach (string entry in list.Split(','))
        {
            if (entry.Trim() == value)
                return true;
        }
        return false;
    }

    // --------------------------------------------------
    public static void SaveTextureToFile(Texture2D texture, string fileName)
    {
        File.WriteAllBytes(Path.Combine(Application.persistentDataPath, fileName), texture.EncodeToPNG());
    }

    public static Texture2D LoadTextureFromFile(string fileName)
    {
        string path = Path.Combine(Application.persistentDataPath, fileName);
        if (!File.Exists(path))
            return null;
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(File.ReadAllBytes(path));
        return texture;
    }

    public static void RemoveTexture(string fileName)
    {
        File.Delete(Path.Combine(Application.persistentDataPath, fileName));
    }

    // --------------------------------------------------
    // The texture as base64 PNG text, or null when that is longer than maxLength (the texture
    // is sent as it is: format and mipmap are not applied).
    public static string TextureToString(Texture2D texture, TextureFormat format, bool mipmap, int maxLength)
    {
        string text = Convert.ToBase64String(texture.EncodeToPNG());
        return text.Length <= maxLength ? text : null;
    }

    public static Sprite StringToSprite(string text)
    {
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(Convert.FromBase64String(text));
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }
}
