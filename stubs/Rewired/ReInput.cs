// Stand-in for Rewired's ReInput (the controller library's entry point): not Rewired's code. One player, no joystick unless set; the action values come from SetAxis/SetButton.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired {
	public static class ReInput {
		// One action's value and the frames its positive and negative "button" last changed.
		internal class ActionValue {
			public float value;
			public int positiveChangedFrame = int.MinValue;
			public int negativeChangedFrame = int.MinValue;
		}

		internal static readonly Dictionary<string, ActionValue> actions = new Dictionary<string, ActionValue>();
		internal static readonly Dictionary<int, string> actionNames = new Dictionary<int, string>();
		static readonly Player player = new Player();
		static bool joystickConnected;

		// A reset engine (a new start) holds no input and no one listening for a joystick.
		static ReInput() { EngineLoop.Resetting += () => { actions.Clear(); ControllerConnectedEvent = null; ControllerDisconnectedEvent = null; }; }

		public static bool isReady { get { return true; } }
		public static PlayerHelper players { get; } = new PlayerHelper();
		public static ControllerHelper controllers { get; } = new ControllerHelper();

		public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

		internal static int joystickCount { get { return joystickConnected ? 1 : 0; } }

		internal static ActionValue Get(string action) {
			ActionValue a;
			actions.TryGetValue(action ?? "", out a);
			return a;
		}

		/// <summary>Sets an action's value (an axis, -1..1). Call on the engine's thread, between frames or in one.</summary>
		public static void SetAxis(string action, float value) {
			ActionValue a = Get(action);
			if (a == null) actions[action] = a = new ActionValue();
			int frame = Time.frameCount;
			if ((a.value > 0) != (value > 0)) a.positiveChangedFrame = frame;
			if ((a.value < 0) != (value < 0)) a.negativeChangedFrame = frame;
			a.value = value;
		}

		/// <summary>Presses (1) or releases (0) an action's button.</summary>
		public static void SetButton(string action, bool down) {
			SetAxis(action, down ? 1f : 0f);
		}

		/// <summary>Names the action that Player.GetButtonDown(int id) reads (the ids of the game's action table).</summary>
		public static void SetActionId(int id, string action) {
			actionNames[id] = action;
		}

		/// <summary>Plugs in or pulls out the one joystick, raising the connected/disconnected event when it changes.</summary>
		public static void SetJoystickConnected(bool connected) {
			if (connected == joystickConnected) return;
			joystickConnected = connected;
			ControllerStatusChangedEventArgs args = new ControllerStatusChangedEventArgs("Joystick", 0, ControllerType.Joystick);
			Action<ControllerStatusChangedEventArgs> handler = connected ? ControllerConnectedEvent : ControllerDisconnectedEvent;
			if (handler != null) handler(args);
		}

		public class PlayerHelper {
			public int playerCount { get { return 1; } }
			public Player GetPlayer(int playerId) { return playerId == 0 ? player : null; }
		}

		public class ControllerHelper {
			public int joystickCount { get { return ReInput.joystickCount; } }
			public string[] GetJoystickNames() { return joystickConnected ? new[] { "Joystick" } : new string[0]; }
		}
	}
}
