// Stand-in for the Unity player's main loop, lifecycle messages, coroutines and Time: not Unity's code. The host and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public static class EngineLoop {
		static readonly Queue<Action> posted = new Queue<Action>();
		static readonly object gate = new object();
		internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static bool inStep;

		/// <summary>Raised on each fixed step (argument: Time.fixedDeltaTime) before the FixedUpdate messages.</summary>
		public static event Action<float> FixedStep;
		/// <summary>Raised once when Application.Quit is called (after OnApplicationQuit); the host ends on it.</summary>
		public static event Action QuitRequested;

		/// <summary>Queues a callback that runs on the engine's frame, during the next Step (any thread may call it).</summary>
		public static void Post(Action action) { lock (gate) posted.Enqueue(action); }

		/// <summary>Registers the builder that creates a scene's root objects when SceneManager loads that name.</summary>
		public static void RegisterScene(string name, Action builder) { scenes[name] = builder; }

		static void RunPosted() {
			List<Action> now;
			lock (gate) { now = new List<Action>(posted); posted.Clear(); }
			foreach (Action a in now) CoreLife.Guard(a);
		}

		/// <summary>Runs one frame of dt seconds (unscaled).</summary>
		public static void Step(float dt) {
			inStep = true;
			try {
				Time.BeginFrame(dt);
				RunPosted();
				float fdt = Time.fixedDeltaTime;
				if (fdt > 0f) {
					Time.fixedAccum = Math.Min(Time.fixedAccum + Time.deltaTime, Math.Max(Time.maximumDeltaTime, fdt));
					while (Time.fixedAccum >= fdt - 1e-7f) {
						Time.fixedAccum -= fdt;
						Time.inFixed = true;
						Time.fixedTime += fdt;
						try {
							Action<float> fs = FixedStep;
							if (fs != null) CoreLife.Guard(() => fs(fdt));
							CoreLife.Broadcast("FixedUpdate");
							CoreCoroutines.Run(CoreCoroutines.Phase.Fixed);
						} finally { Time.inFixed = false; }
					}
				}
				// StartAll runs only after the fixed steps, so a behaviour that has not started
				// gets no FixedUpdate in its first frame. Unity calls Start before that frame's
				// first FixedUpdate.
				CoreLife.StartAll();
				CoreLife.Broadcast("Update");
				CoreCoroutines.Run(CoreCoroutines.Phase.Frame);
				CoreLife.RunTimers();
				CoreLife.Broadcast("LateUpdate");
				CoreCoroutines.Run(CoreCoroutines.Phase.EndOfFrame);
				// Pending destroys are carried out only after the WaitForEndOfFrame coroutines, so
				// those coroutines still see objects destroyed this frame. Unity finishes
				// destruction after the Update loop and before rendering, which is before
				// end-of-frame coroutines resume.
				CoreLife.RunDestroys();
				SceneManagement.SceneManager.EndOfFrame();
				RunPosted();
			} finally { inStep = false; }
		}

		/// <summary>Raised first by Reset, for the stand-ins that keep static state (Photon's client).</summary>
		public static event Action Resetting;

		internal static void RaiseQuit() { Action q = QuitRequested; if (q != null) q(); }

		/// <summary>For tests: drops every object (no messages), queues, timers, coroutines, time, scene state, input and cached assets.</summary>
		public static void Reset() {
			Action resetting = Resetting;
			if (resetting != null) resetting();
			lock (gate) posted.Clear();
			foreach (GameObject go in CoreLife.live) { go.destroyed = true; foreach (Component c in go.comps) c.destroyed = true; }
			foreach (ScriptableObject so in CoreLife.assets) so.destroyed = true;
			CoreLife.live.Clear(); CoreLife.behaviours.Clear(); CoreLife.assets.Clear(); CoreLife.timers.Clear(); CoreLife.pendingDestroys.Clear();
			CoreCoroutines.all.Clear();
			Time.Reset();
			SceneManagement.SceneManager.Reset();
			Resources.Clear();
			Input.Reset();
			Application.quitRequested = false;
			PlayerPrefs.Reload();
		}
	}

	// The object registry and the lifecycle messages.
	internal static class CoreLife {
		internal static readonly List<GameObject> live = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<ScriptableObject> assets = new List<ScriptableObject>();
		internal static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		internal static readonly List<Timer> timers = new List<Timer>();
		internal static int templateDepth, deferDepth;
		internal class Timer { internal MonoBehaviour owner; internal string method; internal float due, rate; }

		internal static void Guard(Action a) {
			try { a(); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (Exception e) { Debug.LogException(e); }
		}
		internal static object Call(object target, string method) {
			MethodInfo m = CoreMessages.Find(target.GetType(), method, 0);
			if (m == null) return null;
			object r = null;
			Guard(() => r = m.Invoke(target, null));
			return r;
		}

		internal static void Created(Component c) {
			if (c is MonoBehaviour mb && deferDepth == 0 && c.go.activeInHierarchy) { Awaken(mb); if (mb.on) Enable(mb); }
		}
		static void Awaken(MonoBehaviour mb) { if (mb.awoken) return; mb.awoken = true; Call(mb, "Awake"); }
		internal static void Enable(MonoBehaviour mb) { if (mb.enableSent || mb.destroyed) return; mb.enableSent = true; Call(mb, "OnEnable"); }
		internal static void Disable(MonoBehaviour mb) { if (!mb.enableSent) return; mb.enableSent = false; Call(mb, "OnDisable"); }

		internal static void Activate(GameObject go) {
			if (deferDepth > 0 || !go.activeInHierarchy) return;
			foreach (Component c in go.comps.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed && go.activeInHierarchy) { Awaken(mb); if (mb.on && go.activeInHierarchy) Enable(mb); }
			foreach (Transform ch in go.tr.children.ToArray()) if (ch.go.self) Activate(ch.go);
		}
		internal static void Deactivate(GameObject go) {
			foreach (Component c in go.comps.ToArray()) if (c is MonoBehaviour mb) { Disable(mb); CoreCoroutines.Stop(mb, co => true); }
			foreach (Transform ch in go.tr.children.ToArray()) if (ch.go.self) Deactivate(ch.go);
		}

		internal static void StartAll() {
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.started && !mb.destroyed && mb.awoken && mb.on && mb.go.activeInHierarchy) {
					mb.started = true;
					if (Call(mb, "Start") is IEnumerator e) CoreCoroutines.Start(mb, e, "Start");
				}
		}
		internal static void Broadcast(string message) {
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.started && !mb.destroyed && mb.on && mb.go.activeInHierarchy) Call(mb, message);
		}
		internal static void RunTimers() {
			for (bool again = true; again;) {
				again = false;
				foreach (Timer t in timers.ToArray()) {
					if (t.due > Time.time + 1e-5f || !timers.Contains(t)) continue;
					if (t.owner.destroyed) { timers.Remove(t); continue; }
					if (t.rate > 0f) { t.due += t.rate; again |= t.due <= Time.time + 1e-5f; } else timers.Remove(t);
					MethodInfo m = CoreMessages.Find(t.owner.GetType(), t.method, 0);
					if (m == null) Debug.LogError("Trying to Invoke method: " + t.owner.GetType().Name + "." + t.method + " couldn't be called.");
					else Guard(() => m.Invoke(t.owner, null));
				}
			}
		}
		internal static void RunDestroys() {
			foreach (var p in pendingDestroys.ToArray())
				if (p.Value <= Time.time + 1e-5f) { pendingDestroys.Remove(p); DestroyNow(p.Key); }
		}

		internal static void DestroyNow(Object o) {
			if (Object.IsNull(o)) return;
			if (o is GameObject go) {
				if (go.activeInHierarchy) Deactivate(go);
				Kill(go);
				if (go.tr.par != null) go.tr.par.children.Remove(go.tr);
			} else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (o is Component c) {
				if (c is MonoBehaviour mb) { Disable(mb); if (mb.awoken) Call(mb, "OnDestroy"); Forget(mb); }
				c.destroyed = true;
				c.go.comps.Remove(c);
			} else {
				if (o is ScriptableObject) { Call(o, "OnDisable"); Call(o, "OnDestroy"); assets.Remove((ScriptableObject)o); }
				o.destroyed = true;
			}
		}
		static void Kill(GameObject go) {
			foreach (Component c in go.comps.ToArray()) if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
			go.destroyed = true;
			foreach (Component c in go.comps) { c.destroyed = true; if (c is MonoBehaviour mb) Forget(mb); }
			live.Remove(go);
			foreach (Transform ch in go.tr.children.ToArray()) Kill(ch.go);
		}
		static void Forget(MonoBehaviour mb) { behaviours.Remove(mb); timers.RemoveAll(t => t.owner == (object)mb); CoreCoroutines.Stop(mb, c => true); }
	}

	// Finds lifecycle and message methods by name, whatever their access, most-derived first.
	internal static class CoreMessages {
		static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// args: 0 = no parameter; 1 = one parameter; -1 = one parameter, else none.
		internal static MethodInfo Find(Type type, string name, int args) {
			lock (cache) {
				if (cache.TryGetValue((type, name, args), out MethodInfo found)) return found;
				for (Type t = type; t != null && found == null; t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(All))
						if (m.Name == name && !m.IsGenericMethodDefinition && (args == -1 ? m.GetParameters().Length <= 1 : m.GetParameters().Length == args)) {
							if (found == null || m.GetParameters().Length == 1) found = m;
						}
				if (found == null && args == -1) found = Find(type, name, 0);
				cache[(type, name, args)] = found;
				return found;
			}
		}

		internal static void Send(GameObject go, string method, object value, bool hasValue, SendMessageOptions options) {
			bool any = false;
			if (go.activeInHierarchy || go.template)
				foreach (Component c in go.comps.ToArray()) {
					if (c.destroyed) continue;
					MethodInfo m = Find(c.GetType(), method, hasValue ? -1 : 0);
					if (m == null) continue;
					any = true;
					ParameterInfo[] ps = m.GetParameters();
					object[] args = ps.Length == 0 ? null : new[] { Convert(value, ps[0].ParameterType) };
					CoreLife.Guard(() => m.Invoke(c, args));
				}
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + method + " has no receiver!");
		}
		static object Convert(object v, Type t) {
			if (v == null || t.IsInstanceOfType(v)) return v;
			try {
				if (t.IsEnum) return v is string s ? Enum.Parse(t, s, true) : Enum.ToObject(t, v);
				return System.Convert.ChangeType(v, t, System.Globalization.CultureInfo.InvariantCulture);
			} catch (Exception) { return v; }
		}
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public class WaitForSecondsRealtime : CustomYieldInstruction {
		float until;
		public float waitTime { get; set; }
		/// <summary>
		/// The wait is measured on Time.unscaledTime, which only the dt passed to Step advances,
		/// whereas Unity counts wall-clock seconds. The wait ends only once enough stepped time has
		/// passed.
		/// </summary>
		public WaitForSecondsRealtime(float time) { waitTime = time; until = Time.unscaledTime + time; }
		public override bool keepWaiting { get { return Time.unscaledTime < until; } }
	}
	public abstract class CustomYieldInstruction : IEnumerator {
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}
	public sealed class WaitUntil : CustomYieldInstruction { readonly Func<bool> p; public WaitUntil(Func<bool> predicate) { p = predicate; } public override bool keepWaiting { get { return !p(); } } }
	public sealed class WaitWhile : CustomYieldInstruction { readonly Func<bool> p; public WaitWhile(Func<bool> predicate) { p = predicate; } public override bool keepWaiting { get { return p(); } } }

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal string method;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal IEnumerator Root;
		internal object wait;
		internal float until;
		internal int frame;
		internal bool done;
	}

	internal static class CoreCoroutines {
		internal enum Phase { Frame, EndOfFrame, Fixed }
		internal static readonly List<Coroutine> all = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator e, string method) {
			var co = new Coroutine { owner = owner, method = method, Root = e };
			co.stack.Push(e);
			all.Add(co);
			Advance(co);
			return co;
		}
		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which) {
			foreach (Coroutine c in all.ToArray()) if (c.owner == (object)owner && which(c)) { c.done = true; all.Remove(c); }
		}

		internal static void Run(Phase phase) {
			foreach (Coroutine co in all.ToArray()) {
				if (co.done) continue;
				if (co.owner.destroyed) { co.done = true; all.Remove(co); continue; }
				if (Ready(co, phase)) Advance(co);
			}
		}
		static bool Ready(Coroutine co, Phase phase) {
			switch (co.wait) {
				case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
				case WaitForFixedUpdate _: return phase == Phase.Fixed;
			}
			if (phase != Phase.Frame) return false;
			switch (co.wait) {
				case WaitForSeconds _: return Time.time + 1e-5f >= co.until;
				case Coroutine c: return c.done;
				case AsyncOperation a: return a.isDone;
				default: return Time.frameCount > co.frame;
			}
		}
		static void Advance(Coroutine co) {
			while (!co.done) {
				IEnumerator top = co.stack.Peek();
				bool more = false;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); co.done = true; all.Remove(co); return; }
				if (!more) {
					co.stack.Pop();
					if (co.stack.Count == 0) { co.done = true; all.Remove(co); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested && !(y is Coroutine)) { co.stack.Push(nested); if (nested is CustomYieldInstruction) { co.wait = null; co.frame = Time.frameCount; return; } continue; }
				co.wait = y;
				co.frame = Time.frameCount;
				if (y is WaitForSeconds w) co.until = Time.time + w.seconds;
				return;
			}
		}
	}

	public static class Time {
		static float scaledTime, scaledDelta;
		internal static float fixedAccum;
		internal static bool inFixed;
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static float fixedTime { get; internal set; }
		public static float time { get { return inFixed ? fixedTime : scaledTime; } }
		public static float deltaTime { get { return inFixed ? fixedDeltaTime : scaledDelta; } }
		/// <summary>
		/// Returns the current deltaTime with no smoothing, whereas Unity's smoothDeltaTime is a
		/// smoothed average over recent frames.
		/// </summary>
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float fixedUnscaledDeltaTime { get { return timeScale > 0f ? fixedDeltaTime / timeScale : fixedDeltaTime; } }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>Game time, unscaled, so that runs are repeatable.</summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float timeSinceLevelLoad { get { return scaledTime - levelLoadTime; } }
		internal static float levelLoadTime;
		public static int frameCount { get; private set; }

		internal static void BeginFrame(float dt) {
			frameCount++;
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			// dt is used as given, so deltaTime here can exceed maximumDeltaTime, which only caps
			// the fixed-step backlog; Unity never lets Time.deltaTime exceed maximumDeltaTime. For
			// example, Step(1f) gives deltaTime 1 but runs at most 16 fixed steps (0.333 / 0.02).
			scaledDelta = dt * timeScale;
			scaledTime += scaledDelta;
		}
		internal static void Reset() {
			scaledTime = scaledDelta = fixedAccum = levelLoadTime = 0f;
			inFixed = false;
			timeScale = 1f; fixedDeltaTime = 0.02f; maximumDeltaTime = 1f / 3f;
			fixedTime = unscaledTime = unscaledDeltaTime = 0f;
			frameCount = 0;
		}
	}
}
