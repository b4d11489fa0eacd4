/*
 * Catalogue item for a game mode, with its name, logo and events.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameModeDefinition: GameEngineItemDefinition {
	public GameMode gameMode;
	public string gameModeName;
	public Sprite spriteLogo;

	public List<EventDefinition> eventDefinitions;
}
