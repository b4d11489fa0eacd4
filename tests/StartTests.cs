using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The start as the host runs it: its scene builders, the buttons' messages and the screen it shows.
public class StartTests : IDisposable
{
	readonly string dataPath;

	public StartTests()
	{
		dataPath = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataPath);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
		EngineLoop.Reset();
		Program.RegisterScenes();
	}

	public void Dispose()
	{
		// The menus leave the account's static events as they do when closed; Reset sends no
		// messages.
		if (GameEngineMenuManager.globalMenuManager() != null)
			GameEngineMenuManager.globalMenuManager().ShowMenu();
		// Photon's client is static: it ends disconnected for the next test.
		if (NetworkManager.Instance.IsConnected())
		{
			NetworkManager.Instance.Disconnect();
			for (int i = 0; i < 300 && NetworkManager.Instance.IsConnected(); i++)
			{
				EngineLoop.Step(Program.Frame);
				System.Threading.Thread.Sleep(2);
			}
		}
		EngineLoop.Reset();
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
	}

	static void StepUntil(Func<bool> done, float seconds = 10)
	{
		for (int i = 0; i < seconds * 60 && !done(); i++)
			EngineLoop.Step(Program.Frame);
		Assert.True(done(), "timed out; the screen:\n" + Program.Show());
	}

	static void Send(string line)
	{
		float wait;
		Program.Command("send " + line, out wait);
		EngineLoop.Step(Program.Frame);
	}

	static bool Open(string menu)
	{
		GameEngineMenuManager manager = GameEngineMenuManager.globalMenuManager();
		return manager != null && manager.CurrentMenu != null && manager.CurrentMenu.name == menu && manager.CurrentMenu.IsOpen;
	}

	static void Boot()
	{
		SceneManager.LoadScene("Menu");
		StepUntil(() => Open("MenuMain") && PlayerAccount.Instance.IsUserLoggedIn() && !GameEngineMenuManager.globalMenuManager().CurrentMenu.IsSpinnerActive());
	}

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
