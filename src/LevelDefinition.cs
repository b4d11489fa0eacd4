/*
 * Asset describing one level's scene, start position, fee and rank lock; disabled is runtime-only.
 */
using UnityEngine;

[System.Serializable]
public class LevelDefinition:ScriptableObject {

	public string levelName;
	public int levelStartPositionIndex;
	public string sceneName;
	public Sprite logo;
	public int sortNo;
	public int lockRankFreeRide;
	public bool isFreeRideLevel;
	public int fee;
	[System.NonSerialized] public bool disabled;


}
