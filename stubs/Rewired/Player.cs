// Stand-in for Rewired's Player (one player's actions and controllers): not Rewired's code. It reads the action values set through ReInput.SetAxis/SetButton.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired {
	public class Player {
		public ControllerHelper controllers { get; } = new ControllerHelper();

		public float GetAxis(string action) {
			ReInput.ActionValue a = ReInput.Get(action);
			return a != null ? a.value : 0f;
		}

		public bool GetButton(string action) { return GetAxis(action) > 0; }
		public bool GetNegativeButton(string action) { return GetAxis(action) < 0; }

		// Down and Up: a change made while frame N is the latest (between frames N and N+1, as the host and
		// tests set values) is seen during frame N+1 and not after: true while Time.frameCount <= N + 1.
		static bool Recent(int changedFrame) { return changedFrame != int.MinValue && Time.frameCount <= changedFrame + 1; }

		public bool GetButtonDown(string action) {
			ReInput.ActionValue a = ReInput.Get(action);
			return a != null && a.value > 0 && Recent(a.positiveChangedFrame);
		}

		public bool GetButtonUp(string action) {
			ReInput.ActionValue a = ReInput.Get(action);
			return a != null && !(a.value > 0) && Recent(a.positiveChangedFrame);
		}

		public bool GetNegativeButtonDown(string action) {
			ReInput.ActionValue a = ReInput.Get(action);
			return a != null && a.value < 0 && Recent(a.negativeChangedFrame);
		}

		public bool GetNegativeButtonUp(string action) {
			ReInput.ActionValue a = ReInput.Get(action);
			return a != null && !(a.value < 0) && Recent(a.negativeChangedFrame);
		}

		/// <summary>By action id: the action named for that id through ReInput.SetActionId.</summary>
		public bool GetButtonDown(int actionId) {
			string action;
			return ReInput.actionNames.TryGetValue(actionId, out action) && GetButtonDown(action);
		}

		public bool GetAnyButtonDown() {
			foreach (KeyValuePair<string, ReInput.ActionValue> a in ReInput.actions)
				if (GetButtonDown(a.Key)) return true;
			return false;
		}

		public class ControllerHelper {
			public int joystickCount { get { return ReInput.joystickCount; } }
			public MapHelper maps { get; } = new MapHelper();
		}

		// The action values come from the host and tests, not from controller maps: switching maps changes nothing here.
		public class MapHelper {
			public void SetAllMapsEnabled(bool state, ControllerType controllerType) {}
			public void SetMapsEnabled(bool state, ControllerType controllerType, int categoryId, int layoutId) {}
		}
	}
}
