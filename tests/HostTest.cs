using System;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The game as the host starts it, in a fresh data folder: its scene builders, the typed commands and the screen it shows.
public abstract class HostTest : EngineTest
{
	protected HostTest()
	{
		Program.RegisterScenes();
	}

	public override void Dispose()
	{
		Leave();
		base.Dispose();
	}

	// Ends the game, as its process would, before a new start on the same data.
	protected static void Stop()
	{
		Leave();
		EngineLoop.Reset();
	}

	// The menus leave the account's static events as they do when closed (Reset sends no messages);
	// Photon's client is static: it ends disconnected for the next start.
	static void Leave()
	{
		if (GameEngineMenuManager.globalMenuManager() != null)
			GameEngineMenuManager.globalMenuManager().ShowMenu();
		if (NetworkManager.Instance.IsConnected())
		{
			NetworkManager.Instance.Disconnect();
			for (int i = 0; i < 300 && NetworkManager.Instance.IsConnected(); i++)
			{
				EngineLoop.Step(Program.Frame);
				Thread.Sleep(2);
			}
		}
	}

	// Loads "Menu" and waits for the main menu with the guest logged in.
	protected static void Boot()
	{
		SceneManager.LoadScene("Menu");
		StepUntil(() => Open("MenuMain") && PlayerAccount.Instance.IsUserLoggedIn() && !GameEngineMenuManager.globalMenuManager().CurrentMenu.IsSpinnerActive());
	}

	// Gives up once both that much game time and that much wall time (for the relay's threads) have passed.
	protected static void StepUntil(Func<bool> done, float seconds = 10)
	{
		DateTime end = DateTime.Now.AddSeconds(seconds);
		for (int i = 0; (i < seconds * 60 || DateTime.Now < end) && !done(); i++)
			EngineLoop.Step(Program.Frame);
		Assert.True(done(), "timed out; the screen:\n" + Program.Show());
	}

	protected static void Step(float seconds)
	{
		for (float t = 0; t < seconds; t += Program.Frame) EngineLoop.Step(Program.Frame);
	}

	// A typed command, then one frame.
	protected static void Do(string line)
	{
		float wait;
		Program.Command(line, out wait);
		EngineLoop.Step(Program.Frame);
	}

	protected static void Send(string line)
	{
		Do("send " + line);
	}

	// The screen shows this object selected ("ROW/BUTTON" for a list row's).
	protected static bool Selected(string name)
	{
		return Program.Show().Contains("(selected " + name + ")");
	}

	// The top menu is this one and open.
	protected static bool Open(string menu)
	{
		GameEngineMenuManager manager = GameEngineMenuManager.globalMenuManager();
		return manager != null && manager.CurrentMenu != null && manager.CurrentMenu.name == menu && manager.CurrentMenu.IsOpen;
	}
}
