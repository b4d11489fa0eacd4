using System;
using System.IO;
using System.Reflection;
using Rewired;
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

// The rider in a level built as a scene would hold it (Global, Recorder, Game with its HUD,
// joypad and camera, the synchronizer, a start position, a spawn point; the wiring gives the
// rest), in a free ride. Without level geometry the board is in the air unless a test sets its
// floor contact; the rider is driven by the right stick and the ollie button.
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
		EndLevel();
		if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
	}

	// Leaves the level as the pause menu does: the game's static handlers go with it.
	void EndLevel() {
		if (game != null) {
			game.RemoveDelegates();
			game.hud.UnregisterCallbacks();
			game = null;
		}
		EngineLoop.Reset();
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

	[Fact]
	public void TwoStepsPickTheComboAndALockedTrickFallsToItsNearerNeighbour() {
		StartRun();
		// UpRight is locked: the stick a little nearer Right than Up takes Right's trick.
		Assert.False(Profile.trickUpRight.unlocked);
		joypad.joyR = new Vector2(0.8f, 0.6f);
		Step(0.05f);
		Assert.Same(Profile.trickRight, Rider.trickDef);
		joypad.joyR = Vector2.zero;
		Step(0.05f);
		Assert.Equal(0, Rider.trick);

		// Up, then UpLeft: the combo trick once it is owned.
		GameEngineItemDefinition.ItemType type = Profile.trickUpThenUpLeft.itemType;
		Profile.trickUpThenUpLeft.itemType = GameEngineItemDefinition.ItemType.AlwaysUnlocked;
		try {
			joypad.joyR = new Vector2(0, 1);
			Step(0.03f);
			Assert.Same(Profile.trickUp, Rider.trickDef);
			joypad.joyR = new Vector2(-0.7071f, 0.7071f);
			Step(0.05f);
			Assert.Same(Profile.trickUpThenUpLeft, Rider.trickDef);
		}
		finally {
			Profile.trickUpThenUpLeft.itemType = type;
		}
	}

	// In a new run, presses the ollie button for the given time on the ground from rest; the
	// board's rise after the release.
	float Ollie(float pressTime, out int ollieWhilePressed) {
		EndLevel();
		EngineLoop.RegisterScene("Level_RiderTest", BuildLevel);
		StartRun();
		Board.floorCollide = 1;
		Step(0.1f);
		ReInput.SetButton("Ollie", true);
		Step(pressTime);
		ollieWhilePressed = Rider.ollie;
		Board.rigid.velocity = Vector3.zero;
		ReInput.SetButton("Ollie", false);
		Step(0.04f);
		Assert.Equal(2, Rider.ollie);
		return Board.rigid.velocity.y;
	}

	[Fact]
	public void TheOllieButtonJumpsLowOnAShortPressAndFullOnALongOne() {
		int crouched;
		float low = Ollie(0.1f, out crouched);
		Assert.Equal(1, crouched);
		Assert.True(joypad.buttonPressTime < 0.2f);
		float full = Ollie(0.5f, out crouched);
		Assert.Equal(1, crouched);
		Assert.True(joypad.buttonPressTime > 0.2f);
		Assert.True(low > 0);
		Assert.True(full > low);
	}

	[Fact]
	public void ALandedComboScoresItsPointsTimesTheComboWithTheVariationBonus() {
		StartRun();
		joypad.joyR = new Vector2(0, 1);
		Step(0.6f);
		joypad.joyR = Vector2.zero;
		Step(0.05f);
		joypad.joyR = new Vector2(-1, 0);
		Step(0.6f);
		joypad.joyR = Vector2.zero;
		Step(0.05f);
		int points = ((Message)typeof(Game).GetField("currentMessage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game)).points;
		Assert.True(points > 0);
		Assert.Equal(0, game.score.Value);

		Board.rigid.velocity = Vector3.zero;
		Board.floorCollide = 1;
		Step(0.05f);
		// Two tricks: combo 2, and two different tricks: a bonus of a fifth.
		Assert.True(Rider.isSkating);
		Assert.Equal(points * 2 + (int)(points * 2 * 0.2f), game.score.Value);
	}

	[Fact]
	public void LandingWithTheTrickStillHeldFaintsAndTheRiderIsPutBackOnHisBoard() {
		StartRun();
		joypad.joyR = new Vector2(0, 1);
		Step(0.4f);
		Board.rigid.velocity = Vector3.zero;
		Board.floorCollide = 1;
		Step(0.05f);
		Assert.NotEqual(0, Rider.faint);
		Assert.False(Rider.isSkating);
		Assert.Equal(0, game.score.Value);

		joypad.joyR = Vector2.zero;
		Step(2.7f);
		Assert.Equal(0, Rider.faint);
		Assert.True(Rider.isSkating);
		Assert.Equal(0, Rider.trick);
	}

	[Fact]
	public void TheChosenCharacterIsStoredAndTheNextRunsRiderTakesIt() {
		StartRun();
		CharacterDefinition second = Profile.characterDefinitions[1];
		GameEngineItemDefinition.ItemType type = second.itemType;
		second.itemType = GameEngineItemDefinition.ItemType.AlwaysUnlocked;
		try {
			game.localPlayerSkater.SwitchToNextAnimatedCharacter();
			Assert.Equal(1, Rider.skaterIndex);
			Assert.Same(second, Rider.GetCharacterDefinition(-1));
			Step(0.05f);
		}
		finally {
			second.itemType = type;
		}

		EndLevel();
		EngineLoop.RegisterScene("Level_RiderTest", BuildLevel);
		StartRun();
		Assert.Equal(1, Rider.skaterIndex);
	}
}
