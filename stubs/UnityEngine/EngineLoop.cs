// Stand-in for the Unity player's main loop: not Unity's code. The host and the tests drive it.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public static class EngineLoop {
		static readonly Queue<Action> posted = new Queue<Action>();
		static readonly object gate = new object();

		/// <summary>Queues a callback that runs on the engine's frame, during the next Step (any thread may call it).</summary>
		public static void Post(Action action) {
			lock (gate) posted.Enqueue(action);
		}

		static void RunPosted() {
			List<Action> now;
			lock (gate) { now = new List<Action>(posted); posted.Clear(); }
			foreach (Action a in now) a();
		}

		/// <summary>Runs one frame of dt seconds.</summary>
		public static void Step(float dt) {
			RunPosted();
		}
	}
}
