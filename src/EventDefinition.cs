/*
 * Asset describing one event's mode, level, costs, rewards and display settings. The disabled flag
 * is runtime-only and is not saved with the asset.
 */
using UnityEngine;

[System.Serializable]
public class EventDefinition:ScriptableObject {

	public string eventID;
	public string eventName;
	public EventGameMode eventGameMode;
	public Sprite spriteLogo;
	public int prize;
	public int fee;
	public int xpLose;
	public int xpWin;
	public int sortNo;
	public bool joinedLobby;
	public LevelDefinition levelDefinition;
	[System.NonSerialized] public bool disabled;
	public Color color;
	public int lockRank;

	public enum EventGameMode
	{
		HighScore,
		Domination
	}

}
