using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// A random 1v1 match between two host processes that meet through the relay, each with its own guest account.
public class OnlineMatchTests
{
	const string Ack = "no active object clock";
	const double Tick = 0.05, Speed = 6;	// each process runs Speed seconds of game time a second

	class Side : IDisposable
	{
		public readonly Process process;
		public readonly List<string> output = new List<string>();
		public int sent, acked;
		int read;

		public Side(string dataPath, string server)
		{
			var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"))
			{ RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
			info.Environment["GAME_DATA_PATH"] = dataPath;
			info.Environment["PHOTON_SERVER"] = server;
			process = Process.Start(info);
			// Read on threads of their own: the thread pool may be short of threads after the other tests.
			foreach (StreamReader reader in new[] { process.StandardOutput, process.StandardError })
				new Thread(() => { string l; while ((l = reader.ReadLine()) != null) if (l == Ack) acked++; else lock (output) output.Add(l); }) { IsBackground = true }.Start();
		}

		public void Send(string line)
		{
			lock (this) try { process.StandardInput.WriteLine(line); process.StandardInput.Flush(); } catch (IOException) { }
		}

		// Waits (wall time) until a line of the output after the last one matched matches pattern; the screen it came with is returned.
		public string Expect(string pattern, DateTime deadline)
		{
			while (DateTime.Now < deadline) {
				lock (output)
					for (; read < output.Count; read++)
						if (Regex.IsMatch(output[read], pattern)) return string.Join("\n", output.Skip(Math.Max(0, read++ - 20)).Take(40));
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

	[Fact]
	public void TwoProcessesPlayARandomMatchAndBothResultScreensShowTheSameWinner()
	{
		string root = Path.Combine(Path.GetTempPath(), "online-match-" + Guid.NewGuid().ToString("N"));
		string server = "127.0.0.1:" + TestRelay.FreePort();
		DateTime deadline = DateTime.Now.AddSeconds(100);
		using (Side a = new Side(Path.Combine(root, "a"), server))
		using (Side b = new Side(Path.Combine(root, "b"), server)) {
			bool running = true;
			// The clock: both processes step their frames at the same pace, so neither outruns the other's messages.
			// A tick is a wait and a message to no one, whose answer tells that the wait is done: a lagging side gets no more.
			string wait = "wait " + (Tick * Speed).ToString(System.Globalization.CultureInfo.InvariantCulture);
			new Thread(() => { while (running) { foreach (Side s in new[] { a, b }) if (s.sent - s.acked < 3) { s.Send(wait); s.Send("send clock tick"); s.sent++; } Thread.Sleep((int)(Tick * 1000)); } }) { IsBackground = true }.Start();
			try {
				foreach (Side s in new[] { a, b }) {
					s.Expect("PushService: registered", deadline);	// logged in and connected to the relay
					s.Send("send MenuMain OnPlayClicked");
					s.Send("send MenuButtonGameModeOnline OnClicked");
					s.Send("send MenuOnlineChallenges OnNextClicked");	// past the welcome panel to the events
				}
				Thread.Sleep(1000);
				foreach (Side s in new[] { a, b }) Assert.Contains("labelEventName: Skate Park Battle", Show(s, "labelPlayers: ", deadline));
				// a opens a room of the event and waits in it; b's search finds it.
				a.Send("send MenuOnlineChallenges OnNextClicked");
				Thread.Sleep(1000);
				Show(a, "LOOKING FOR OPPONENTS", deadline);
				b.Send("send MenuOnlineChallenges OnNextClicked");
				foreach (Side s in new[] { a, b }) {
					s.Expect("Scene reload", deadline);	// the level
					s.Send("send MenuPrepare OnSkipClicked");
					s.Send("send MenuPrepare StartClicked");
				}
				// Both turns of the clock, the summary, then the result screen on each side.
				var result = new Dictionary<Side, string>();
				foreach (Side s in new[] { a, b }) s.Expect("Scene reload", deadline);
				Thread.Sleep(1000);
				foreach (Side s in new[] { a, b }) result[s] = Show(s, "labelTotalPot", deadline);
				string Row(Side s, string row, string label) { return Regex.Match(result[s], "\\[MenuMatchResult\\][^[]*" + row + "\\." + label + ": ([^\\n]*)").Groups[1].Value; }
				// What is previewOwn on one side is previewOther on the other: scores and the winner's label.
				Assert.NotEqual("", Row(a, "previewOwn", "labelScore"));
				foreach (string label in new[] { "labelScore", "labelWinner" }) {
					Assert.Equal(Row(a, "previewOwn", label), Row(b, "previewOther", label));
					Assert.Equal(Row(a, "previewOther", label), Row(b, "previewOwn", label));
				}
			} finally {
				running = false;
			}
		}
		try { Directory.Delete(root, true); } catch (IOException) { }
	}
}
