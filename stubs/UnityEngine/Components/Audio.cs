// Stand-in for Unity's audio (AudioSource, AudioClip, AudioListener): not Unity's code. Nothing sounds; the values are kept.
namespace UnityEngine {
	public class AudioClip : Object {
		/// <summary>Seconds; a blank clip lasts 0.</summary>
		public float length { get; set; }
	}

	public class AudioListener : Behaviour {
		public static float volume = 1f;
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop;
		bool playing;
		float startedAt;

		/// <summary>Played and not stopped, and a looping clip or one whose length has not run out yet.</summary>
		public bool isPlaying { get { return playing && clip != null && (loop || Time.realtimeSinceStartup - startedAt < clip.length); } }
		public void Play() { playing = true; startedAt = Time.realtimeSinceStartup; }
		public void Stop() { playing = false; }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}
}
