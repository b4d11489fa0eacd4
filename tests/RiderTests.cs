using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The skaters the wiring makes for the game's empty player fields are not players: gone before
// the game starts.
public class RiderTestCleanup : MonoBehaviour {
	void Awake() {
		Game game = Global.global.game;
		foreach (string field in new[] { "localPlayerSkater", "opponentPlayerSkater" }) {
			Transform wired = game.transform.Find(field);
			if (wired != null) DestroyImmediate(wired.gameObject);
		}
		game.localPlayerSkater = null;
		game.opponentPlayerSkater = null;
	}
}

// The rider in a level built as the scene would hold it: Global, Recorder, Game with its HUD,
// joypad, camera and messages, a start position and a spawn point; the run is started and the
// rider is driven by the right stick, the ollie button and the contacts a test sets.
public class RiderTests : IDisposable {
	const float frame = 1f / 60f;
	readonly string dataPath;
	Game game;
	Joypad joypad;

	public RiderTests() {
		dataPath = Path.Combine(Path.GetTempPath(), "rider-tests-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
		EngineLoop.Reset();
		EngineLoop.RegisterScene("Level_RiderTest", BuildLevel);
	}

	public void Dispose() {
		EngineLoop.Reset();
		if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
	}

	static void BuildLevel() {
		GameObject template = Resources.Load<GameObject>("RiderTestSkater");
		// Prefab references that stay empty until the game sets them.
		Skateboard board = template.GetComponent<Skateboard>();
		foreach (string field in new[] { "attachedRail", "lastAttachedRail", "lastTouchedRamp", "game", "gameSynchronizer", "photonView" }) {
			Transform wired = template.transform.Find(field);
			if (wired != null) UnityEngine.Object.DestroyImmediate(wired.gameObject);
			typeof(Skateboard).GetField(field).SetValue(board, null);
		}

		new GameObject("Global").AddComponent<Global>();
		new GameObject("Recorder").AddComponent<Recorder>();
		Game g = new GameObject("game").AddComponent<Game>();
		g.prefabPlayer = template.GetComponent<PlayerSkater>();
		g.skater = template.GetComponent<PlayerSkater>().skater;
		g.skateboard = board;
		new GameObject("hud").AddComponent<HUD>();
		new GameObject("joypad").AddComponent<Joypad>();
		GameObject camera = new GameObject("mainCamera");
		camera.AddComponent<Camera>();
		camera.AddComponent<CameraMove>();
		new GameObject("menuManager").AddComponent<MenuManager>();
		GameObject sync = new GameObject("gameSynchronizer");
		sync.AddComponent<PhotonView>();
		sync.AddComponent<GameSynchronizer>();
		GameObject spawnPoints = new GameObject("SpawnPoints");
		GameObject controller = new GameObject("SpawnPointController");
		controller.transform.SetParent(spawnPoints.transform);
		controller.AddComponent<SpawnPointController>();
		GameObject spawn = new GameObject("SpawnPoint");
		spawn.transform.SetParent(controller.transform);
		spawn.transform.position = new Vector3(0, 1, 5);
		spawn.AddComponent<SpawnPoint>();
		new GameObject("StartPosition").AddComponent<StartPosition>();
		new GameObject("Cleanup").AddComponent<RiderTestCleanup>();
	}

	// Loads the level, closes the prepare menu and runs until the rider is on his board.
	void StartRun() {
		// The match layer lives on; the level's synchronizer finds it by its field's name.
		GameEngineSingleton<NetworkManager>.Instance.gameObject.name = "networkManager";
		// A free ride, as its game-mode button selects it.
		Profile.selectedGameModeDefinition = ScriptableObject.CreateInstance<GameModeDefinition>();
		Profile.selectedGameModeDefinition.gameMode = GameMode.FreeRide;
		SceneManager.LoadScene("Level_RiderTest");
		EngineLoop.Step(frame);
		game = Global.global.game;
		joypad = game.joypad;
		Step(0.1f);
		Global.global.menuManager.PopMenu(true);
		Global.global.playersReady = true;
		game.SkipIntro();
		Step(0.2f);
		Assert.True(game.skater.isSkating);
	}

	void Step(float seconds) {
		for (float t = 0; t < seconds; t += frame) EngineLoop.Step(frame);
	}

	Stick Rider { get { return game.skater; } }
	Skateboard Board { get { return game.skateboard; } }
	PlayerProfile Profile { get { return GameEngineSingleton<PlayerProfile>.Instance; } }

	[Fact]
	public void RightStickPicksTheTrickOfItsDirection() {
		StartRun();
		// Without level geometry the board is in the air.
		Assert.True(Board.inAir);
		joypad.joyR = new Vector2(0, 1);
		Step(0.05f);
		Assert.Same(Profile.trickUp, Rider.trickDef);
		Assert.NotEqual(0, Rider.trick);
	}
}
