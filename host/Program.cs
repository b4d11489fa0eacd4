// The start: does the Unity player's part (for now: runs the engine loop at 60 frames a second of game time).
using System.Threading;
using UnityEngine;

public static class Program {
	public static void Main(string[] args) {
		const float frame = 1f / 60f;
		while (true) {
			EngineLoop.Step(frame);
			Thread.Sleep(16);
		}
	}
}
