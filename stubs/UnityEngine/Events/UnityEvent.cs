// Stand-in for Unity's UnityEvent and UnityAction: not Unity's code.
using System.Collections.Generic;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[System.Serializable]
	public abstract class UnityEventBase {
		// Listeners added at run time are not part of the saved state: a copy starts with none.
		[System.NonSerialized] List<System.Delegate> calls;
		protected List<System.Delegate> listeners { get { return calls ?? (calls = new List<System.Delegate>()); } }
		public void RemoveAllListeners() { listeners.Clear(); }
	}

	[System.Serializable]
	public class UnityEvent : UnityEventBase {
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveListener(UnityAction call) { listeners.Remove(call); }
		/// <summary>Calls the listeners in the order they were added (a copy, so a listener may add or remove).</summary>
		public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
	}

	[System.Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase {
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0); }
	}
}
