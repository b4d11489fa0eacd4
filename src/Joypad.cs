using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The controls: the left stick rides, the right stick picks tricks and button 3 is the ollie.
/// A controller is read through GameEngineInput's actions ("MoveHorizontal", "MoveVertical",
/// "TrickHorizontal", "TrickVertical", "Ollie"); on the touch screen a finger on the left half is
/// the left stick, and a finger on the right half presses the ollie button and, moved, is the right
/// stick. The right stick pulled down also holds button 3 (the controller's ollie).
/// A stick value is taken when the input changes, so what the game writes (autoplay, zero while
/// the controls are off) holds until the player moves again.
/// </summary>
public class Joypad : MonoBehaviour {

	// Button states: up, released (ButtonPushEnd, for releaseTime after the release), held.
	const int buttonUp = 0;
	const int buttonReleased = 1;
	const int buttonHeld = 2;
	const float releaseTime = 0.1f;

	public Vector2 joyL;
	public Vector2 joyR;

	public bool showControls = true;
	public bool showControlsRight = true;
	public bool showButton3 = true;
	public bool trickWithJoypad;

	public float buttonPressTime;

	public Image imageUp;
	public Image imageUpRight;
	public Image imageRight;
	public Image imageDownRight;
	public Image imageDown;
	public Image imageDownLeft;
	public Image imageLeft;
	public Image imageUpLeft;

	public GameObject panelLeft;
	public GameObject panelRight;
	public GameObject panelButton3;

	int[] buttons = new int[4];
	bool[] down = new bool[4];
	bool[] blocked = new bool[4];
	bool[] byStick = new bool[4];
	float[] pressStart = new float[4];
	float[] releaseStart = new float[4];
	int[] lastState = new int[4];

	Vector2 inputL;
	Vector2 inputR;
	bool controlsWereOff;
	Dictionary<int, Vector2> touchStart = new Dictionary<int, Vector2> ();

	public int button3 {
		get { return buttons[3]; }
		set { buttons[3] = value; }
	}

	public bool hasTouch {
		get { return GameEngineSingleton<GameEngineInput>.Instance.hasTouch; }
	}

	void Update () {
		GameEngineInput input = GameEngineSingleton<GameEngineInput>.Instance;
		trickWithJoypad = input.IsControllerConnected () || !hasTouch;

		Vector2 l = new Vector2 (input.GetAxis ("MoveHorizontal"), input.GetAxis ("MoveVertical"));
		Vector2 r = new Vector2 (input.GetAxis ("TrickHorizontal"), input.GetAxis ("TrickVertical"));
		bool ollie = input.GetButton ("Ollie");
		if (hasTouch) {
			ReadTouches (ref l, ref r, ref ollie);
		}

		// Controls given back by the game take the sticks as they are held.
		bool controlsOff = Global.global != null && Global.global.game != null && Global.global.game.ignoreControls;
		bool controlsBack = controlsWereOff && !controlsOff;
		controlsWereOff = controlsOff;
		if (l != inputL || controlsBack) {
			joyL = inputL = l;
		}
		if (r != inputR || controlsBack) {
			joyR = inputR = r;
		}

		// Right stick down, inside the 45° Down sector.
		bool stickDown = joyR.magnitude > 0.6f && joyR.y < 0 && Mathf.Abs (joyR.x) < -joyR.y * 0.4142f;
		UpdateButton (3, ollie || stickDown, stickDown && !ollie);
	}

	void UpdateButton (int btn, bool isDown, bool isByStick) {
		if (isDown) {
			if (buttons[btn] != buttonHeld && !blocked[btn]) {
				buttons[btn] = buttonHeld;
				pressStart[btn] = Time.time;
			}
			if (buttons[btn] == buttonHeld) {
				byStick[btn] = isByStick;
				buttonPressTime = Time.time - pressStart[btn];
			}
		}
		else {
			blocked[btn] = false;
			if (buttons[btn] == buttonHeld) {
				buttons[btn] = buttonReleased;
				buttonPressTime = Time.time - pressStart[btn];
			}
		}
		down[btn] = isDown;

		// A release (also one the game sets, as autoplay does) is readable for releaseTime.
		if (buttons[btn] == buttonReleased && lastState[btn] != buttonReleased) {
			releaseStart[btn] = Time.time;
		}
		else if (buttons[btn] == buttonReleased && Time.time - releaseStart[btn] > releaseTime) {
			buttons[btn] = buttonUp;
		}
		lastState[btn] = buttons[btn];
	}

	void ReadTouches (ref Vector2 l, ref Vector2 r, ref bool ollie) {
		float radius = Screen.height * 0.1f;
		List<int> fingers = new List<int> ();
		foreach (Touch touch in Input.touches) {
			fingers.Add (touch.fingerId);
			if (!touchStart.ContainsKey (touch.fingerId)) {
				touchStart[touch.fingerId] = touch.position;
			}
			Vector2 stick = (touch.position - touchStart[touch.fingerId]) / radius;
			if (stick.magnitude > 1f) {
				stick = stick.normalized;
			}
			if (touchStart[touch.fingerId].x < Screen.width * 0.5f) {
				if (showControls) {
					l = stick;
				}
			}
			else if (showControls && showControlsRight) {
				r = stick;
				ollie = true;
			}
		}
		foreach (int finger in new List<int> (touchStart.Keys)) {
			if (!fingers.Contains (finger)) {
				touchStart.Remove (finger);
			}
		}
	}

	void LateUpdate () {
		if (panelLeft != null) {
			panelLeft.SetActive (showControls);
		}
		if (panelRight != null) {
			panelRight.SetActive (showControls && showControlsRight);
		}
		if (panelButton3 != null) {
			panelButton3.SetActive (showControls && showControlsRight && showButton3);
		}
	}

	/// <summary>
	/// Whether the button is held; withStick false leaves out the right stick pulled down.
	/// </summary>
	public bool ButtonPush (int btn, bool withStick = true) {
		return buttons[btn] == buttonHeld && (withStick || !byStick[btn]);
	}

	/// <summary>
	/// Whether the button was just released; buttonPressTime is how long it was held.
	/// </summary>
	public bool ButtonPushEnd (int btn) {
		return buttons[btn] == buttonReleased;
	}

	/// <summary>
	/// Forgets the button's press (all buttons with all); one still held counts again only
	/// after it is let go.
	/// </summary>
	public void ButtonReset (int btn, bool all) {
		for (int i = 0; i < buttons.Length; i++) {
			if (all || i == btn) {
				blocked[i] = down[i];
				buttons[i] = buttonUp;
				lastState[i] = buttonUp;
			}
		}
	}

	public void Reset () {
		joyL = Vector2.zero;
		joyR = Vector2.zero;
		ButtonReset (0, true);
		buttonPressTime = 0;
	}
}
