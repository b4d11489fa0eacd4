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
		/// <summary>Calls the listeners in the order they were added (a copy, so a listener may add or remove).</summary>
		public void Invoke() { foreach (UnityAction a in Calls.ToArray()) a(); }
	}
}
