using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The rider in the host's SkatePark, a free ride, driven by the controller commands (`axis`, `button`).
// The level's start is at the origin heading +x on a flat ground; ahead lies the rail, beside the start
// on +z the multiplier, and the fall-off ring around the ground's edge.
public class RiderTests : HostTest
{
	static Game Game { get { return Global.global.game; } }
	static Stick Rider { get { return Game.skater; } }
	static Skateboard Board { get { return Game.skateboard; } }
	static PlayerProfile Profile { get { return GameEngineSingleton<PlayerProfile>.Instance; } }

	// The training run on SkatePark as its buttons open it, until the rider stands on the ground.
	static void OpenSkatePark()
	{
		Boot();
		Send("MenuMain OnPlayClicked");
		StepUntil(() => Open("MenuGameMode"));
		Send("MenuButtonGameModeQuickGame OnClicked");
		StepUntil(() => Open("MenuQuickGame"));
		Send("MenuQuickGame OnLevelClicked SkatePark");
		StepUntil(() => SceneManager.GetActiveScene().name == "Level_SkatePark" && Open("MenuPrepare"));
	}

	static void StartRun()
	{
		OpenSkatePark();
		Send("MenuPrepare OnSkipClicked");
		Send("MenuPrepare StartClicked");
		StepUntil(() => Rider != null && Rider.isSkating && Board.floorCollide > 0);
	}

	// Presses the ollie button that long, lets go and waits until the board is in the air.
	static void Ollie(float press)
	{
		Do("button Ollie 1");
		Step(press);
		Do("button Ollie 0");
		StepUntil(() => Board.inAir);
	}

	// Holds the right stick until the trick it picks shows its points, then lets go.
	static void Trick(string axis, int value)
	{
		Do("axis " + axis + " " + value);
		StepUntil(() => Rider.trick != 0 && Game.GetActiveMessagePoints() > 0 && Line(Rider.trickDef.trickName.ToUpper() + " ") != null);
		Do("axis " + axis + " 0");
		StepUntil(() => Rider.trick == 0);
	}

	static void Land()
	{
		StepUntil(() => Rider.land != 0 || Rider.faint != 0);
	}

	// The trick lines the level shows.
	static Message Line(string text)
	{
		return Object.FindObjectsOfType<Message>().FirstOrDefault(m => m.label.text.StartsWith(text));
	}

	[Fact]
	public void TheLeftStickPushesTheRiderUpToTopSpeedAndSteersHim()
	{
		// The catalogue's factors ("1.0") read alike where a comma is the decimal separator.
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			StartRun();
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
		Assert.Equal(13f, Board.maxSpeed);
		Assert.Equal(24f, Board.pushPower);
		Do("axis MoveHorizontal 1");
		StepUntil(() => Board.currentSpeed > Board.maxSpeed * 0.9f);
		Assert.True(Board.rigid.velocity.x > Board.maxSpeed * 0.9f);
		Assert.True(Board.currentSpeed < Board.maxSpeed * 1.1f);

		// Up on the stick turns him to +z.
		Do("axis MoveHorizontal 0");
		Do("axis MoveVertical 1");
		StepUntil(() => Board.rigid.velocity.z > Board.currentSpeed * 0.99f);
		Assert.True(Board.currentSpeed > Board.maxSpeed * 0.8f);
		Assert.True(Rider.isSkating);
	}

	[Fact]
	public void AShortOllieJumpsLowerThanALongOneAndBothLand()
	{
		StartRun();
		float low = 0, high = 0;
		Ollie(0.1f);
		StepUntil(() => { low = Mathf.Max(low, Board.transform.position.y); return Rider.land != 0; });
		Assert.Equal(1, Rider.land);
		Assert.True(Rider.isSkating);

		Step(0.5f);
		Ollie(0.4f);
		StepUntil(() => { high = Mathf.Max(high, Board.transform.position.y); return Rider.land != 0; });
		Assert.True(low > 1f);
		Assert.True(high > low + 1f);
		Assert.True(Rider.isSkating);
	}

	[Fact]
	public void TwoTricksInOneJumpScoreTheirPointsTimesTheComboWithTheVariationBonus()
	{
		StartRun();
		Ollie(0.4f);
		Trick("TrickVertical", 1);
		Trick("TrickHorizontal", -1);
		Message combo = Line("COMBO  2 x");
		Assert.NotNull(combo);
		int points = combo.points;
		Assert.Equal(0, Game.score.Value);

		Land();
		// Two tricks: combo 2, and two different ones: a bonus of a fifth.
		int score = points * 2 + (int)(points * 2 * 0.2f);
		Assert.Equal(score, Game.score.Value);
		Assert.True(Rider.isSkating);
		Step(0.1f);
		Assert.Contains("labelScore: " + score, Program.Show());
	}

	[Fact]
	public void AnOllieBesideTheRailGrindsItAndTheGrindScoresOnLanding()
	{
		StartRun();
		Do("axis MoveHorizontal 1");
		StepUntil(() => Board.transform.position.x > 37);
		Ollie(0.1f);
		StepUntil(() => Board.isGrinding && Board.railCollide > 0);
		Assert.NotNull(Line("GRIND"));
		Assert.Equal(0, Game.score.Value);

		StepUntil(() => !Board.isGrinding);
		Land();
		Assert.True(Rider.isSkating);
		Assert.True(Game.score.Value > 300);
	}

	[Fact]
	public void TheMultiplierDoublesOnlyTheNextTrick()
	{
		StartRun();
		Do("axis MoveVertical 1");
		StepUntil(() => Line("NEXT TRICK   x2") != null);
		Assert.False(Object.FindObjectOfType<Multiplier>().IsAvailable());

		Ollie(0.1f);
		Trick("TrickVertical", 1);
		int points = Game.GetActiveMessagePoints();
		Land();
		Assert.Equal(points * 2, Game.score.Value);

		Step(0.5f);
		Ollie(0.1f);
		Trick("TrickVertical", 1);
		points = Game.GetActiveMessagePoints();
		int before = Game.score.Value;
		Land();
		Assert.Equal(before + points, Game.score.Value);
	}

	[Fact]
	public void TheOpponentsMultiplierIsShownButNeitherTakenAsOwnNorSentBack()
	{
		StartRun();
		// In a match the relay hands the opponent's pickup to the level's GameSynchronizer (its OnMultiplier RPC).
		NetworkManager.Instance.localPlayer = new NetworkPlayer { isLocal = true };
		NetworkManager.Instance.opponentPlayer = new NetworkPlayer { isOpponent = true };
		StringWriter errors = new StringWriter();
		TextWriter standardError = System.Console.Error;
		System.Console.SetError(errors);
		try
		{
			GameObject.Find("GameSynchronizer").GetComponent<GameSynchronizer>().OnMultiplier(0, new PhotonMessageInfo());
		}
		finally
		{
			System.Console.SetError(standardError);
			NetworkManager.Instance.localPlayer = NetworkManager.Instance.opponentPlayer = null;
		}
		// A multiplier sent back would be an OnMultiplier RPC, refused here outside a room.
		Assert.DoesNotContain("OnMultiplier", errors.ToString());
		Assert.False(Object.FindObjectOfType<Multiplier>().IsAvailable());
		Assert.NotNull(Line("NEXT TRICK   x2"));

		// The rider's own next trick is not doubled.
		Ollie(0.1f);
		Trick("TrickVertical", 1);
		int points = Game.GetActiveMessagePoints();
		Land();
		Assert.Equal(points, Game.score.Value);
	}

	[Fact]
	public void RidingOffTheGroundPutsTheRiderBackAtTheNearestSpawnPoint()
	{
		StartRun();
		Do("axis MoveVertical -1");
		StepUntil(() => Board.fallOffCubeTrigger > 0);
		Do("axis MoveVertical 0");
		StepUntil(() => Board.fallOffCubeTrigger == 0 && Board.floorCollide > 0);
		Assert.True((Board.transform.position - new Vector3(0, 1, -70)).magnitude < 0.5f);
		Assert.True(Rider.isSkating);
	}

	[Fact]
	public void LandingWithTheTrickStillHeldFaintsAndTheRiderIsPutBackOnHisBoard()
	{
		StartRun();
		Ollie(0.1f);
		Do("axis TrickVertical 1");
		StepUntil(() => Rider.faint != 0);
		Assert.False(Rider.isSkating);
		Assert.True(Board.floorCollide > 0);
		Assert.Equal(0, Game.score.Value);

		Do("axis TrickVertical 0");
		StepUntil(() => Rider.isSkating);
		Assert.Equal(0, Rider.faint);
		Assert.Equal(0, Rider.trick);
	}

	[Fact]
	public void TwoStepsPickTheComboAndALockedTrickFallsToItsNearerNeighbour()
	{
		StartRun();
		Ollie(0.4f);
		// UpRight is locked: the stick a little nearer Right than Up takes Right's trick.
		Assert.False(Profile.trickUpRight.unlocked);
		Do("axis TrickHorizontal 0.8");
		Do("axis TrickVertical 0.6");
		StepUntil(() => Rider.trick != 0);
		Assert.Same(Profile.trickRight, Rider.trickDef);
		Do("axis TrickHorizontal 0");
		Do("axis TrickVertical 0");
		StepUntil(() => Rider.trick == 0);

		// Up, then UpLeft: the combo trick once it is owned.
		GameEngineItemDefinition.ItemType type = Profile.trickUpThenUpLeft.itemType;
		Profile.trickUpThenUpLeft.itemType = GameEngineItemDefinition.ItemType.AlwaysUnlocked;
		try
		{
			Do("axis TrickVertical 1");
			StepUntil(() => Rider.trick != 0);
			Assert.Same(Profile.trickUp, Rider.trickDef);
			Do("axis TrickHorizontal -0.7071");
			Do("axis TrickVertical 0.7071");
			StepUntil(() => Rider.trickDef == Profile.trickUpThenUpLeft);
		}
		finally
		{
			Profile.trickUpThenUpLeft.itemType = type;
		}
	}

	[Fact]
	public void TheSkaterChosenBeforeTheIntroIsSkippedIsStoredAndTheNextRunsRiderTakesIt()
	{
		CharacterDefinition second = Profile.characterDefinitions[1];
		GameEngineItemDefinition.ItemType type = second.itemType;
		second.itemType = GameEngineItemDefinition.ItemType.AlwaysUnlocked;
		try
		{
			OpenSkatePark();
			Send("MenuPrepare OnNextSkaterClicked");
			Assert.Equal(1, Rider.skaterIndex);
			Send("MenuPrepare OnSkipClicked");
			// Alone, one panel: the player's.
			Assert.Equal("  labelSkater: " + second.itemName, Assert.Single(Program.Show().Split('\n'), line => line.Contains("labelSkater:")));
		}
		finally
		{
			second.itemType = type;
		}

		Stop();
		OpenSkatePark();
		Assert.Equal(1, Rider.skaterIndex);
	}
}
