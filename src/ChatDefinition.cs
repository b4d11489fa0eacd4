/*
 * A catalogue item asset whose only added data is its list of chat lines.
 */
using System;
using UnityEngine;

using PlayFab.ClientModels;
using PlayFab;
using System.Collections.Generic;

[System.Serializable]
[CreateAssetMenu(fileName = "ChatDefinition", menuName = "Zendator/Create Chat Definition", order = 1)]
public class ChatDefinition: ItemDefinition {

	public List<Chat> chats;


}
