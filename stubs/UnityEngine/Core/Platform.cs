// Stand-in for Unity's Application, Screen, Input, Debug, PlayerPrefs, WWW and SystemInfo: not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine {
	/// <summary>
	/// Imitates Unity's platform services with fixed answers and local files. Application reports
	/// an Android player. persistentDataPath, and the PlayerPrefs JSON and device id kept under it,
	/// are real folders and files on disk. Input holds whatever state the host sets, Debug writes
	/// to the console, and WWW always fails one frame after it is made.
	/// </summary>
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32 }
	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
	public enum SystemLanguage { Arabic = 1, Chinese = 6, Czech = 7, Danish = 8, Dutch = 9, English = 10, Finnish = 13, French = 14, German = 15, Greek = 16, Hungarian = 18, Italian = 21, Japanese = 22, Korean = 23, Norwegian = 25, Polish = 26, Portuguese = 27, Russian = 30, Spanish = 34, Swedish = 35, Turkish = 37, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
	public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }
	public sealed class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public static class Application {
		/// <summary>
		/// Always Android in this stub, whatever machine runs it, where Unity names the platform
		/// actually running; isEditor, version, systemLanguage and internetReachability below are
		/// likewise fixed here.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isMobilePlatform { get { return true; } }
		public static bool isConsolePlatform { get { return false; } }
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = -1;
		public static string version { get { return "1.0"; } }
		public static string unityVersion { get { return "5.6.0"; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }
		/// <summary>GAME_DATA_PATH, else "persistent" under the working folder; created on first use.</summary>
		public static string persistentDataPath {
			get {
				string p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
				Directory.CreateDirectory(p);
				return p;
			}
		}
		public static string temporaryCachePath { get { string p = Path.Combine(persistentDataPath, "cache"); Directory.CreateDirectory(p); return p; } }
		public static string dataPath { get { return AppContext.BaseDirectory; } }
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
		/// <summary>Set by Quit; the host ends when it sees it (or on EngineLoop.QuitRequested).</summary>
		public static bool quitRequested { get; internal set; }

		/// <summary>
		/// Only writes the address to standard output; Unity hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL: " + url); }
		/// <summary>
		/// Unlike Unity, which ends the player, this only marks quitRequested, sends
		/// OnApplicationQuit to active behaviours that are not destroyed, and raises the loop's
		/// quit; a second call does nothing.
		/// </summary>
		public static void Quit() {
			if (quitRequested) return;
			quitRequested = true;
			foreach (MonoBehaviour mb in CoreLife.behaviours.ToArray()) if (!mb.destroyed && mb.go.activeInHierarchy) CoreLife.Call(mb, "OnApplicationQuit");
			EngineLoop.RaiseQuit();
		}
	}

	public static class Screen {
		/// <summary>
		/// Width, height and the other screen values are plain settable properties with fixed
		/// starting values here, and SetResolution only stores its arguments; in Unity width and
		/// height are read-only and follow the real display.
		/// </summary>
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static float dpi { get; set; } = 320f;
		public static bool fullScreen { get; set; } = true;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
	}

	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
	public struct Touch {
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 rawPosition { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode {
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3
	}

	/// <summary>Input: key, mouse, touch and axis state, set through SetKey, SetMouseButton, SetMousePosition, SetTouches and SetAxis; the host drives the controller through Rewired and sets none of them.</summary>
	public static class Input {
		static readonly Dictionary<KeyCode, int> held = new Dictionary<KeyCode, int>(), released = new Dictionary<KeyCode, int>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static Touch[] touchList = new Touch[0];
		static Vector3 mouse = new Vector3(0, 0, 0);
		static int Frame { get { return EngineLoop.inStep ? Time.frameCount : Time.frameCount + 1; } }

		/// <summary>Presses or releases a key: GetKeyDown/GetKeyUp are true during the frame that sees the change.</summary>
		public static void SetKey(KeyCode key, bool pressed) {
			if (pressed && !held.ContainsKey(key)) held[key] = Frame;
			else if (!pressed && held.Remove(key)) released[key] = Frame;
		}
		public static void SetMouseButton(int button, bool pressed) { SetKey(KeyCode.Mouse0 + button, pressed); }
		public static void SetMousePosition(Vector3 position) { mouse = position; }
		public static void SetTouches(params Touch[] touches) { touchList = touches ?? new Touch[0]; }
		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
		internal static void Reset() { held.Clear(); released.Clear(); axes.Clear(); touchList = new Touch[0]; mouse = new Vector3(0, 0, 0); }

		public static bool GetKey(KeyCode key) { return held.ContainsKey(key); }
		public static bool GetKeyDown(KeyCode key) { return held.TryGetValue(key, out int f) && f == Time.frameCount; }
		public static bool GetKeyUp(KeyCode key) { return released.TryGetValue(key, out int f) && f == Time.frameCount; }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		public static bool anyKey { get { return held.Count > 0; } }
		public static bool anyKeyDown { get { foreach (int f in held.Values) if (f == Time.frameCount) return true; return false; } }
		public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }
		/// <summary>
		/// Same as GetAxis here, since neither applies any smoothing; in Unity GetAxis is smoothed
		/// and GetAxisRaw is not.
		/// </summary>
		public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
		public static Vector3 mousePosition { get { return mouse; } }
		public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
		public static int touchCount { get { return touchList.Length; } }
		public static Touch GetTouch(int index) { return touchList[index]; }
		public static bool multiTouchEnabled { get; set; } = true;
		public static bool touchSupported { get { return true; } }
	}

	public static class Debug {
		/// <summary>
		/// Always false here; in Unity it is true in the editor and in development builds.
		/// </summary>
		public static bool isDebugBuild { get { return false; } }
		public static void Log(object message) { Console.Out.WriteLine(Str(message)); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarning(object message) { Console.Out.WriteLine("Warning: " + Str(message)); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + Str(message)); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
		public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
		public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) LogError("Assertion failed: " + Str(message)); }
		/// <summary>
		/// Does nothing here; in Unity it pauses the editor.
		/// </summary>
		public static void Break() { }
		static string Str(object m) { return m == null ? "Null" : m.ToString(); }
	}

	/// <summary>Kept as JSON in persistentDataPath/playerprefs.json, written on every change; re-read when the folder changes.</summary>
	public static class PlayerPrefs {
		static JObject data;
		static string loadedFrom;
		static readonly object gate = new object();

		static JObject Data {
			get {
				string file = Path.Combine(Application.persistentDataPath, "playerprefs.json");
				if (data == null || file != loadedFrom) {
					loadedFrom = file;
					data = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
				}
				return data;
			}
		}
		internal static void Reload() { lock (gate) data = null; }
		static void Put(string key, JToken v) { lock (gate) { Data[key] = v; Save(); } }
		static JToken Get(string key, JTokenType type) { lock (gate) { JToken t = Data[key]; return t != null && t.Type == type ? t : null; } }

		public static void SetInt(string key, int value) { Put(key, new JValue((long)value)); }
		public static void SetFloat(string key, float value) { Put(key, new JValue((double)value)); }
		public static void SetString(string key, string value) { Put(key, new JValue(value ?? "")); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { JToken t = Get(key, JTokenType.Integer); return t != null ? (int)t : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { JToken t = Get(key, JTokenType.Float); return t != null ? (float)t : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { JToken t = Get(key, JTokenType.String); return t != null ? (string)t : defaultValue; }
		public static bool HasKey(string key) { lock (gate) return Data[key] != null; }
		public static void DeleteKey(string key) { lock (gate) { if (Data.Remove(key)) Save(); } }
		public static void DeleteAll() { lock (gate) { Data.RemoveAll(); Save(); } }
		public static void Save() { lock (gate) File.WriteAllText(Path.Combine(Application.persistentDataPath, "playerprefs.json"), Data.ToString()); }
	}

	/// <summary>There is no internet here: every request ends with an error on the next frame.</summary>
	public class WWW : CustomYieldInstruction, IDisposable {
		readonly int frame;
		public WWW(string url) { this.url = url; frame = Time.frameCount; }
		public WWW(string url, byte[] postData) : this(url) { }
		public WWW(string url, WWWForm form) : this(url) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url) { }
		public string url { get; private set; }
		public bool isDone { get { return Time.frameCount > frame; } }
		public float progress { get { return isDone ? 1f : 0f; } }
		public string error { get { return isDone ? "Cannot resolve destination host" : null; } }
		public string text { get { return ""; } }
		public byte[] bytes { get { return new byte[0]; } }
		public Texture2D texture { get { return null; } }
		public Dictionary<string, string> responseHeaders { get { return new Dictionary<string, string>(); } }
		public override bool keepWaiting { get { return !isDone; } }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s); }
		public void Dispose() { }
	}
	public class WWWForm {
		readonly Dictionary<string, string> fields = new Dictionary<string, string>();
		public void AddField(string fieldName, string value) { fields[fieldName] = value; }
		public void AddField(string fieldName, int i) { fields[fieldName] = i.ToString(); }
		public Dictionary<string, string> headers { get { return new Dictionary<string, string>(); } }
		public byte[] data { get { return new byte[0]; } }
	}

	public static class SystemInfo {
		/// <summary>A stable id kept in persistentDataPath/device_id, so a second start is the same device.</summary>
		public static string deviceUniqueIdentifier {
			get {
				string file = Path.Combine(Application.persistentDataPath, "device_id");
				if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
				return File.ReadAllText(file).Trim();
			}
		}
		public static string deviceModel { get { return "Stand-in Device"; } }
		public static string deviceName { get { return "Stand-in"; } }
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
		public static string operatingSystem { get { return "Android OS (stand-in)"; } }
		public static int systemMemorySize { get { return 2048; } }
		public static int graphicsMemorySize { get { return 512; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
	}
}
