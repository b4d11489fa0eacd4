// Stand-in for Unity's SceneManager, Scene and AsyncOperation: not Unity's code. Scenes are built by the builders registered with EngineLoop.RegisterScene.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	/// <summary>
	/// Loads scenes by name from the builders registered with EngineLoop. A load destroys every
	/// root outside DontDestroyOnLoad, builds the new scene with Awake held back until wiring ends,
	/// then fires the unload, active-change and loaded events.
	/// </summary>
	public class AsyncOperation : YieldInstruction {
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }
		public event Action<AsyncOperation> completed;
		internal string scene;
		internal int frame;
		internal void Finish() { progress = 1f; isDone = true; completed?.Invoke(this); }
	}
}

namespace UnityEngine.SceneManagement {
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene {
		readonly string sceneName;
		internal Scene(string name) { sceneName = name; }
		public string name { get { return sceneName; } }
		public bool isLoaded { get { return sceneName != null; } }
		public int buildIndex { get { return -1; } }
		public bool IsValid() { return sceneName != null; }
		public GameObject[] GetRootGameObjects() { string n = sceneName; return CoreLife.live.FindAll(g => !g.destroyed && g.tr.parent == null && g.sceneName == n).ToArray(); }
		public static bool operator ==(Scene a, Scene b) { return a.sceneName == b.sceneName; }
		public static bool operator !=(Scene a, Scene b) { return a.sceneName != b.sceneName; }
		public override bool Equals(object o) { return o is Scene s && s == this; }
		public override int GetHashCode() { return sceneName == null ? 0 : sceneName.GetHashCode(); }
	}

	public static class SceneManager {
		internal static string activeName = "";
		static string pending;
		static readonly List<AsyncOperation> loading = new List<AsyncOperation>();

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		public static int sceneCount { get { return 1; } }
		public static Scene GetActiveScene() { return new Scene(activeName); }

		/// <summary>Inside a frame the load happens at the end of that frame (as in Unity); outside one (host start, tests) at once.</summary>
		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		/// <summary>
		/// The mode is ignored: every load replaces the scene as Single does, sceneCount is always
		/// 1 and buildIndex always -1.
		/// </summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode) {
			if (!Known(sceneName)) return;
			if (EngineLoop.inStep) pending = sceneName; else Load(sceneName);
		}
		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
			if (!Known(sceneName)) return null;
			var op = new AsyncOperation { scene = sceneName, frame = Time.frameCount };
			loading.Add(op);
			return op;
		}
		static bool Known(string name) {
			if (name != null && EngineLoop.scenes.ContainsKey(name)) return true;
			Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
			return false;
		}

		internal static void EndOfFrame() {
			foreach (AsyncOperation op in loading.ToArray()) {
				if (Time.frameCount <= op.frame) continue;
				op.progress = 0.9f;
				if (!op.allowSceneActivation) continue;
				loading.Remove(op);
				if (pending == op.scene) pending = null;
				Load(op.scene);
				op.Finish();
			}
			if (pending != null) { string n = pending; pending = null; Load(n); }
		}

		static void Load(string name) {
			Scene old = GetActiveScene();
			foreach (GameObject go in CoreLife.live.ToArray())
				if (!go.destroyed && go.tr.parent == null && go.sceneName != "DontDestroyOnLoad") CoreLife.DestroyNow(go);
			sceneUnloaded?.Invoke(old);
			activeName = name;
			Time.levelLoadTime = Time.time;
			Build(EngineLoop.scenes[name]);
			activeSceneChanged?.Invoke(old, GetActiveScene());
			sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
		}

		// Runs a builder with Awake held back, wires every object of the scene, then sends Awake/OnEnable.
		internal static void Build(Action builder) {
			CoreLife.deferDepth++;
			try {
				CoreLife.Guard(builder);
				foreach (GameObject root in CoreLife.live.ToArray()) if (!root.destroyed && root.tr.parent == null && root.sceneName == activeName) SceneWiring.Wire(root);
			} finally { CoreLife.deferDepth--; }
			foreach (GameObject root in CoreLife.live.ToArray()) if (!root.destroyed && root.tr.parent == null) CoreLife.Activate(root);
		}

		internal static void Reset() { activeName = ""; pending = null; loading.Clear(); }
	}
}
