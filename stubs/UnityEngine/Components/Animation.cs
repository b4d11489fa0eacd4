// Stand-in for Unity's Animator and ParticleSystem: not Unity's code. Nothing animates or emits; the state is kept.
using System.Collections.Generic;

namespace UnityEngine {
	public class Animator : Behaviour {
		// Parameters are run-time state: a copy starts with none.
		[System.NonSerialized] Dictionary<string, int> ints;
		[System.NonSerialized] HashSet<string> triggers;
		Dictionary<string, int> Ints { get { return ints ?? (ints = new Dictionary<string, int>()); } }
		HashSet<string> Triggers { get { return triggers ?? (triggers = new HashSet<string>()); } }
		public void Play(string stateName) { }
		public void CrossFade(string stateName, float transitionDuration) { }
		public void SetInteger(string name, int value) { Ints[name] = value; }
		public int GetInteger(string name) { int v; Ints.TryGetValue(name, out v); return v; }
		public void SetTrigger(string name) { Triggers.Add(name); }
		public void ResetTrigger(string name) { Triggers.Remove(name); }
		public bool GetBool(string name) { return Triggers.Contains(name); }
	}

	public class ParticleSystem : Component {
		public float startSize = 1f;
		bool playing;
		public bool isPlaying { get { return playing; } }
		public void Play() { playing = true; }
		public void Stop() { playing = false; }
	}
}
