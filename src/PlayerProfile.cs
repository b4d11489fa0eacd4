/*
 * Acts as the prefab-backed singleton that holds designer-assigned game data: level, mode,
 * character, board, trick, item and chat definitions, eight single-direction and four two-step
 * trick slots, and team colors. It also carries per-session state, such as the selected mode,
 * event and level, the last multiplayer result and the autoplay switch. Awake must run before the
 * flattened chat list is read. The last-played getters and setters store plain strings in
 * GameEngineStorage's plist. The lookup methods scan their lists in order and return the first
 * match or null.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Prefab("PlayerProfile")]
public class PlayerProfile : GameEngineSingleton<PlayerProfile> {
	[Header("Definitions")]
	public List<LevelDefinition> levelDefinitions;
	public List<GameModeDefinition> gameModeDefinitions;
	public List<CharacterDefinition> characterDefinitions;
	public List<SkateboardDefinition> skateboardDefinitions;
	public List<TrickDefinition> trickDefinitions;
	public List<GameEngineItemDefinition> itemDefinitions;
	public List<GameModeDefinition> onlineGameModeDefinitions;
	public List<ChatDefinition> chatPackDefinitions;
	public List<Chat> chatDefinitions;
	[System.NonSerialized]
	[HideInInspector]
	public List<string> tips;
	public RankDefinition rankDefinition;

	public TrickDefinition trickUp;
	public TrickDefinition trickUpRight;
	public TrickDefinition trickRight;
	public TrickDefinition trickDownRight;
	public TrickDefinition trickDown;
	public TrickDefinition trickDownLeft;
	public TrickDefinition trickLeft;
	public TrickDefinition trickUpLeft;
	public TrickDefinition trickUpThenUpLeft;
	public TrickDefinition trickUpThenUpRight;
	public TrickDefinition trickDownThenDownLeft;
	public TrickDefinition trickDownThenDownRight;

	[Header("Colors")]
	public Color colorDominationTeamLocal = Color.white;
	public Color colorDominationTeamOpponent = Color.white;
	public Color colorPlaying = Color.white;
	public Color colorWaiting = Color.white;

	public bool showCinematicCameraOpening = true;

	public CountryFlags countryFlags;
	[HideInInspector]
	public string returnToMenuAfterGame = null;
	[HideInInspector]
	public GameModeDefinition selectedGameModeDefinition;
	[HideInInspector]
	public EventDefinition selectedEventDefinition;
	[HideInInspector]
	public LevelDefinition selectedLevelDefinition;
	public GameModeDefinition gameModeEvents;
	public bool startedLevelScene;
	public GameEngineMenuManager menuManager;
	public MultiplayerResult multiplayerResult = null;

	bool autoPlay_ = false;
	/// <summary>
	/// Turning autoplay on also enables the debug log. Turning it off leaves the log setting as it
	/// was.
	/// </summary>
	public bool autoPlay {
		get {
			return autoPlay_;
		}
		set {
			autoPlay_ = value;
			if (autoPlay_) {
				GameEngineDebug.EnableDebugLog (true);
			}
		}
	}

	public bool autoPlayGameModeSelected = false;

	public void ApplyPatch () {

	}

	/// <summary>
	/// Tips are created before anything else. An exact command-line argument "AutoPlay" switches
	/// autoplay on, and the Items singleton is initialized before the chat data is built.
	/// </summary>
	void Awake () {
		tips = new List<string> ();

		ApplyPatch ();
	
		string[] args = Environment.GetCommandLineArgs ();
		if (args != null) {
			foreach (string arg in args) {
				if (arg == "AutoPlay") {
					autoPlay = true;
				}
			}
		}

		GameEngineSingleton<Items>.Initialize ();

		chatDefinitions = new List<Chat> ();
		// Flattens every chat pack into one list and tags each chat with the pack it came from.
		// The result is sorted by chat text with the culture-aware string.Compare.
		foreach (ChatDefinition chatDefinition in chatPackDefinitions) {
			for (int i = 0; i < chatDefinition.chats.Count; i++) {
				chatDefinition.chats [i].itemPackDefinition = chatDefinition;
				chatDefinitions.Add (chatDefinition.chats [i]);
			}
		}
		chatDefinitions.Sort((Chat x, Chat y) => {return string.Compare(x.text, y.text);});
	
	}

	void OnApplicationPause(bool pauseState) {
	}

	void OnApplicationFocus(bool focusState) {
	}

	void OnApplicationQuit () {
	}

	public void SetLastPlayedGameMode (GameModeDefinition gameModeDefinition) {
		GameEngineSingleton<GameEngineStorage>.Instance.plist.setString ("GameModeLastPlayed", gameModeDefinition.gameModeName);
	}

	public string GetLastPlayedGameMode () {
		return GameEngineSingleton<GameEngineStorage>.Instance.plist.getString ("GameModeLastPlayed");
	}

	/// <summary>
	/// The key is per game mode. For example, a mode named "Arcade" stores its event ID under
	/// "Arcade.LastPlayedEvent".
	/// </summary>
	public void SetLastPlayedEvent (EventDefinition eventDefinition, GameModeDefinition gameModeDefinition) {
		GameEngineSingleton<GameEngineStorage>.Instance.plist.setString (gameModeDefinition.gameModeName + ".LastPlayedEvent", eventDefinition.eventID);
	}

	public string GetLastPlayedEvent (GameModeDefinition gameModeDefinition) {
		return GameEngineSingleton<GameEngineStorage>.Instance.plist.getString (gameModeDefinition.gameModeName + ".LastPlayedEvent");
	}

	/// <summary>
	/// The default is read before the storage lookup, so levelDefinitions must hold at least one
	/// entry even when a level name is already stored.
	/// </summary>
	public string GetLastPlayedLevel () {
		string defaultLevel = levelDefinitions [0].levelName;
		return GameEngineSingleton<GameEngineStorage>.Instance.plist.getString ("LastPlayedLevel", defaultLevel);
	}

	public void SetLastPlayedLevel (string levelName) {
		GameEngineSingleton<GameEngineStorage>.Instance.plist.setString ("LastPlayedLevel", levelName);
	}

	public LevelDefinition GetLevelDefinitionByName (string name) {
		foreach (LevelDefinition levelDefinition in levelDefinitions) {
			// Spaces are removed only from the stored level name. A definition named "Old Town"
			// therefore matches the argument "OldTown" but not "Old Town".
			if (levelDefinition.levelName.Replace(" ", string.Empty) == name) {
				return levelDefinition;
			}
		}
		return null;
	}

	public GameModeDefinition GetGameModeWithName (string name) {
		foreach (GameModeDefinition gameModeDefinition in gameModeDefinitions) {
			// This matches the definition's name property, not the gameModeName that
			// SetLastPlayedGameMode stores.
			if (gameModeDefinition.name == name) {
				return gameModeDefinition;
			}
		}
		return null;
	}

	/// <summary>
	/// Searches only the online game modes, going through each mode's events in order.
	/// </summary>
	public EventDefinition GetOnlineEventDefinitionWithID (string eventID){
		foreach (GameModeDefinition gameModeDefinition in onlineGameModeDefinitions) {
			foreach (EventDefinition eventDefinition in gameModeDefinition.eventDefinitions) {
				if (eventDefinition.eventID == eventID) {
					return eventDefinition;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Reads the list through the singleton instance. OnTrickData uses this to turn a received
	/// trick number into a definition.
	/// </summary>
	public TrickDefinition GetTrickDefinition (int trickNo) {
		foreach (TrickDefinition td in GameEngineSingleton<PlayerProfile>.Instance.trickDefinitions) {
			if (td.trickNo == trickNo) {
				return td;
			}
		}
		return null;
	
	}

}
