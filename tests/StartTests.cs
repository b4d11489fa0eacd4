using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The start as the host runs it: its scene builders, the buttons' messages and the screen it shows.
public class StartTests : HostTest
{
	static void StartTutorial()
	{
		Boot();
		Send("MenuMain OnPlayClicked");
		StepUntil(() => Open("MenuGameMode"));
		Send("MenuButtonGameModeTutorial OnClicked");
		StepUntil(() => SceneManager.GetActiveScene().name == "Level_Tutorial" && Open("MenuPrepare"));
		Send("MenuPrepare OnSkipClicked");
		StepUntil(() => Open("DialogTutor"));
		Assert.Contains("labelTitle: LEARN HOW TO RIDE", Program.Show());
		Send("DialogTutor OnRightButtonClicked");
		StepUntil(() => GameEngineMenuManager.globalMenuManager().CurrentMenu == null && Global.global.playersReady);
	}

	[Fact]
	public void BootAndLoginReachTheMainMenu()
	{
		Boot();

		string screen = Program.Show();
		Assert.Contains("[MenuMain]", screen);
		Assert.Contains("labelVersion: Version 1.0", screen);
		Assert.Contains("labelCoins: 500", screen);
		Assert.DoesNotContain("(spinner)", screen);
	}

	static Skateboard Board { get { return Global.global.game.skateboard; } }

	// The lesson's dialog shows its title over a score set back to 0; it is closed with the stick let go,
	// then the rider goes on to the right (+x), where the lessons' trigger volumes lie.
	static void Lesson(string title)
	{
		StepUntil(() => Open("DialogTutor") && Program.Show().Contains("labelTitle: " + title), 20);
		Assert.Contains("labelScore: 0", Program.Show());
		Do("axis MoveHorizontal 0");
		Send("DialogTutor OnRightButtonClicked");
		StepUntil(() => GameEngineMenuManager.globalMenuManager().CurrentMenu == null);
		Do("axis MoveHorizontal 1");
	}

	// Holds the ollie button from one place to the next.
	static void Ollie(float from, float to)
	{
		StepUntil(() => Board.transform.position.x > from);
		Do("button Ollie 1");
		StepUntil(() => Board.transform.position.x > to);
		Do("button Ollie 0");
	}

	[Fact]
	public void TheTutorialsLessonsPassOnTheirTriggersAndItsFreeRideEndsInTheSummary()
	{
		StartTutorial();
		Assert.True(Global.global.game.isTutor);

		// Ride through the traffic hats; ollie over the first trigger; there, a trick in the air (the
		// lesson's trick, an Indy: the stick to the left) landed before the last; grind the rail; pass the halfpipe's two triggers.
		Do("axis MoveHorizontal 1");
		Lesson("HOW TO OLLIE");
		Ollie(6, 7.5f);
		Lesson("HOW TO DO TRICKS");
		Ollie(6, 7.5f);
		StepUntil(() => Board.inAir);
		Do("axis TrickHorizontal -1");
		StepUntil(() => Global.global.game.GetActiveMessagePoints() > 0);
		Do("axis TrickHorizontal 0");
		Lesson("GRINDING");
		// A short ollie a while after CONTINUE, as a player times it, lands beside the rail and grinds it.
		Step(3.2f);
		Do("button Ollie 1");
		Step(0.1f);
		Do("button Ollie 0");
		Lesson("HALFPIPE");
		Lesson("FREERIDE");

		StepUntil(() => Global.global.hud.IsSummaryOpen(), 65);
		Assert.Contains("labelSummaryResult: TIME UP", Program.Show());
		Send("HUD OnSummaryContinueClicked");
		StepUntil(() => SceneManager.GetActiveScene().name == "Menu" && Open("MenuGameMode"));
	}

	[Fact]
	public void TheTauntPanelsButtonsShowTheChatLines()
	{
		// A training run: the tutorial has no taunts.
		Boot();
		Send("MenuMain OnPlayClicked");
		Send("MenuButtonGameModeQuickGame OnClicked");
		Send("MenuQuickGame OnLevelClicked SkatePark");
		StepUntil(() => SceneManager.GetActiveScene().name == "Level_SkatePark" && Open("MenuPrepare"));
		Send("MenuPrepare OnSkipClicked");
		Send("MenuPrepare StartClicked");
		StepUntil(() => Global.global.hud.buttonTaunt.interactable);
		Send("HUD OnTauntClicked");
		Assert.Contains("labelChatLine: Good luck!", Program.Show());
	}

	[Fact]
	public void PauseThenQuitReturnsToTheMenu()
	{
		StartTutorial();

		Send("HUD OnPauseClicked");
		StepUntil(() => Open("MenuPause"));
		Assert.Equal(0f, Time.timeScale);

		Send("MenuPause OnBackToMenuClicked");
		StepUntil(() => SceneManager.GetActiveScene().name == "Menu" && Open("MenuGameMode"));
		Assert.Equal(1f, Time.timeScale);
	}
}
