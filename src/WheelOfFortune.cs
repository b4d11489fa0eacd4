/*
 * Drives a prize-wheel screen. Configure fills the segments and the spin button from a spin
 * configuration and resets the wheel. PushClicked either hands off to a premium-spin purchase or
 * plans a spin that ends on the configured target. Update then steps the wheel through the
 * WheelState values each frame while animating the pointer stick and its clicks. When braking
 * ends, SpinDone counts the win up in the header on a 0.2 s timer and asks the player account to
 * grant it. AddReward and GrantDone meet through the granted flag, so the back button returns only
 * once the coin movers have stopped and the grant has answered.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;

public class WheelOfFortune : MonoBehaviour
{
	public MenuHeader menuHeader;
	public MenuWheelFortune menuWheel;
	public GameObject wheel;
	public WheelPie[] wheelPies;
	public GameObject stick;
	public Animator animatorGlow;
	public Animator animatorButtonGlow;
	public AudioClip audioCoin;
	public AudioClip audioBankNote;
	public AudioClip audioPremium;
	public CoinMover coinMoverCoins;
	public CoinMover coinMoverCash;
	public Button buttonSpin;
	public Image imageSpin;
	public Sprite spriteCoins;
	public Sprite spriteCash;
	public Text labelPrice;
	public Text labelHeader;
	public Text labelHeaderSmall;

	public bool purchasePremiumSpin;

	public Image moneyImageLeft;
	public Image moneyImageRight;
	public Sprite moneySpriteLeftFree;
	public Sprite moneySpriteRightFree;
	public Sprite moneySpriteLeftPremium;
	public Sprite moneySpriteRightPremium;
	public RectTransform particlesPremium;

	/// <summary>
	/// Target segment index of the current and the previous spin; their difference, wrapped into
	/// 0–11, sets how far the next spin turns.
	/// </summary>
	int spinTarget;
	int lastSpinTarget;
	float speed;
	/// <summary>
	/// Fixed at 1/60 s per frame instead of Time.deltaTime, so motion advances per frame and the
	/// braking in DoSlowDown replays the CalculateSlowDown simulation step for step.
	/// </summary>
	float stepTime = 0.016666668f;
	float maxSpeed;
	/// <summary>
	/// Speeds are in degrees per second; in the Running state, 300 is the threshold above which the
	/// stick flutters and clicks on a timer.
	/// </summary>
	const float kLoopSpeed = 300f;
	/// <summary>
	/// Braking deceleration starts at 200 and decays to a floor of 30.
	/// </summary>
	const float kBrakeSpeedStart = 200f;
	const float kBrakeSpeedEnd = 30f;

	/// <summary>
	/// Current deceleration during SlowDown; it shrinks each frame, so braking eases off toward the
	/// end.
	/// </summary>
	float brakeSpeed;

	const float kPieAngle = 30f;

	float rotationZ = 0;
	float rotationStick;

	/// <summary>
	/// Set while a knob pushes the stick at low speed, so that one click plays when the knob
	/// releases it.
	/// </summary>
	bool allowKnobSound;

	float timeSinceLastKnobSound;
	/// <summary>
	/// Unsigned angle where the last spin stopped, and the angle where the current spin must stop.
	/// </summary>
	float lastEndRotation;
	float destinationRotation;
	/// <summary>
	/// Degrees that braking covers from maxSpeed, precomputed so braking can start exactly that far
	/// before the destination.
	/// </summary>
	float rotationNeededToSlowDown;

	/// <summary>
	/// Float drift between the last stop and its destination, subtracted from the next destination
	/// so the drift is taken back.
	/// </summary>
	float overRotation;

	WheelState wheelState = WheelState.Idle;

	public AudioSource audioSourceKnob;
	public AudioSource audioSourceTurn;
	public AudioClip audioClipWin;
	public AudioClip audioPush;

	/// <summary>
	/// Accelerating goes on to Running at maxSpeed, or straight to SlowDown once the brake point is
	/// reached; SlowDown ends in Idle.
	/// </summary>
	public enum WheelState
	{
		Accelerating = 0,
		SlowDown = 1,
		Running = 2,
		Idle = 3
	};

	/// <summary>
	/// Amount on the target segment, in coins or cash depending on its type; at most one of the two
	/// is nonzero.
	/// </summary>
	int winCoins;
	int winCash;

	/// <summary>
	/// Tick counter and header balances for the AddReward count-up. brakeSteps is the frame count
	/// of the braking phase, set by CalculateSlowDown and counted down by DoSlowDown.
	/// </summary>
	int invokeSteps;
	int initialCoins;
	int initialCash;
	int currentCoins;
	int currentCash;
	int brakeSteps;

	public PlayerAccountSpinConfiguration spinConfiguration;
	/// <summary>
	/// granted is set when the reward call answers either way, and grantResult records whether it
	/// succeeded.
	/// </summary>
	bool granted;
	bool grantResult;

	public void InitWheel()
	{
		foreach(WheelPie pie in wheelPies)
		{
			pie.labelValue.text = string.Empty;
			pie.imageType.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Runs once per rendered frame. The state machine moves rotationZ, which is written to the
	/// wheel only while not Idle; the stick is then animated from the wheel's actual knob
	/// positions.
	/// </summary>
	void Update()
	{
		timeSinceLastKnobSound += Time.deltaTime;

		switch (wheelState) 
		{
		case WheelState.Accelerating:
			if (!CheckStartSlowDown ()) 
			{
				// Acceleration is 175 per second, so going from 1 to a maxSpeed of 500 takes about
				// 171 frames.
				speed += 175f * stepTime;
				if (speed >= maxSpeed) {
					speed = maxSpeed;
					wheelState = WheelState.Running;
				}
			}
			// Rotation runs negative, and CheckStartSlowDown compares its absolute value against
			// the destination.
			rotationZ -= speed * stepTime;
			break;
		case WheelState.Running:
			CheckStartSlowDown ();
			rotationZ -= speed * stepTime;
			break;
		case WheelState.SlowDown:
			// When the precomputed brake frames run out, EndRotation idles the wheel if speed has
			// reached zero.
			if (!DoSlowDown ()) 
			{
				EndRotation ();
			}
			rotationZ -= speed * stepTime;
			break;
		}

		if (wheelState != WheelState.Idle)
		{
			wheel.transform.rotation = Quaternion.Euler(new Vector3(0, 0, rotationZ));
		}
			
		if (wheelPies != null)
		{
			// The tests below use the negated angle; between 35° and 114°, the stick is treated as
			// pushed by the nearest knob.
			float angleToNearestPie = -GetAngleToNearestPie();

			float maxSpeedMainArea = wheelState == WheelState.Running ? kLoopSpeed : 280;

			// At high speed the stick stops following individual knobs and flutters on a sine
			// instead, with output ranges 70–80 for its frequency factor and 65–75 for its upper
			// swing over speeds from the threshold to 400.
			if (speed > maxSpeedMainArea)
			{
				sinHelper += stepTime;

				float scale = GameEngineMath.ScaleValueWithSourceClamped(speed, maxSpeedMainArea, 400f, 70, 80);

				float sin = Mathf.Sin(sinHelper * scale);

				float end = GameEngineMath.ScaleValueWithSourceClamped(speed, maxSpeedMainArea, 400f, 65, 75);

				rotationStick = GameEngineMath.ScaleValueWithSource(sin, -1, 1, kPieAngle + 18f, end);
			}
			else if (angleToNearestPie > kPieAngle + 5f && angleToNearestPie < 114f)
			{
				// A knob contact arms the release click only below 300; above that speed, clicks
				// are timed instead.
				if(speed < kLoopSpeed)
				{
					allowKnobSound = true;
				}

				float start = GameEngineMath.ScaleValueWithSourceClamped(speed, 0, kBrakeSpeedStart, 0f, kPieAngle + 15f);

				float end = GameEngineMath.ScaleValueWithSourceClamped(speed, 0, maxSpeedMainArea, kPieAngle * 2f, kPieAngle * 2f + 5f);

				// The angle range 35°–114° is passed with an inverted output range between end and
				// start, and both of those come from speed-dependent ranges.
				rotationStick = GameEngineMath.ScaleValueInvertedWithSource(angleToNearestPie, kPieAngle + 5f, 114f, end, start);
			}
			else
			{
				// With no knob in contact, the stick falls back toward 0 by a per-frame step given
				// the range 7.5–4.5 over speeds 0–250, and it stops at 0.
				float s = GameEngineMath.ScaleValueInvertedWithSourceClamped(speed, 0.0f, 250, 7.50f, 4.5f);

				rotationStick -= s;
				if(rotationStick < 0)
				{
					rotationStick = 0;
				}

				if(allowKnobSound)
				{
					audioSourceKnob.Play();
					timeSinceLastKnobSound = 0.0f;
					allowKnobSound = false;
				}
			}

			// Above the threshold, the click repeats at most every 0.075 s instead of playing on
			// release.
			if(speed >= maxSpeedMainArea && timeSinceLastKnobSound >= 0.075f)
			{
				audioSourceKnob.Play();
				timeSinceLastKnobSound = 0.0f;
				allowKnobSound = false;
			}

			// Pitch is given the range 1 to 1.025 over speeds 0–300.
			audioSourceKnob.pitch = GameEngineMath.ScaleValueWithSourceClamped(speed, 0.0f, 300, 1f, 1.025f);

			stick.transform.rotation = Quaternion.Euler(new Vector3(0, 0, rotationStick));
		}
	}

	/// <summary>
	/// Picks the knob image closest to the stick in world space and returns the angle from the
	/// stick to it. wheelPies must be non-empty, since objectMinDistance otherwise stays null.
	/// </summary>
	float GetAngleToNearestPie()
	{
		float minDistance = 100000;
		GameObject objectMinDistance = null;

		foreach (WheelPie pie in wheelPies) 
		{
			float distance = Vector3.Distance(stick.transform.position, pie.imageKnob.transform.position);
			if(distance < minDistance)
			{
				minDistance = distance;
				objectMinDistance = pie.imageKnob.gameObject;
			}
		}

		return GameEngineMath.AngleFromToD(stick.transform.position, objectMinDistance.transform.position);
	}

	/// <summary>
	/// Puts the wheel back at 0 and forgets the last stop, so the next spin plans from segment 0.
	/// </summary>
	public void Reset()
	{
		rotationZ = 0;
		lastEndRotation = 0;
		lastSpinTarget = 0;
		speed = 0;
		timeSinceLastKnobSound = 0;
		overRotation = 0;

		wheel.transform.rotation = Quaternion.Euler(new Vector3(0, 0, rotationZ));
	}

	/// <summary>
	/// Segments are filled in configuration order, so wheelPies needs at least as many entries as
	/// Pies.
	/// </summary>
	public void Configure(PlayerAccountSpinConfiguration _spinConfiguration)
	{
		int pieIndex = 0;
		Reset ();
		spinConfiguration = _spinConfiguration;

		foreach (PlayerAccountSpinConfigurationPie pie in spinConfiguration.Pies) 
		{
			wheelPies[pieIndex].labelValue.text = pie.Value.ToString("N0");
			wheelPies[pieIndex].imageType.gameObject.SetActive(true);

			if(pie.Type == "CN") 
			{
				wheelPies[pieIndex].imageType.sprite = spriteCoins;
			}

			if(pie.Type == "CA")
			{
				wheelPies[pieIndex].imageType.sprite = spriteCash;
			}

			if(spinConfiguration.Premium)
			{
				wheelPies[pieIndex].SetPremiumColor();
			}
			else
			{
				wheelPies[pieIndex].SetOriginalColor();
			}

			pieIndex++;
		}

		// The win is fixed here from the target segment: type CN sets winCoins, CA sets winCash,
		// and any other type wins neither.
		spinTarget = spinConfiguration.Target;

		winCoins = 0;
		winCash = 0;

		if (spinConfiguration.Pies [spinConfiguration.Target].Type == "CN") 
		{
			winCoins = spinConfiguration.Pies [spinConfiguration.Target].Value;
		} 
		else if (spinConfiguration.Pies [spinConfiguration.Target].Type == "CA") 
		{
			winCash = spinConfiguration.Pies [spinConfiguration.Target].Value;
		}

		labelHeaderSmall.text = string.Empty;

		// With a spin available, the button spins directly. Otherwise it is set up to buy a
		// premium spin, and purchasePremiumSpin makes PushClicked open the purchase instead of
		// spinning.
		if (spinConfiguration.CanSpin) 
		{
			animatorButtonGlow.Play("Glow");

			buttonSpin.interactable = true;
			imageSpin.gameObject.SetActive(false);
			labelPrice.gameObject.SetActive(false);

			if(spinConfiguration.Premium)
			{
				labelHeader.text = "PREMIUM SPIN";

				moneyImageLeft.sprite = moneySpriteLeftPremium;
				moneyImageRight.sprite = moneySpriteRightPremium;
				particlesPremium.gameObject.SetActive(true);
			}
			else
			{
				labelHeader.text = "FREE SPIN";
				labelHeaderSmall.text = "NEW FREE SPIN DAILY";

				moneyImageLeft.sprite = moneySpriteLeftFree;
				moneyImageRight.sprite = moneySpriteRightFree;
				particlesPremium.gameObject.SetActive(false);
			}

			purchasePremiumSpin = false;
			menuWheel.menuHeader.FadeOutPanel(0.3f);
		} 
		else 
		{
			animatorButtonGlow.Play("Glow");

			labelPrice.gameObject.SetActive(true);
			buttonSpin.interactable = true;
			imageSpin.gameObject.SetActive(false);
			labelHeader.text = "GET A PREMIUM SPIN";
			labelHeaderSmall.text = "HIGHER PRICES";

			purchasePremiumSpin = true;

			moneyImageLeft.sprite = moneySpriteLeftPremium;
			moneyImageRight.sprite = moneySpriteRightPremium;

			iTween.PunchScale(moneyImageLeft.gameObject, new Vector3(1, 0, 0), 2.0f);
			iTween.PunchScale(moneyImageRight.gameObject, new Vector3(1, 0, 0), 2.0f);

			particlesPremium.gameObject.SetActive(true);
			GameEngineSingleton<GameEngineAudio>.Instance.PlayOneShot(audioPremium, false);

			menuWheel.menuHeader.FadeInPanel(1.0f);
		}
	}

	/// <summary>
	/// Calls are ignored unless the wheel is Idle; spinAfterAbortClicked only changes which
	/// analytics event is sent.
	/// </summary>
	public void PushClicked(bool spinAfterAbortClicked = false)
	{
		if (wheelState == WheelState.Idle) 
		{
			if(purchasePremiumSpin)
			{
				GameEngineSingleton<GameEngineAudio>.Instance.Click();
				menuWheel.PurchasePremiumSpin();
				return;
			}

			if(spinAfterAbortClicked)
			{
				GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Spin:SpinAfterAbort");
			}
			else if(spinConfiguration.Premium)
			{
				GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Spin:SpinPremium");
			}
			else
			{
				GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Spin:SpinFree");
			}

			menuWheel.lastSpinWasFreeSpin = !spinConfiguration.Premium;
		
			// Each spin restarts braking from 200 and the flutter phase from 0.
			brakeSpeed = kBrakeSpeedStart;

			menuHeader.FadeOutPanel(0.3f);
			sinHelper = 0;

			GameEngineSingleton<GameEngineAudio>.Instance.PlayOneShot(audioPush);

			// This is the integer overload, so maxSpeed is a whole number from 450 to 549.
			maxSpeed = UnityEngine.Random.Range(450, 550);

			// Must come after maxSpeed is set, since the simulation brakes from it.
			rotationNeededToSlowDown = CalculateSlowDown();

			audioSourceTurn.Play();

			speed = 1.0f;

			wheelState = WheelState.Accelerating;

			int numPies = 12;

			// Segments to advance, wrapped into 0–11: going from segment 10 to segment 3 gives -7
			// + 12 = 5.
			int pieDifference = spinTarget - lastSpinTarget;

			if (pieDifference < 0) {
				pieDifference = numPies + pieDifference;
			}

			// For that example, five segments at 30° plus four full turns of 360° gives 150 + 1440
			// = 1590°.
			float rotation = (pieDifference * kPieAngle) + (numPies * kPieAngle * 4);

			// Adds up to ±9° of jitter, which is less than the 15° half-width of a segment.
			destinationRotation = lastEndRotation + rotation - overRotation + UnityEngine.Random.Range(-9.0f, 9.0f);

			lastSpinTarget = spinTarget;

			animatorGlow.Play("Glow");
			animatorButtonGlow.CrossFade("Default", 0.3f);

			// GrantDone re-enables the back button, and Configure re-enables the spin button.
			menuWheel.buttonBack.interactable = false;
			buttonSpin.interactable = false;
			imageSpin.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Halts at once without calling SpinDone, so no reward is counted or claimed, and
	/// lastEndRotation keeps its previous value.
	/// </summary>
	public void Stop()
	{
		audioSourceKnob.Stop();
		audioSourceTurn.Stop();
		speed = 0.0f;
		wheelState = WheelState.Idle;
	}

	/// <summary>
	/// The balances captured below are the base that the count-up adds to.
	/// </summary>
	public void SpinDone()
	{
		animatorGlow.Play("Glow");
		
		menuHeader.FadeInPanel(1.0f);

		invokeSteps = 0;
		initialCoins = GameEngineSingleton<PlayerAccount>.Instance.userProfile.coins;
		currentCoins = initialCoins;
		initialCash = GameEngineSingleton<PlayerAccount>.Instance.userProfile.cash;
		currentCash = initialCash;

		// The first tick fires at once, then one every 0.2 s until AddReward cancels it.
		InvokeRepeating("AddReward", 0, 0.2f);

		if (winCoins > 0) 
		{
			coinMoverCoins.Spawn();
		}

		if(winCash > 0)
		{
			coinMoverCash.Spawn();
		}

		// Cleared before the request, so AddReward shows the spinner if the coin movers finish
		// first.
		granted = false;

		// Both callbacks set granted and call GrantDone; only the success callback sets
		// grantResult, logs the win and applies any returned Spins value.
		GameEngineSingleton<PlayerAccount>.Instance.ExecuteCloudScript("RewardSpin", new Dictionary<string, object> {{ "Reward", true } , { "Premium", spinConfiguration.Premium }}, (GameEnginePlayerAccountExecuteCloudScriptResult result, Dictionary<string, object> resultArguments) => {
			if(winCoins > 0)
			{
				GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Spin:WonCoins", winCoins);
				GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Spin:WonCoins:" + winCoins);
			}
			if(winCash > 0)
			{
				GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Spin:WonCash", winCash);
				GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Spin:WonCash:" + winCash);
			}

			if(resultArguments.ContainsKey("Spins"))
			{
				GameEngineSingleton<PlayerAccount>.Instance.SpinGotConfiguration(resultArguments["Spins"].ToString());
			}

			granted = true;
			grantResult = true;
			GrantDone();
	    }, (GameEnginePlayerAccountErrorExecuteCloudScript error) => {
		     granted = true;
			 grantResult = false;
		     GrantDone();
	    });
	}

	public void GrantDone()
	{
		// Waits for the coin movers to stop; AddReward calls back here once they stop, provided
		// the grant has arrived.
		if (coinMoverCash.IsActive () || coinMoverCoins.IsActive ()) 
		{
			return;
		}

		menuWheel.HideSpinner();
		menuWheel.buttonBack.interactable = true;

		// Spin availability is refreshed only after a successful grant.
		if (grantResult) 
		{
			menuWheel.UpdateAvailableSpin ();
		}
	}		

	public void AddReward()
	{
		invokeSteps++;

		// Ten ticks of 0.2 s, each showing its share of the win so far; the tenth shows the
		// whole win.
		if (invokeSteps <= 10) 
		{
			if (winCoins > 0) 
			{
				// Integer arithmetic: a win of 250 shows +25, +50 and so on up to +250 over ticks
				// 1 to 10.
				currentCoins = initialCoins + winCoins * invokeSteps / 10;
				if (currentCoins > initialCoins + winCoins) 
				{
					currentCoins = initialCoins + winCoins;
				}
				menuHeader.SetCoinsLabel (currentCoins);

				GameEngineSingleton<GameEngineAudio>.Instance.PlayOneShot (audioCoin);
			}
			
			if (winCash > 0) 
			{
				currentCash = initialCash + winCash * invokeSteps / 10;
				if (currentCash > initialCash + winCash) 
				{
					currentCash = initialCash + winCash;
				}
				menuHeader.SetCashLabel (currentCash);

				GameEngineSingleton<GameEngineAudio>.Instance.PlayOneShot (audioBankNote);
			}
		}

		// Tick ten stops the movers; the timer keeps running until both report inactive.
		if (invokeSteps == 10) 
		{
			coinMoverCoins.Stop ();
			coinMoverCash.Stop ();
		}

		if (!coinMoverCash.IsActive () && !coinMoverCoins.IsActive ()) 
		{
			CancelInvoke ("AddReward");

			if(!granted)
			{
				menuWheel.ShowSpinner();
			}
			else
			{
				GrantDone();
			}
		}
	}

	float sinHelper;

	/// <summary>
	/// Replays the braking frame by frame from maxSpeed with the same rules as DoSlowDown, counting
	/// frames into brakeSteps and summing the angle covered while speed stays positive. The last
	/// frame, where speed drops to zero or below, is counted but adds no angle.
	/// </summary>
	float CalculateSlowDown()
	{
		float speedHelper = maxSpeed;

		float totalAngle = 0;
		float tmpBrakeSpeed = kBrakeSpeedStart;

		brakeSteps = 0;
		while (true) 
		{
			speedHelper -= tmpBrakeSpeed * stepTime;

			// Deceleration drops by 0.75 per frame while speed exceeds 45, then by 1.05 per frame,
			// down to the floor of 30.
			float step = speedHelper > kLoopSpeed * 0.15f ? 0.75f : 1.05f;

			tmpBrakeSpeed -= step;

			if(tmpBrakeSpeed <= kBrakeSpeedEnd)
			{
				tmpBrakeSpeed = kBrakeSpeedEnd;
			}

			brakeSteps++;

			if (speedHelper <= 0) 
			{
				break;
			}
			else
			{
				totalAngle += speedHelper * stepTime;
			}
		}

		return totalAngle;
	}

	/// <summary>
	/// Returns false on the frame that uses up the last precomputed brake step, which matches the
	/// simulated frame where speed reaches zero.
	/// </summary>
	bool DoSlowDown()
	{
		speed -= brakeSpeed * stepTime;

		float step = speed > kLoopSpeed * 0.15f ? 0.75f : 1.05f;
	
		brakeSpeed -= step;

		if (brakeSpeed <= kBrakeSpeedEnd) 
		{
			brakeSpeed = kBrakeSpeedEnd;
		}

		brakeSteps--;

		return brakeSteps > 0;
	}

	bool CheckStartSlowDown()
	{
		if (Mathf.Abs (rotationZ) >= destinationRotation - rotationNeededToSlowDown) 
		{
			// The wheel is snapped onto the brake point and speed is set to maxSpeed, so the
			// remaining travel matches CalculateSlowDown and the wheel stops at
			// destinationRotation. The caller still rotates by the new speed this frame, which
			// matches the simulation's first step.
			rotationZ = -(destinationRotation - rotationNeededToSlowDown);
			speed = maxSpeed;
			DoSlowDown ();
			wheelState = WheelState.SlowDown;
			return true;
		}
		return false;
	}

	/// <summary>
	/// If speed is still above zero, the wheel stays in SlowDown and this is retried each frame.
	/// </summary>
	void EndRotation()
	{
		if (speed <= 0) {
			speed = 0;
			wheelState = WheelState.Idle;
			audioSourceTurn.Stop();

			GameEngineSingleton<GameEngineAudio>.Instance.PlayOneShot(audioClipWin, false);

			lastEndRotation = Mathf.Abs (rotationZ);

			// Drift left by float stepping, which the next PushClicked takes back.
			overRotation = lastEndRotation - destinationRotation;

			SpinDone ();
		}
	}
}
