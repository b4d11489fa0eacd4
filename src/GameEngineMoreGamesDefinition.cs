using UnityEngine;

/// <summary>
/// One game of the more-games list, with its store and trailer links per platform.
/// </summary>
[System.Serializable]
public class GameEngineMoreGamesDefinition
{
	[System.Serializable]
	public class Link
	{
		public string android;
		public string ios;

		// Empty when the game is not offered on this platform.
		public string Get()
		{
#if UNITY_IOS
			return ios;
#else
			return android;
#endif
		}
	}

	public string gameName;
	public Sprite previewSprite;
	public Link storeLink;
	public Link trailerLink;
}
