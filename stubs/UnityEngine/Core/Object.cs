// Stand-in for Unity's object model (Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject): not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine {
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
	public enum Space { World = 0, Self = 1 }

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } public AddComponentMenu(string menuName, int order) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute {
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type t) { m_Type0 = t; }
		public RequireComponent(Type t, Type t1) { m_Type0 = t; m_Type1 = t1; }
		public RequireComponent(Type t, Type t1, Type t2) { m_Type0 = t; m_Type1 = t1; m_Type2 = t2; }
	}

	public class Object {
		static int lastId;
		internal int id = Interlocked.Increment(ref lastId);
		internal bool destroyed;
		string objName = "";
		public virtual string name { get { return objName; } set { objName = value; } }
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() { return id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override int GetHashCode() { return id; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }

		internal static bool IsNull(Object o) { return (object)o == null || o.destroyed; }
		public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (!IsNull(obj)) CoreLife.pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }
		public static void DestroyImmediate(Object obj) { CoreLife.DestroyNow(obj); }
		/// <summary>
		/// allowDestroyingAssets is ignored, so assets are destroyed either way; Unity refuses to
		/// destroy an asset when it is false and logs an error.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { CoreLife.DestroyNow(obj); }
		public static void DestroyObject(Object obj) { Destroy(obj); }
		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (IsNull(go)) return;
			if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
			go.sceneName = "DontDestroyOnLoad";
		}

		public static Object Instantiate(Object original) { return CoreCloner.Clone(original, null, false, null, null); }
		public static Object Instantiate(Object original, Transform parent) { return CoreCloner.Clone(original, parent, false, null, null); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return CoreCloner.Clone(original, parent, instantiateInWorldSpace, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return CoreCloner.Clone(original, null, true, position, rotation); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return CoreCloner.Clone(original, parent, true, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)CoreCloner.Clone(original, null, false, null, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)CoreCloner.Clone(original, parent, false, null, null); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)CoreCloner.Clone(original, parent, worldPositionStays, null, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)CoreCloner.Clone(original, null, true, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)CoreCloner.Clone(original, parent, true, position, rotation); }

		public static Object[] FindObjectsOfType(Type type) {
			var found = new List<Object>();
			foreach (GameObject go in CoreLife.live.ToArray()) {
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.comps) if (type.IsInstanceOfType(c)) found.Add(c);
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
				foreach (ScriptableObject so in CoreLife.assets) if (!so.destroyed && type.IsInstanceOfType(so)) found.Add(so);
			Array arr = Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
			for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
			return (Object[])arr;
		}
		public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) { Object[] all = FindObjectsOfType(type); return all.Length > 0 ? all[0] : null; }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> comps = new List<Component>();
		internal Transform tr;
		internal bool self = true, template, wiredChild;
		internal string sceneName;
		string goTag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			this.name = name;
			template = CoreLife.templateDepth > 0;
			// Every new object gets a RectTransform in this stub, where Unity gives a plain
			// Transform and uses a RectTransform only for UI objects.
			tr = new RectTransform();
			tr.go = this;
			comps.Add(tr);
			if (!template) { sceneName = SceneManagement.SceneManager.activeName; CoreLife.live.Add(this); }
		}
		public GameObject(string name, params Type[] components) : this(name) { foreach (Type t in components) AddComponent(t); }

		public Transform transform { get { return tr; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is accepted as a tag here, and null becomes "Untagged"; Unity logs an error
		/// for a tag that is not defined in the tag manager.
		/// </summary>
		public string tag { get { return goTag; } set { goTag = value ?? "Untagged"; } }
		/// <summary>
		/// Any int is stored as the layer; Unity logs an error and keeps the old layer for values
		/// outside 0 to 31.
		/// </summary>
		public int layer { get; set; }
		public bool activeSelf { get { return self; } }
		public bool activeInHierarchy { get { return !template && !destroyed && self && (tr.parent == null || tr.parent.gameObject.activeInHierarchy); } }
		[Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public bool isStatic { get; set; }
		public SceneManagement.Scene scene { get { return new SceneManagement.Scene(tr.root.gameObject.sceneName); } }
		public bool CompareTag(string tag) { return goTag == tag; }

		public void SetActive(bool value) {
			if (value == self || destroyed) return;
			bool was = activeInHierarchy;
			self = value;
			bool now = activeInHierarchy;
			if (!was && now) CoreLife.Activate(this);
			else if (was && !now) CoreLife.Deactivate(this);
		}

		public Component AddComponent(Type type) {
			if (typeof(Transform).IsAssignableFrom(type)) return tr;
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type need in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (need != null && GetComponent(need) == null) AddComponent(need);
			Component c = AddRaw(type);
			CoreSerial.Defaults(c);
			CoreLife.Created(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		internal Component AddRaw(Type type) {
			if (type.IsAbstract) throw new ArgumentException("Cannot add component of abstract type " + type.Name);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			comps.Add(c);
			if (c is MonoBehaviour mb) CoreLife.behaviours.Add(mb);
			return c;
		}

		public Component GetComponent(Type type) { foreach (Component c in comps) if (!c.destroyed && type.IsInstanceOfType(c)) return c; return null; }
		public T GetComponent<T>() { foreach (Component c in comps) if (!c.destroyed && c is T t) return t; return default(T); }
		public Component GetComponent(string type) { foreach (Component c in comps) if (!c.destroyed && c.GetType().Name == type) return c; return null; }
		public Component[] GetComponents(Type type) { return (Component[])Collect(type, false, 0); }
		public T[] GetComponents<T>() { return (T[])Collect(typeof(T), false, 0); }
		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive) { Array a = Collect(type, includeInactive, 1); return a.Length > 0 ? (Component)a.GetValue(0) : null; }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { T[] a = (T[])Collect(typeof(T), includeInactive, 1); return a.Length > 0 ? a[0] : default(T); }
		public Component[] GetComponentsInChildren(Type type) { return (Component[])Collect(type, false, 1); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return (Component[])Collect(type, includeInactive, 1); }
		public T[] GetComponentsInChildren<T>() { return (T[])Collect(typeof(T), false, 1); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return (T[])Collect(typeof(T), includeInactive, 1); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
		public Component GetComponentInParent(Type type) { Array a = Collect(type, false, -1); return a.Length > 0 ? (Component)a.GetValue(0) : null; }
		public T GetComponentInParent<T>() { T[] a = (T[])Collect(typeof(T), false, -1); return a.Length > 0 ? a[0] : default(T); }
		public Component[] GetComponentsInParent(Type type, bool includeInactive = false) { return (Component[])Collect(type, includeInactive, -1); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return (T[])Collect(typeof(T), includeInactive, -1); }

		// dir 0: this object; 1: this and descendants (depth first); -1: this and ancestors.
		internal Array Collect(Type type, bool includeInactive, int dir) {
			var found = new List<Component>();
			Walk(this, type, includeInactive, dir, found);
			Array arr = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
			return arr;
		}
		static void Walk(GameObject go, Type type, bool inactive, int dir, List<Component> found) {
			if (dir != 0 && !inactive && !go.activeInHierarchy && !go.template) return;
			foreach (Component c in go.comps) if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
			if (dir > 0) foreach (Transform ch in go.tr.children.ToArray()) Walk(ch.go, type, inactive, dir, found);
			if (dir < 0 && go.tr.parent != null) Walk(go.tr.parent.go, type, inactive, dir, found);
		}

		public void SendMessage(string methodName) { CoreMessages.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { CoreMessages.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { CoreMessages.Send(this, methodName, null, false, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { CoreMessages.Send(this, methodName, value, true, options); }
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			// The options argument is ignored and DontRequireReceiver is always passed, so no
			// object in the subtree is ever required to have a receiver; Unity logs an error under
			// RequireReceiver when nothing receives the message.
			CoreMessages.Send(this, methodName, parameter, parameter != null, SendMessageOptions.DontRequireReceiver);
			foreach (Transform ch in tr.children.ToArray()) ch.go.BroadcastMessage(methodName, parameter, options);
		}
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			// The options argument is ignored here too: every ancestor is sent the message with
			// DontRequireReceiver, so a missing receiver never gives an error, unlike Unity under
			// RequireReceiver.
			for (Transform t = tr; t != null; t = t.parent) CoreMessages.Send(t.go, methodName, value, value != null, SendMessageOptions.DontRequireReceiver);
		}

		public static GameObject Find(string name) {
			if (name == null) return null;
			// A path starts at any object of its first name; one that starts with '/' at a root object.
			if (name.Contains("/")) {
				bool rooted = name.StartsWith("/");
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (GameObject g in CoreLife.live.ToArray())
					if (!g.destroyed && (!rooted || g.tr.parent == null) && g.name == parts[0] && g.activeInHierarchy) {
						Transform t = g.tr.Find(parts[1]);
						if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
					}
				return null;
			}
			foreach (GameObject g in CoreLife.live.ToArray()) if (!g.destroyed && g.name == name && g.activeInHierarchy) return g;
			return null;
		}
		public static GameObject FindWithTag(string tag) { GameObject[] a = FindGameObjectsWithTag(tag); return a.Length > 0 ? a[0] : null; }
		public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
		public static GameObject[] FindGameObjectsWithTag(string tag) { return CoreLife.live.FindAll(g => !g.destroyed && g.activeInHierarchy && g.goTag == tag).ToArray(); }
	}

	public class Component : Object {
		internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go?.tr; } }
		public override string name { get { return go?.name; } set { go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public bool CompareTag(string tag) { return go.CompareTag(tag); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(string type) { return go.GetComponent(type); }
		public Component[] GetComponents(Type type) { return go.GetComponents(type); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public void GetComponents<T>(List<T> results) { go.GetComponents(results); }
		public Component GetComponentInChildren(Type t) { return go.GetComponentInChildren(t); }
		public Component GetComponentInChildren(Type t, bool includeInactive) { return go.GetComponentInChildren(t, includeInactive); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return go.GetComponentInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type t) { return go.GetComponentsInChildren(t); }
		public Component[] GetComponentsInChildren(Type t, bool includeInactive) { return go.GetComponentsInChildren(t, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { go.GetComponentsInChildren(includeInactive, results); }
		public Component GetComponentInParent(Type t) { return go.GetComponentInParent(t); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
		public Component[] GetComponentsInParent(Type t, bool includeInactive = false) { return go.GetComponentsInParent(t, includeInactive); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return go.GetComponentsInParent<T>(includeInactive); }
		public void SendMessage(string methodName) { go.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { go.BroadcastMessage(methodName, parameter, options); }
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { go.SendMessageUpwards(methodName, value, options); }
	}

	public class Behaviour : Component {
		internal bool on = true;
		public bool enabled {
			get { return on; }
			set {
				if (on == value) return;
				on = value;
				if (this is MonoBehaviour mb && !destroyed && go.activeInHierarchy && mb.awoken) { if (value) CoreLife.Enable(mb); else CoreLife.Disable(mb); }
			}
		}
		public bool isActiveAndEnabled { get { return on && go != null && go.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started, enableSent;
		public bool useGUILayout { get; set; } = true;

		public static void print(object message) { Debug.Log(message); }

		public void Invoke(string methodName, float time) { CoreLife.timers.Add(new CoreLife.Timer { owner = this, method = methodName, due = Time.time + time, rate = -1f }); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { CoreLife.timers.Add(new CoreLife.Timer { owner = this, method = methodName, due = Time.time + time, rate = repeatRate }); }
		public void CancelInvoke() { CoreLife.timers.RemoveAll(t => t.owner == (object)this); }
		public void CancelInvoke(string methodName) { CoreLife.timers.RemoveAll(t => t.owner == (object)this && t.method == methodName); }
		public bool IsInvoking() { return CoreLife.timers.Exists(t => t.owner == (object)this); }
		public bool IsInvoking(string methodName) { return CoreLife.timers.Exists(t => t.owner == (object)this && t.method == methodName); }

		public Coroutine StartCoroutine(IEnumerator routine) {
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!go.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!"); return null; }
			return CoreCoroutines.Start(this, routine, null);
		}
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value) {
			MethodInfo m = CoreMessages.Find(GetType(), methodName, value != null ? 1 : 0);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			if (!go.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!"); return null; }
			return CoreCoroutines.Start(this, (IEnumerator)m.Invoke(this, value != null ? new[] { value } : null), methodName);
		}
		public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }
		public void StopCoroutine(IEnumerator routine) { CoreCoroutines.Stop(this, c => c.Root == routine); }
		public void StopCoroutine(Coroutine routine) { CoreCoroutines.Stop(this, c => c == routine); }
		public void StopCoroutine(string methodName) { CoreCoroutines.Stop(this, c => c.method == methodName); }
		public void StopAllCoroutines() { CoreCoroutines.Stop(this, c => true); }
	}

	public class ScriptableObject : Object {
		public static ScriptableObject CreateInstance(Type type) {
			ScriptableObject so = Create(type);
			CoreLife.Call(so, "Awake");
			CoreLife.Call(so, "OnEnable");
			return so;
		}
		public static ScriptableObject CreateInstance(string className) { return CreateInstance(CoreSerial.FindType(className)); }
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		internal static ScriptableObject Create(Type type) {
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			CoreSerial.Defaults(so);
			CoreLife.assets.Add(so);
			return so;
		}
	}
}
