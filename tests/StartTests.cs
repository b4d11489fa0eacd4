using System;
using System.IO;
using System.Reflection;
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

	[Fact]
	public void TheTutorialStartsAndItsRunEndsInTheSummary()
	{
		StartTutorial();
		Assert.True(Global.global.game.isTutor);

		// The five lessons pass on the level's trigger volumes, which the stand-in has no physics
		// for: the rider is put at the last one, the free ride with its clock.
		typeof(Game).GetField("tutorStep", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Global.global.game, 6);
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
