// Stand-in for Unity's Animator and ParticleSystem: not Unity's code. Nothing animates or emits; the state is kept.
using System.Collections.Generic;

namespace UnityEngine {
	public class Animator : Behaviour {
		readonly Dictionary<string, int> ints = new Dictionary<string, int>();
		readonly HashSet<string> triggers = new HashSet<string>();
		public float speed = 1f;
		public void Play(string stateName) { }
		public void CrossFade(string stateName, float transitionDuration) { }
		public void SetInteger(string name, int value) { ints[name] = value; }
		public int GetInteger(string name) { int v; ints.TryGetValue(name, out v); return v; }
		public void SetTrigger(string name) { triggers.Add(name); }
		public void ResetTrigger(string name) { triggers.Remove(name); }
	}

	public class ParticleSystem : Component {
		public float startSize = 1f;
		bool playing;
		public bool isPlaying { get { return playing; } }
		public void Play() { playing = true; }
		public void Stop() { playing = false; }
	}
}
