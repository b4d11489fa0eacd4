/*
 * Holds one chat line's text, sound and animation index, and stores when it was last used under a
 * key built from the pack's item ID and the line's index, so itemPackDefinition and index must be
 * set before Load or Save.
 */
using System;
using UnityEngine;

using PlayFab.ClientModels;
using PlayFab;

[System.Serializable]
public class Chat
{
	public string text;
	public AudioClip audioClip;
	public int animationIndex;

	[HideInInspector] public DateTime lastUsed;

	[HideInInspector] public GameEngineItemDefinition itemPackDefinition;
	[HideInInspector] public int index;

	public void Load()
	{
		// A line that was never saved reads as DateTime.MinValue.
		lastUsed = GameEngineSingleton<GameEngineStorage>.Instance.plist.getDate ("Chat_" + itemPackDefinition.itemID+"_"+index, System.DateTime.MinValue);
	}

	public void Save()
	{
		lastUsed = DateTime.Now;
		GameEngineSingleton<GameEngineStorage>.Instance.plist.setDate ("Chat_"+itemPackDefinition.itemID+"_"+index, lastUsed);
	}

}
