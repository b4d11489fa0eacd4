// Stand-in for Unity's EventSystem, event data and ExecuteEvents: not Unity's code.
using System;

namespace UnityEngine.EventSystems {
	public abstract class UIBehaviour : MonoBehaviour {
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public interface IEventSystemHandler { }
	public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

	public class BaseEventData {
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData {
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	public class EventSystem : UIBehaviour {
		/// <summary>The EventSystem last enabled.</summary>
		public static EventSystem current { get; set; }
		public bool sendNavigationEvents = true;
		public GameObject currentSelectedGameObject { get; private set; }
		public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
		protected virtual void OnEnable() { current = this; }
		protected virtual void OnDisable() { if (current == this) current = null; }
	}

	public static class ExecuteEvents {
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
		public static EventFunction<ISubmitHandler> submitHandler { get { return (h, d) => h.OnSubmit(d); } }

		/// <summary>Calls the function on every active, enabled component of the object that handles T; true when one did.</summary>
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler {
			if (target == null) return false;
			bool handled = false;
			foreach (Component c in target.GetComponents<Component>()) {
				if (!(c is T) || (c is Behaviour b && !b.isActiveAndEnabled)) continue;
				// Unity's Execute catches an exception from each handler, logs it and goes on to
				// the next one; here an exception leaves the loop and reaches the caller.
				functor((T)(object)c, eventData);
				handled = true;
			}
			return handled;
		}
	}
}
