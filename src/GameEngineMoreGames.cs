using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Prefab listing the other games shown by GameEngineMoreGamesMenu.
/// </summary>
public class GameEngineMoreGames : MonoBehaviour
{
	public List<GameEngineMoreGamesDefinition> definitions;
}
