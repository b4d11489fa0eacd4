// Stand-in for Unity's UnityEvent and UnityAction: not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
	public delegate void UnityAction();

	[Serializable]
	public class UnityEvent {
		// Listeners added at run time are not part of the saved state: a copy starts with none.
		[NonSerialized] List<UnityAction> calls;
		List<UnityAction> Calls { get { return calls ?? (calls = new List<UnityAction>()); } }
		public void AddListener(UnityAction call) { Calls.Add(call); }
		public void RemoveListener(UnityAction call) { Calls.Remove(call); }
		public void RemoveAllListeners() { Calls.Clear(); }

		// The calls a scene or prefab file holds (the inspector's list): a method sent as a message, with its argument if it has one,
		// to a target object, kept by a copy and pointed at the copy's own object.
		[Serializable] public class PersistentCall { public GameObject target; public string methodName; public string argument; }
		public List<PersistentCall> persistentCalls = new List<PersistentCall>();

		/// <summary>Calls the persistent calls, then the listeners in the order they were added (a copy, so a listener may add or remove).</summary>
		public void Invoke() {
			foreach (PersistentCall p in persistentCalls.ToArray()) {
				if (p.target == null) continue;
				if (string.IsNullOrEmpty(p.argument)) p.target.SendMessage(p.methodName); else p.target.SendMessage(p.methodName, p.argument);
			}
			foreach (UnityAction a in Calls.ToArray()) a();
		}
	}
}
