/*
 * Singleton that shares text, or a texture saved as a PNG, through the Android native share sheet
 * using Prime31 EtceteraAndroid. IsSupported returns true unconditionally.
 */
using UnityEngine;
using System.IO;
using Prime31;

[Prefab]
public class GameEngineSharing : GameEngineSingleton<GameEngineSharing>
{
	public RenderTexture rt;

	public bool IsSupported()
	{
		return true;
	}

	public void ShareText(string subject, string text)
	{
		EtceteraAndroid.shareWithNativeShareIntent(text, subject, "Choose app to share with");
	}

	public void ShareTexture2D(string subject, string text, Texture2D texture)
	{
		// The file name is fixed, so each shared image overwrites the previous one in
		// persistentDataPath.
		string filePath = Path.Combine (Application.persistentDataPath, "shareImage.png");
		File.WriteAllBytes(filePath, texture.EncodeToPNG());
		EtceteraAndroid.shareWithNativeShareIntent(text, subject, "Choose app to share with", filePath);
	}
}
