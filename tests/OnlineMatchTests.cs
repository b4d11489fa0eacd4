using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// Random 1v1 matches between two host processes that meet through the relay, each with its own guest account:
// a high score event in which each side lands a trick in its turn, and a domination event in which one side takes a ramp.
public class OnlineMatchTests
{
	const string Ack = "no active object clock";
	const double Tick = 0.05, Speed = 6;	// each process runs Speed seconds of game time a second

	class Side : IDisposable
	{
		public readonly Process process;
		public readonly List<string> output = new List<string>();
		public int sent, acked;
		public string last;	// the line Expect matched last
		int read;

		public Side(string dataPath, string server, string state = null)
		{
			var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"))
			{ RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
			info.Environment["GAME_DATA_PATH"] = dataPath;
			info.Environment["PHOTON_SERVER"] = server;
			if (state != null) info.Environment["PLAYFAB_STATE"] = state;
			process = Process.Start(info);
			// Read on threads of their own: the thread pool may be short of threads after the other tests.
			foreach (StreamReader reader in new[] { process.StandardOutput, process.StandardError })
				new Thread(() => { string l; while ((l = reader.ReadLine()) != null) if (l == Ack) acked++; else lock (output) output.Add(l); }) { IsBackground = true }.Start();
		}

		public void Send(string line)
		{
			lock (this) try { process.StandardInput.WriteLine(line); process.StandardInput.Flush(); } catch (IOException) { }
		}

		// Waits (wall time) until a line of the output after the last one matched matches pattern; its screen up to it is returned.
		public string Expect(string pattern, DateTime deadline)
		{
			while (DateTime.Now < deadline) {
				lock (output)
					for (; read < output.Count; read++)
						if (Regex.IsMatch(output[read], pattern)) {
							last = output[read];
							int from = Math.Max(0, output.FindLastIndex(read, l => l.StartsWith("scene ")));
							return string.Join("\n", output.Skip(from).Take(++read - from));
						}
				Thread.Sleep(20);
			}
			throw new TimeoutException(sent + " ticks; no '" + pattern + "' in:\n" + string.Join("\n", output.Skip(Math.Max(0, output.Count - 60))));
		}

		public void Dispose()
		{
			if (!process.HasExited) process.Kill(true);
			process.Dispose();
		}
	}

	// Shows the screen and returns it once its line matching last has come.
	static string Show(Side side, string last, DateTime deadline)
	{
		side.Send("show");
		return side.Expect(last, deadline);
	}

	// Shows the screen, again each second, until a line of it matches pattern; returns that line.
	static string ShowUntil(Side side, string pattern, DateTime deadline)
	{
		for (;;) {
			side.Send("show");
			try { side.Expect(pattern, DateTime.Now.AddSeconds(1) < deadline ? DateTime.Now.AddSeconds(1) : deadline); return side.last; }
			catch (TimeoutException) { if (DateTime.Now >= deadline) throw; }
		}
	}

	static int Number(string line)
	{
		return int.Parse(line.Substring(line.LastIndexOf(' ') + 1));
	}

	// Waits until the side's own clock runs (its turn), then types the commands in one go, so that no tick comes between them.
	static void PlayTurn(Side side, DateTime deadline, params string[] commands)
	{
		ShowUntil(side, "^  labelTime: (1:[0-2]|0:[1-5])\\d$", deadline);
		side.Send(string.Join("\n", commands));
	}

	// A high ollie, then Up held that long (the longer, the more points) and let go before the landing.
	static string[] Trick(string hold)
	{
		return new[] { "button Ollie 1", "wait 0.4", "button Ollie 0", "wait 0.3", "axis TrickVertical 1", "wait " + hold, "axis TrickVertical 0", "wait 3" };
	}

	// The clock: both processes step their frames at the same pace, so neither outruns the other's messages.
	// A tick is a wait and a message to no one, whose answer tells that the wait is done: a lagging side gets no more.
	static void StartClock(Side a, Side b, Func<bool> running)
	{
		string wait = "wait " + (Tick * Speed).ToString(System.Globalization.CultureInfo.InvariantCulture);
		new Thread(() => { while (running()) { foreach (Side s in new[] { a, b }) if (s.sent - s.acked < 3) { s.Send(wait); s.Send("send clock tick"); s.sent++; } Thread.Sleep((int)(Tick * 1000)); } }) { IsBackground = true }.Start();
	}

	// Both sides open the online events, go eventPage pages on, a opens a room of that event and b's search finds it; both
	// skip the intro and start, play plays the turns, and the result screen on each side is returned once both turns are over.
	static Dictionary<string, string> PlayMatch(int eventPage, string eventName, Action<Side, Side, DateTime> play)
	{
		string root = Path.Combine(Path.GetTempPath(), "online-match-" + Guid.NewGuid().ToString("N"));
		string server = "127.0.0.1:" + TestRelay.FreePort();
		DateTime deadline = DateTime.Now.AddSeconds(300);
		var result = new Dictionary<string, string>();
		using (Side a = new Side(Path.Combine(root, "a"), server))
		using (Side b = new Side(Path.Combine(root, "b"), server)) {
			bool running = true;
			StartClock(a, b, () => running);
			try {
				foreach (Side s in new[] { a, b }) {
					s.Expect("PushService: registered", deadline);	// logged in and connected to the relay
					s.Send("send MenuMain OnPlayClicked");
					s.Send("send MenuButtonGameModeOnline OnClicked");
					s.Send("send MenuOnlineChallenges OnNextClicked");	// past the welcome panel to the events
				}
				Thread.Sleep(1000);
				foreach (Side s in new[] { a, b }) {
					Assert.Contains("labelEventName: " + eventName, Show(s, "labelEventSmall: ", deadline));
					for (int i = 0; i < eventPage; i++) s.Send("send scrollViewEvents Next");	// a swipe to the next event
					ShowUntil(s, "buttonLabelNext: PLAY", deadline);	// its lobby joined
				}
				// a opens a room of the event and waits in it; b's search finds it.
				a.Send("send MenuOnlineChallenges OnNextClicked");
				Thread.Sleep(1000);
				Show(a, "LOOKING FOR OPPONENTS", deadline);
				// b presses the selected PLAY with the controller.
				b.Send("button UISubmit 1");
				b.Send("button UISubmit 0");
				foreach (Side s in new[] { a, b }) {
					s.Expect("Scene reload", deadline);	// the level
					s.Send("send MenuPrepare OnSkipClicked");
					s.Send("send MenuPrepare StartClicked");
				}
				// a, the room's master, has the first turn.
				play(a, b, deadline);
				// Both turns of the clock, the summary, then the result screen on each side.
				foreach (Side s in new[] { a, b }) s.Expect("Scene reload", deadline);
				Thread.Sleep(1000);
				result["a"] = Show(a, "labelTotalPot", deadline);
				result["b"] = Show(b, "labelTotalPot", deadline);
			} finally {
				running = false;
			}
		}
		try { Directory.Delete(root, true); } catch (IOException) { }
		return result;
	}

	// A label of a player's row on the result screen ("" when it is not shown).
	static string Row(string screen, string row, string label)
	{
		return Regex.Match(screen, "\\[MenuMatchResult\\][^[]*" + row + "\\." + label + ": ([^\\n]*)").Groups[1].Value;
	}

	// What is previewOwn on one side is previewOther on the other: the scores and the winner's label; exactly one side is the winner.
	static void BothResultScreensAgree(Dictionary<string, string> result)
	{
		foreach (string label in new[] { "labelScore", "labelWinner" }) {
			Assert.Equal(Row(result["a"], "previewOwn", label), Row(result["b"], "previewOther", label));
			Assert.Equal(Row(result["a"], "previewOther", label), Row(result["b"], "previewOwn", label));
		}
		Assert.Single(new[] { "previewOwn", "previewOther" }, row => Row(result["a"], row, "labelWinner") == "WINNER");
	}

	[Fact]
	public void EachSideSeesTheOthersLandedTrickScoreAndBothResultScreensShowTheSameWinner()
	{
		int scoreA = 0, scoreB = 0;
		Dictionary<string, string> result = PlayMatch(0, "Skate Park Battle", (a, b, deadline) => {
			PlayTurn(a, deadline, Trick("0.5"));
			scoreA = Number(ShowUntil(a, "^  labelScore: [1-9]", deadline));
			ShowUntil(b, "^  labelOpponentScore: " + scoreA + "$", deadline);
			// b holds its trick longer: more points.
			PlayTurn(b, deadline, Trick("0.9"));
			scoreB = Number(ShowUntil(b, "^  labelScore: [1-9]", deadline));
			ShowUntil(a, "^  labelOpponentScore: " + scoreB + "$", deadline);
		});
		Assert.True(scoreB > scoreA);
		Assert.Equal(scoreA.ToString(), Row(result["a"], "previewOwn", "labelScore"));
		Assert.Equal(scoreB.ToString(), Row(result["a"], "previewOther", "labelScore"));
		Assert.Equal("WINNER", Row(result["b"], "previewOwn", "labelWinner"));
		BothResultScreensAgree(result);
	}

	[Fact]
	public void ADominationMatchsRampTakenOverByOneSideShowsItsOwnerAndScoreOnBothSides()
	{
		// The domination event is the third (after the Harbour's, locked at rank 0); Ramp1 lies on the right (-z) of the start.
		Dictionary<string, string> result = PlayMatch(2, "Skate Park Domination", (a, b, deadline) => {
			PlayTurn(a, deadline, new[] { "axis MoveVertical -1", "wait 2", "axis MoveVertical 0" }.Concat(Trick("0.5")).ToArray());
			// a's own colour (blue) and a point for a; the opponent's colour (red) and a point for the opponent on b.
			ShowUntil(a, "^  Ramp1: 103,215,255$", deadline);
			Assert.Equal("  Ramp2: not taken", ShowUntil(a, "^  Ramp2: ", deadline));
			Assert.Equal(1, Number(ShowUntil(a, "^  labelScore: ", deadline)));
			ShowUntil(b, "^  Ramp1: 251,131,131$", deadline);
			Assert.Equal(1, Number(ShowUntil(b, "^  labelOpponentScore: ", deadline)));
			Assert.Equal(0, Number(ShowUntil(b, "^  labelScore: ", deadline)));
		});
		Assert.Equal("1", Row(result["a"], "previewOwn", "labelScore"));
		Assert.Equal("0", Row(result["a"], "previewOther", "labelScore"));
		Assert.Equal("WINNER", Row(result["a"], "previewOwn", "labelWinner"));
		BothResultScreensAgree(result);
	}

	[Fact]
	public void AFriendsChallengeAcceptedOnAnEventLockedForThePlayerIsNotStarted()
	{
		// Friends SkaterA, of rank 8, and SkaterB, of rank 0, on one title; each device logs in as its own.
		string root = Path.Combine(Path.GetTempPath(), "online-match-" + Guid.NewGuid().ToString("N")), state = Path.Combine(root, "playfab.json");
		string server = "127.0.0.1:" + TestRelay.FreePort();
		string[] accounts = new[] { "A", "B" }.Select(n => "{\"PlayFabId\":\"SKATER" + n + "\",\"AndroidDeviceId\":\"dev" + n + "\",\"DisplayName\":\"Skater" + n
			+ "\",\"Created\":\"2024-01-01T00:00:00Z\",\"Currencies\":{\"CN\":500,\"CA\":10,\"SF\":0},\"Friends\":[\"SKATER" + (n == "A" ? "B" : "A") + "\"],\"Stats\":{\"XP\":{\"Value\":" + (n == "A" ? 5000 : 0) + "}}}").ToArray();
		foreach (string n in new[] { "A", "B" }) {
			Directory.CreateDirectory(Path.Combine(root, n));
			File.WriteAllText(Path.Combine(root, n, "GameEngineStorage.json"), "{\"PlayFab_DeviceID\":\"dev" + n + "\"}");
		}
		File.WriteAllText(state, "{\"Accounts\":[" + string.Join(",", accounts) + "]}");
		DateTime deadline = DateTime.Now.AddSeconds(300);
		using (Side a = new Side(Path.Combine(root, "A"), server, state))
		using (Side b = new Side(Path.Combine(root, "B"), server, state)) {
			bool running = true;
			StartClock(a, b, () => running);
			try {
				foreach (Side s in new[] { a, b }) s.Expect("PushService: registered", deadline);
				// b plays the tutorial and sees the shop, so a challenge can be shown once its notifications are closed.
				b.Send("send MenuMain OnPlayClicked\nwait 1\nsend MenuButtonGameModeTutorial OnClicked\nwait 2\nsend MenuPrepare OnSkipClicked\nwait 1\nsend DialogTutor OnRightButtonClicked\nwait 1"
					+ "\nsend HUD OnPauseClicked\nwait 1\nsend MenuPause OnBackToMenuClicked\nwait 3\nsend MenuButtonGameModeReward OnClicked\nwait 2\nsend MenuShop OnBackClicked\nwait 2"
					+ string.Concat(Enumerable.Repeat("\nsend MenuNotificationPopup OnBackClicked\nwait 2", 10)));
				// a waits in the Harbour's lobby (the second event, from rank 3) and challenges b from its friends.
				a.Send("send MenuMain OnPlayClicked\nsend MenuButtonGameModeOnline OnClicked\nwait 2\nsend MenuOnlineChallenges OnNextClicked\nwait 2\nsend scrollViewEvents Next");
				ShowUntil(a, "buttonLabelNext: PLAY", deadline);
				a.Send("send MenuOnlineChallenges OnPlayWithFriendClicked");
				ShowUntil(a, "labelChallenge: CHALLENGE", deadline);
				a.Send("click buttonChallenge");
				ShowUntil(b, "labelEvent: Harbour Battle", deadline);
				b.Send("send MenuChallengeRequest OnAcceptClicked");
				// b joins the event's lobby and stays on it, locked.
				ShowUntil(b, "labelPlayers: 2 players", deadline);
				Thread.Sleep(3000);
				b.Send("show\nsend end mark");
				string screen = b.Expect("no active object end", deadline);
				Assert.StartsWith("scene Menu", screen);
				Assert.Contains("buttonLabelNext: LOCKED", screen);
			} finally {
				running = false;
			}
		}
		try { Directory.Delete(root, true); } catch (IOException) { }
	}
}
