/*
 * Runs a Rigidbody skateboard in Unity: each physics step samples speed, position and ground
 * height, then derives the airborne, flat and grinding state. For a board this client drives, it
 * then runs Grinding, Rotations and Velocity before skid marks and sound. A remote board only gets
 * Sound. Heading is a target angle rot3d that rot3dnow chases by a speed-dependent step, and
 * Velocity rebuilds ground velocity from rot3dnow. Contact and zone state live in counters that
 * the collision and trigger callbacks raise and lower by physics material name prefix. Awake must
 * find the "Global" object or the board is marked invalid, and SetAttributes must run before any
 * movement values are non-zero.
 */
using System;
using UnityEngine;

public class Skateboard : MonoBehaviour
{
	/// <summary>
	/// True exactly while a rail is attached; AttachRail sets the rail and ResetRail clears it.
	/// </summary>
	public bool isGrinding
	{
		get
		{
			return attachedRail != null;
		}
	}

	public void Awake()
	{
	// Five tutorial slots, indexed by the digit in a "TutorialTrigger" material name, and an
	// eight-sample horizontal speed history.
	this.tutorTrigger = new int[5];
		this.lastSpeedsXZ = new float[8];
		// Caps total speed at the start of each FixedUpdate, separately from maxSpeed, which only
		// limits pushing.
		this.speedLimit = 25f;
		// photonView is only fetched in multiplayer, so it stays null in single player and is
		// passed as null to gameSynchronizer.
		if (GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer(false))
		{
			this.photonView = base.GetComponent<PhotonView>();
		}
		// Without the Global object the board is invalid, and Start, Update, FixedUpdate and
		// SwitchToSkateboard return early; rigid and game stay unassigned.
		if (GameObject.Find("Global") == null)
		{
			this.invalid = true;
		}
		else
		{
			this.gameSynchronizer = Global.global.gameSynchronizer;
			this.rigid = base.GetComponent<Rigidbody>();
		this.game = Global.global.game;
		}
	}

	private void Start()
	{
		if (this.invalid)
		{
			return;
		}
		// -1 tells CreateMesh to use the stored "SelectedSkateboard"; a networked board takes its
		// index from the second instantiation data entry instead.
		int skateBoardIndex = -1;
		if (this.photonView != null && this.photonView.instantiationData != null && this.photonView.instantiationData.Length > 1)
		{
			skateBoardIndex = (int)this.photonView.instantiationData[1];
		}
		this.CreateMesh(skateBoardIndex);
	}

	public bool IsHover()
	{
		// Reads the board index straight from photon instantiation data rather than from
		// skateboardIndex.
		int index = (int)this.photonView.instantiationData[1];
		SkateboardDefinition skateboardDefinition = this.GetSkateboardDefinition(index);
		return skateboardDefinition.hover;
	}

	/// <summary>
	/// Scales base constants by board and character factors, e.g. factorMaxSpeed 1.2 gives maxSpeed
	/// 15.6 and factorOllieJumpHeight 1.1 gives olliePower 550.
	/// </summary>
	public void SetAttributes(SkateboardDefinition board, CharacterDefinition character)
	{
		this.currentBoard = board;
		this.maxSpeed = 13f * board.factorMaxSpeed;
		this.crashSpeed = 10f;
		this.pushPower = 24f * character.factorAcceleration;
		this.olliePower = 500f * character.factorOllieJumpHeight;
		this.olliePowerLow = 350f * character.factorOllieJumpHeight;
		this.olliePowerRampUp = 200f * character.factorOllieJumpHeight;
		this.ollieTorque = 50f;
		this.rampUpPower = 30f;
		this.grindingSpeed = 3f;
		this.rot3dspeedAir = 7f;
		this.rot3dspeedAirNoTrick = 8f * this.currentBoard.factorRotationAir;
		this.rot3dspeedGround = 5f * board.factorRotationGround;
		this.isHover = board.hover;
		// Ride audio is only applied here in single player; networked boards must call
		// ApplyRideAudio themselves.
		if (!GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer(false))
		{
			this.ApplyRideAudio(this.isHover);
		}
	}

	public void ApplyRideAudio(bool hover)
	{
	// Combined with OR, so this call can set the hover flag but never clear it; only SetAttributes
	// can clear it.
	this.isHover = (this.isHover || hover);
		Global.global.game.audioSourceRide.clip = (this.isHover ? this.clipSkateHover : this.clipSkateStd);
		Global.global.game.audioSourceRide.Play();
	}

	public void EnsureCorrectRideAudio()
	{
	if (this.currentBoard != null)
		{
			this.ApplyRideAudio(this.currentBoard.hover);
		}
	}

	/// <summary>
	/// Keeps the heading across a reset in place: the target heading is saved, and both rot3d and
	/// rot3dnow are set to it afterwards, so any unfinished turn snaps closed.
	/// </summary>
	public void Reset()
	{
		float rot3d = this.rot3d;
		this.Reset(Vector3.zero, 0f, true);
		this.rot3d = (this.rot3dnow = rot3d);
	}

	public void Reset(Vector3 resetPosition, float rotation, bool enableTrails = true)
	{
		// Vector3.zero means "reset in place", so this path can never move the board to the world
		// origin.
		if (resetPosition != Vector3.zero)
		{
			base.transform.rotation = Quaternion.Euler(0f, rotation, 0f);
			base.transform.position = resetPosition;
			this.rot3d = (this.rot3dnow = rotation);
		}
		else if (!this.horizontal || this.rampUpCollide > 0)
		{
			// When tilted or on a ramp, the board is stood upright and lifted 0.625; the current
			// yaw is kept unless a non-zero rotation is given.
			base.transform.rotation = Quaternion.Euler(0f, (rotation == 0f) ? base.transform.rotation.eulerAngles.y : rotation, 0f);
			base.transform.position = new Vector3(base.transform.position.x, base.transform.position.y + 0.625f, base.transform.position.z);
		}
		this.currentSpeed = 0f;
		this.currentSpeedXZ = 0f;
		this.lastSpeedXZ = 0f;
		// Speeds are cleared even for an invalid board; the rest needs a Rigidbody and a trail.
		if (this.rigid == null)
		{
			return;
		}
		this.rigid.velocity = Vector3.zero;
		this.rigid.angularVelocity = Vector3.zero;
		// timerOllie 1 is past every ollie window in Velocity (0.1, 0.15, 0.2 and 0.3), so a reset
		// never triggers lift or torque.
		this.timerOllie = 1f;
		this.timerHardLanding = 0f;
		this.allowTrails = enableTrails;
		this.trail.gameObject.SetActive(this.allowTrails);
	}

	public float GetRotationSinceAirStart()
	{
		// Remote players use the synced heading. The int cast drops fractions, e.g. 365.7 − 5 =
		// 360.7 gives 360.
		if (this.gameSynchronizer.GetPlayerState(this.photonView) == PlayerState.MultiplayerRemote)
		{
			return Mathf.Abs((float)((int)(this.rot3dnowSync - this.inAirStartRot3d)));
		}
		return Mathf.Abs((float)((int)(this.rot3dnow - this.inAirStartRot3d)));
	}

	public void DisableTrails()
	{
		this.allowTrails = false;
		if (this.trail != null && this.trail.gameObject != null)
		{
			this.trail.gameObject.SetActive(false);
		}
	}

	public void Update()
	{
		if (this.invalid)
		{
			return;
		}
		if (this.gameSynchronizer.GetPlayerState(this.photonView) == PlayerState.MultiplayerRemote)
		{
			return;
		}
		// The trail shows only when allowed, while skating, moving faster than 2 now or in the
		// previous step, and outside playback.
		this.trail.gameObject.SetActive(this.allowTrails && this.skater.isSkating && (this.currentSpeed > 2f || this.lastSpeedXZ > 2f) && !Game.playbackModeActive);
	}

	public bool hasGroundContact()
	{
		// Any contact counter counts; hasFullGroundContact instead needs at least four open ramp
		// or floor collision entries.
		return this.rampUpCollide > 0 || this.floorCollide > 0 || this.railCollide > 0;
	}

	public bool hasFullGroundContact()
	{
		return this.rampUpCollide >= 4 || this.floorCollide >= 4;
	}

	public float GetVelocityY()
	{
		if (this.rigid != null)
		{
			return this.rigid.velocity.y;
		}
		return 0f;
	}

	public void FixedUpdate()
	{
		if (this.invalid)
		{
			return;
		}
		if (Game.playbackModeActive)
		{
			return;
		}
		// While watching, horizontal and angular motion is cancelled but gravity still acts.
		if (this.skater.isWatching)
		{
			this.rigid.velocity = new Vector3(0f, this.rigid.velocity.y, 0f);
			this.rigid.angularVelocity = Vector3.zero;
		}
		// The timers count up each step, except timerHardLanding, which counts down from the 0.2
		// set below.
		this.timer += Game.deltaTime;
		this.timerSlowdown += Game.deltaTime;
		this.timerGrinding += Game.deltaTime;
		this.timerInAir += Game.deltaTime;
		this.timerLastJumpSound += Game.deltaTime;
		this.timerHardLanding -= Game.deltaTime;
		this.lastPosition = this.currentPosition;
		this.lastVelocity = this.currentVelocity;
		this.lastSpeedXZ = this.currentSpeedXZ;
		// Shifts the history so index 0 is the newest sample and 7 the oldest; StoppedNoEdge reads
		// indices 1 and 2.
		for (int i = 7; i >= 1; i--)
		{
			this.lastSpeedsXZ[i] = this.lastSpeedsXZ[i - 1];
		}
		this.lastSpeedsXZ[0] = this.lastSpeedXZ;
		// Uses the speed sampled in the previous step, e.g. speed 30 with a limit of 25 divides
		// velocity by 1.2.
		if (this.currentSpeed > this.speedLimit)
		{
			this.rigid.velocity = this.rigid.velocity / (this.currentSpeed / this.speedLimit);
		}
		this.currentPosition = this.rigid.position;
		this.currentVelocity = this.rigid.velocity;
		this.currentSpeed = this.rigid.velocity.magnitude;
		this.currentSpeedXZ = new Vector2(this.rigid.velocity.x, this.rigid.velocity.z).magnitude;
		// Outside a running game the reported speed is zero, which mutes ride audio and hides the
		// trail.
		if (this.game.start == 0 || this.game.endRun >= 3)
		{
			this.currentSpeed = 0f;
		}
		RaycastHit raycastHit;
		float heightDown = 999f;
		float heightAlongBoard = 999f;
		// The layer mask has every bit set except bit 8, and triggers are ignored; a miss leaves
		// the height at 999.
		if (Physics.Raycast(base.transform.position, Vector3.down, out raycastHit, 999f, -257, QueryTriggerInteraction.Ignore))
		{
			heightDown = base.transform.position.y - raycastHit.point.y;
		}
		if (Physics.Raycast(base.transform.position, -base.transform.up, out raycastHit, 999f, -257, QueryTriggerInteraction.Ignore))
		{
			heightAlongBoard = (base.transform.position - raycastHit.point).magnitude;
		}
		// Takes the smaller of the straight-down and along-board distances, so a tilted board on a
		// ramp still reads as near the surface.
		this.height = Mathf.Min(heightDown, heightAlongBoard);
		this.inAirPrev = this.inAir;
		// Hysteresis: leaving the ground needs more than 0.3 of height, staying airborne more than
		// 0.1. At 0.2 with no contacts, a grounded board stays grounded and an airborne one stays
		// airborne.
		this.inAir = (!this.hasGroundContact() && this.height > ((!this.inAir) ? 0.3f : 0.1f));
		this.doingBackflip = (this.skater.trick != 0 && this.skater.trickDef != null && this.skater.trickDef.animationState == Stick.AnimationState.TrickBackflip);
		// Flat when the board's up is within about 53 degrees of world up (cosine 0.6).
		this.horizontal = (Vector3.Dot(base.transform.up, Vector3.up) > 0.6f);
		if (this.floorCollide > 0 && this.horizontal)
		{
			this.lastGroundPosition = base.transform.position;
		}
		// timerInAir is only zeroed after two grounded steps in a row, so Sound can still read the
		// air time on the landing step.
		if (!this.inAir && !this.inAirPrev)
		{
			this.timerInAir = 0f;
		}
		// Arms a 0.2 s hard-landing window while falling faster than 11 at a horizontal speed
		// above 8; it drives grind sound and skid marks after touchdown.
		if (this.inAir && this.horizontal && this.lastVelocity.y < -11f && this.lastSpeedXZ > 8f)
		{
			this.timerHardLanding = 0.2f;
		}
		if (this.isHover && this.skater.isSkating && !this.inAir)
		{
			this.AnimHover();
		}
		// Remote boards only play sound, because their motion comes over the network.
		if (this.gameSynchronizer.GetPlayerState(this.photonView) == PlayerState.MultiplayerRemote)
		{
			this.Sound();
		}
		else
		{
			// Grinding runs before Rotations so the rail heading it writes into rot3d is used in
			// the same step. Velocity is skipped because Grinding already set the velocity.
			if (this.isGrinding)
			{
				this.Grinding();
			}
			if (this.skater.isSkating)
			{
				this.Rotations();
			}
			if (!this.isGrinding)
			{
				this.Velocity();
			}
		if (!this.isHover)
			{
				this.DrawSkidMarks();
			}
			this.Sound();
		}
	}

	/// <summary>
	/// The tutorial always uses board 0; -1 reads the stored selection.
	/// </summary>
	public SkateboardDefinition GetSkateboardDefinition(int index = -1)
	{
		PlayerProfile profile = GameEngineSingleton<PlayerProfile>.Instance;
		if (this.game.isTutor)
		{
			return profile.skateboardDefinitions[0];
		}
		if (index == -1)
		{
			index = GameEngineSingleton<GameEngineStorage>.Instance.plist.getInt("SelectedSkateboard", 0);
		}
		return profile.skateboardDefinitions[index];
	}

	/// <summary>
	/// Steps forward past locked boards and wraps to 0; it needs at least one unlocked board to
	/// stop, and returns to the current board if it is the only one unlocked.
	/// </summary>
	public void SwitchToNextSkateboard()
	{
		PlayerProfile profile = GameEngineSingleton<PlayerProfile>.Instance;
		int index = GameEngineSingleton<GameEngineStorage>.Instance.plist.getInt("SelectedSkateboard", 0);
	bool locked = true;
		while (locked)
		{
			index++;
			if (index >= profile.skateboardDefinitions.Count)
			{
				index = 0;
			}
			locked = !profile.skateboardDefinitions[index].unlocked;
		}
		GameEngineSingleton<GameEngineStorage>.Instance.plist.setInt("SelectedSkateboard", index);
		this.SwitchToSkateboard(index);
	}

	/// <summary>
	/// Same as above in reverse, wrapping from 0 to the last index.
	/// </summary>
	public void SwitchToPrevSkateboard()
	{
		PlayerProfile profile = GameEngineSingleton<PlayerProfile>.Instance;
		int index = GameEngineSingleton<GameEngineStorage>.Instance.plist.getInt("SelectedSkateboard", 0);
		bool locked = true;
		while (locked)
		{
			index--;
			if (index < 0)
			{
				index = profile.skateboardDefinitions.Count - 1;
			}
			locked = !profile.skateboardDefinitions[index].unlocked;
		}
		GameEngineSingleton<GameEngineStorage>.Instance.plist.setInt("SelectedSkateboard", index);
		this.SwitchToSkateboard(index);
	}

	public void SwitchToSkateboard(int index)
	{
	if (this.invalid)
		{
			return;
		}
		// The board mesh is rebuilt in place; the confirmation sound only plays once the intro is
		// skipped.
		this.CreateMesh(index);
		this.switchBoardParticles.Play();
		if (this.gameSynchronizer.isIntroSkipped)
		{
			AudioSource.PlayClipAtPoint(this.game.audioClipScoreAdded, Vector3.zero);
		}
	}

	private void CreateMesh(int index)
	{
		// Object.Destroy is deferred to the end of the frame, so the old children stay until then
		// alongside the new one.
		for (int i = 0; i < this.mesh.childCount; i++)
		{
			UnityEngine.Object.Destroy(this.mesh.GetChild(i).gameObject);
		}
		this.skateboardIndex = index;
		// -1 resolves to the stored selection in skateboardIndex; GetSkateboardDefinition does the
		// same lookup for the prefab.
		if (this.skateboardIndex == -1)
		{
			this.skateboardIndex = GameEngineSingleton<GameEngineStorage>.Instance.plist.getInt("SelectedSkateboard", 0);
		}
		GameObject boardObject = UnityEngine.Object.Instantiate<GameObject>(this.GetSkateboardDefinition(index).prefabSkateboard, this.mesh);
		// The board model takes this object's layer, so it renders and is culled the same way.
		boardObject.layer = base.gameObject.layer;
		MeshRenderer meshRenderer = boardObject.GetComponent<MeshRenderer>();
		if (meshRenderer != null)
		{
			meshRenderer.receiveShadows = false;
		}
		boardObject.transform.localPosition = Vector3.zero;
		boardObject.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
	}

	public void Sound()
	{
		// Only the controlling client drives audio. For example, speed 10 gives a volume of 0.55
		// and a pitch of 1.3.
		if (this.gameSynchronizer.HasControl(this.photonView))
		{
			float volume = 0.3f + this.currentSpeed * 0.025f;
			this.game.audioSourceRide.volume = ((this.inAir || this.currentSpeed < 0.05f) ? 0f : volume);
			this.game.audioSourceRide.pitch = 0.8f + this.currentSpeed * 0.05f;
			// Grind sound and sparks play for rail contact without floor contact above speed 3, or
			// on the ground during the hard-landing window.
			if ((this.railCollide != 0 && this.floorCollide == 0 && this.currentSpeed > 3f) || (!this.inAir && this.timerHardLanding > 0f))
			{
				if (!this.game.audioSourceGrind.isPlaying)
				{
					this.game.audioSourceGrind.Play();
				}
				this.game.audioSourceGrind.volume = volume;
				this.game.audioSourceGrind.pitch = 0.8f + this.currentSpeed * 0.05f;
				if (!this.railSparks.isPlaying)
				{
					this.railSparks.Play();
				}
			}
			else
			{
				this.game.audioSourceGrind.Stop();
				this.railSparks.Stop();
			}
			// A jump sound plays on the takeoff step if an ollie began under 0.2 s ago or the
			// board is in a stabilize zone; it is held off for 0.3 s after the last one.
			if (this.inAir && !this.inAirPrev && !this.isGrinding && (this.timerOllie < 0.2f || this.stabalizeTrigger > 0) && (this.groundContactTrigger == 0 || this.skater.ollie != 0) && this.timerLastJumpSound > 0.3f)
			{
				if (!this.isHover)
				{
					Game.PlayRecordableAudioClip(this.game.audioClipJump, base.transform.position, 1f);
				}
				this.timerLastJumpSound = 0f;
			}
			// A landing sound plays at 1.5× volume after more than 0.3 s in the air; dust is only
			// raised off ramps.
			if (!this.inAir && this.inAirPrev && !this.isGrinding && this.groundContactTrigger == 0 && this.timerInAir > 0.3f)
			{
				if (!this.isHover)
				{
					Game.PlayRecordableAudioClip(this.game.audioClipLand, base.transform.position, volume * 1.5f);
				}
				if (this.rampUpCollide == 0)
				{
					this.PlayDust();
				}
			}
		}
	}

	public bool NearMaxSpeed()
	{
		return this.currentSpeed > this.maxSpeed * 0.9f;
	}

	/// <summary>
	/// transform.right is the board's forward. The force tapers by (maxSpeed − 0.5·speed)/maxSpeed,
	/// e.g. maxSpeed 13 at speed 6.5 gives 0.75. pushFactor is not set in this class.
	/// </summary>
	public void doPush(float multiplier = 1f)
	{
		if (this.currentSpeed < this.maxSpeed)
		{
			this.rigid.AddForceAtPosition(base.transform.right * this.pushPower * this.pushFactor * multiplier * ((this.maxSpeed - this.currentSpeed * 0.5f) / this.maxSpeed), base.transform.position);
		}
		this.timerSlowdown = 0f;
	}

	public void doBrake()
	{
		// Removes 20% of velocity per call, so braking strength depends on how often it is called.
		this.rigid.velocity = this.rigid.velocity * 0.8f;
	}

	public void doKeepSpeed()
	{
		if (this.currentSpeed < this.maxSpeed)
		{
			Vector3 forward = base.transform.right;
			float timeScaleFactor = GameEngineMath.ScaleValueInvertedWithSource(Time.timeScale, 0.5f, 1f, 2f, 1f);
			// A gentle 20% push that holds speed, scaled by a factor derived from Time.timeScale.
			this.rigid.AddForceAtPosition(forward * this.pushPower * 0.2f * timeScaleFactor, base.transform.position);
		}
		this.timerSlowdown = 0f;
	}

	public void doOllie(bool lowOllie)
	{
		float power = lowOllie ? this.olliePowerLow : this.olliePower;
		// A full ollie turns upward velocity into forward force, capped at the ollie power. Total
		// force stays equal to power. For example, vy 4 gives 200 forward and 300 up out of 500.
		float forwardForce = (!lowOllie) ? (this.rigid.velocity.y * 50f) : 0f;
		forwardForce = Mathf.Clamp(forwardForce, 0f, power);
		float timeScaleFactor = GameEngineMath.ScaleValueInvertedWithSource(Time.timeScale, 0.5f, 1f, 2f, 1f);
		this.rigid.AddForceAtPosition(Vector3.up * (power - forwardForce) * timeScaleFactor, base.transform.position);
		this.rigid.AddForceAtPosition(base.transform.right * forwardForce * timeScaleFactor, base.transform.position);
		// Starting timerOllie opens the windows in Velocity: a minimum lift of 5 up to 0.1 s,
		// torque up to 0.2 s, and leveling after 0.3 s.
		this.timerOllie = 0f;
	}

	public void doOllieRampUp()
	{
		// A pure vertical impulse with no time scaling and no forward component.
		this.rigid.AddForceAtPosition(Vector3.up * this.olliePowerRampUp, base.transform.position);
		this.timerOllie = 0f;
	}

	public void AttachRail(RailController rail)
	{
		// Re-attaching the same rail is ignored, so its start velocity and timer are not
		// overwritten mid-grind.
		if (rail == this.attachedRail)
		{
			return;
		}
		this.timerGrinding = 0f;
		this.railStartVelocity = this.rigid.velocity;
		this.attachedRail = rail;
		// Step 1 is the approach phase in Grinding; step 2 follows once the board is over the
		// rail.
		this.railingStep = 1;
	}

	public void ResetRail()
	{
		this.lastAttachedRail = this.attachedRail;
		this.attachedRail = null;
		// -1 holds off Velocity's ground rebuild until timerGrinding passes -0.5, which is about
		// 0.5 s after leaving a rail.
		this.timerGrinding = -1f;
	}

	public void DetachRail(bool detachToSide)
	{
		if (this.rigid != null)
		{
			if (this.attachedRail != null)
			{
				if (detachToSide)
				{
					// A side exit sets the upward speed to 5 and adds ±2 to the x or z component,
					// chosen by rail orientation, with the sign taken from the left stick.
					this.rigid.velocity = new Vector3(this.rigid.velocity.x + (this.attachedRail.horizontal ? 0f : ((this.game.joypad.joyL.x >= 0f) ? 2f : -2f)), 5f, this.rigid.velocity.z + (this.attachedRail.horizontal ? ((this.game.joypad.joyL.y >= 0f) ? 2f : -2f) : 0f));
				}
				else
				{
					this.rigid.velocity = new Vector3(this.rigid.velocity.x, 1f, this.rigid.velocity.z);
				}
			}
			this.ResetRail();
			// Heading comes from the travel direction by the same mapping as Velocity, e.g.
			// velocity (0, y, −5) gives atan2(−5, 0) = −90, so rot3d is 90. rot3dnow then follows
			// the transform yaw by the shortest delta.
			this.rot3d = -Mathf.Rad2Deg * Mathf.Atan2(this.rigid.velocity.z, this.rigid.velocity.x);
			this.rot3dnow += Mathf.DeltaAngle(this.rot3dnow, base.transform.rotation.eulerAngles.y);
		}
	}

	public void Grinding()
	{
		this.rigid.angularVelocity = Vector3.zero;
		Vector3 position = base.transform.position;
		// railVelocity points toward the rail's next point at the current horizontal speed.
		Vector3 nextPosition = this.attachedRail.NextPosition(base.transform.position, this.currentVelocity, this.currentSpeedXZ, this.railingStep > 1);
		Vector3 railVelocity = (nextPosition - position).normalized * this.currentSpeedXZ;
		if (this.railingStep == 1)
		{
			// Approach: drop the rail when no longer near it, and advance once over it. During a
			// trick the entry horizontal velocity is kept; otherwise the board is steered onto the
			// rail.
			if (!this.attachedRail.isNearRail(base.transform.position, this.currentVelocity))
			{
				this.ResetRail();
			}
			else if (this.attachedRail.isOverRail(base.transform.position))
			{
				this.railingStep++;
			}
			else if (this.skater.trick != 0)
			{
				this.rigid.velocity = new Vector3(this.railStartVelocity.x, this.rigid.velocity.y, this.railStartVelocity.z);
			}
			else
			{
				float velocityY = this.rigid.velocity.y;
				float railHeight = this.attachedRail.GetRailHeight(base.transform.position);
				// Upward speed is cancelled once the board is more than 0.1 above the rail, so it
				// does not overshoot.
				if (base.transform.position.y > railHeight + 0.1f && velocityY > 0f)
				{
					velocityY = 0f;
				}
				if (this.attachedRail.horizontal)
				{
					if (Mathf.Abs(railVelocity.z) < 4f)
					{
						// The rail-axis speed is held between 4 and 7.5 in magnitude, e.g. 2.5
						// becomes 4 and 9 becomes 7.5.
						railVelocity.z = ((railVelocity.z >= 0f) ? 4f : -4f);
					}
					this.rigid.velocity = new Vector3(this.rigid.velocity.x, velocityY, Mathf.Clamp(railVelocity.z, -7.5f, 7.5f));
				}
				else
				{
					if (Mathf.Abs(railVelocity.x) < 4f)
					{
						railVelocity.x = ((railVelocity.x >= 0f) ? 4f : -4f);
					}
					this.rigid.velocity = new Vector3(Mathf.Clamp(railVelocity.x, -7.5f, 7.5f), velocityY, this.rigid.velocity.z);
				}
			}
		}
		else
		{
			if (this.skater.goofy)
			{
				// Locked grinds always ride in the non-goofy stance; the skater and the board are
				// flipped together.
				this.skater.SwitchGoofy();
				this.SwitchGoofy();
			}
			// Without rail contact, 0.8 is taken from vertical velocity each step to pull the
			// board back down.
			float pullDown = (this.railCollide != 0) ? 0f : -0.8f;
			if (this.attachedRail.horizontal)
			{
				// The component chosen by rail orientation is replaced by a tenth of railVelocity;
				// the other horizontal component is kept.
				this.rigid.velocity = new Vector3(this.rigid.velocity.x, this.rigid.velocity.y + pullDown, railVelocity.z * 0.1f);
			}
			else
			{
				this.rigid.velocity = new Vector3(railVelocity.x * 0.1f, this.rigid.velocity.y + pullDown, this.rigid.velocity.z);
			}
			// Unless the board is falling faster than 0.05, velocity decays 1% per step.
			if (this.rigid.velocity.y >= -0.05f)
			{
				this.rigid.velocity = this.rigid.velocity * 0.99f;
			}
			// Heading follows velocity plus or minus 90 by stance, applied by the shortest delta
			// so rot3d keeps its winding.
			float railHeading = -Mathf.Rad2Deg * Mathf.Atan2(this.rigid.velocity.z, this.rigid.velocity.x) + ((!this.skater.goofy) ? -90f : 90f);
			this.rot3d += Mathf.DeltaAngle(this.rot3d, railHeading);
		}
	}

	public bool StoppedNoEdge()
	{
		// Stopped only when the current sample and the two previous ones are all below 0.1.
		return this.currentSpeedXZ < 0.1f && this.lastSpeedsXZ[1] < 0.1f && this.lastSpeedsXZ[2] < 0.1f;
	}

	public bool IsGoingUpHalfpipe()
	{
		return this.rampUpCollide > 0 && this.IsGoingUpRamp();
	}

	public bool IsGoingUpRamp()
	{
		// Unity reports the z Euler angle in 0..360 and this tests it against 20 directly.
		return this.currentVelocity.y > 1f && base.transform.rotation.eulerAngles.z > 20f;
	}

	public void Velocity()
	{
		// The ground velocity is rebuilt from heading only when grounded for two steps and more
		// than 0.5 s after a rail.
		if (!this.inAir && !this.inAirPrev && this.timerGrinding > -0.5f)
		{
			this.edgeHelp = false;
			float speedXZ = this.currentSpeedXZ;
			// Each step presses the board down by 0.1·timeScale.
			float y = this.rigid.velocity.y - 0.1f * Time.timeScale;
			// A sudden halving of flat-ground speed, e.g. from 8 to 3, gets one assist: the
			// previous speed is restored and the board pops up 0.5. edgeHelpTrys blocks a second
			// assist until a normal step resets it.
			if (this.skater.isSkating && this.horizontal && this.currentSpeedXZ < this.lastSpeedXZ * 0.5f && this.lastSpeedXZ > 1f && !this.IsGoingUpRamp())
			{
				if (this.StoppedNoEdge() || this.edgeHelpTrys >= 1)
				{
					this.edgeHelp = false;
				}
				else
				{
					this.edgeHelp = true;
					this.edgeHelpTrys++;
					speedXZ = this.lastSpeedXZ;
					y = 0.5f;
				}
			}
			else
			{
				this.edgeHelpTrys = 0;
			}
			// Heading to velocity: x = cos, z = -sin. For example, rot3dnow 90 gives velocity (0,
			// y, -speed).
			this.rigid.velocity = new Vector3(Mathf.Cos(this.rot3dnow * Mathf.Deg2Rad) * speedXZ, y, -Mathf.Sin(this.rot3dnow * Mathf.Deg2Rad) * speedXZ);
			if (this.edgeHelp)
			{
				// Moves on from the last position by one 1/60 s step of the new velocity, so the
				// snag does not hold the board back.
				this.rigid.position = this.lastPosition + this.rigid.velocity / 60f;
				this.currentPosition = this.rigid.position;
			}
		}
		// Off the board, horizontal speed is clamped to ±5 and rot3dnow follows the physical yaw.
		if (!this.skater.isSkating)
		{
			Vector3 velocity = this.rigid.velocity;
			velocity.x = Mathf.Clamp(velocity.x, -5f, 5f);
			velocity.z = Mathf.Clamp(velocity.z, -5f, 5f);
			this.rigid.velocity = velocity;
			this.rot3dnow += Mathf.DeltaAngle(this.rot3dnow, base.transform.rotation.eulerAngles.y);
		}
		else if (this.game.start != 0 && this.game.endRun < 3)
		{
			// Pitch is the x Euler angle folded to 0..180.
			float pitch = Mathf.Abs(Mathf.DeltaAngle(0f, base.transform.rotation.eulerAngles.x));
			if (this.rampUpCollide > 0 && this.currentSpeed > this.maxSpeed * 0.5f && this.rigid.velocity.y > 1f && pitch < 30f)
			{
				// A boost of 10·rampUpPower is added only when stabalizeTrigger exceeds 5.
				float stabilizeBoost = (this.stabalizeTrigger <= 5) ? 0f : (this.rampUpPower * 10f);
				// Extra lift shrinks as speed nears maxSpeed. liftReduction is clamped to 0..rampUpPower,
				// so the applied force stays between 0 and rampUpPower plus the boost.
				float liftReduction = (this.maxSpeed - this.currentSpeed) * 5f;
				// For example, maxSpeed 13 at speed 10 gives 15, which stays under a rampUpPower
				// of 30, so 15 of lift is applied.
				liftReduction = Mathf.Clamp(liftReduction, 0f, this.rampUpPower);
				if (Mathf.Abs(this.rigid.velocity.y) < this.maxSpeed && !this.game.exitRamp)
				{
					this.rigid.AddForceAtPosition(new Vector3(0f, this.rampUpPower - liftReduction + stabilizeBoost, 0f), base.transform.position);
				}
			}
			// Going down a ramp pushes the board down and along its horizontal velocity at twice
			// that velocity.
			if (this.rampUpCollide > 0 && this.rigid.velocity.y < -1f && pitch < 30f && Mathf.Abs(this.rigid.velocity.y) < this.maxSpeed)
			{
				this.rigid.AddForceAtPosition(new Vector3(this.rigid.velocity.x * 2f, -this.rampUpPower, this.rigid.velocity.z * 2f), base.transform.position);
			}
			// Inside a ground-contact zone without an ollie, fast boards are pressed down; above
			// 1.2·maxSpeed only the vertical push is applied.
			if (this.groundContactTrigger > 0 && this.skater.ollie == 0 && this.currentSpeed > this.maxSpeed * 0.5f)
			{
				if (this.currentSpeed < this.maxSpeed * 1.2f)
				{
					this.rigid.AddForceAtPosition(new Vector3(this.rigid.velocity.x, -this.rampUpPower, this.rigid.velocity.z), base.transform.position);
				}
				else
				{
					this.rigid.AddForceAtPosition(new Vector3(0f, -this.rampUpPower, 0f), base.transform.position);
				}
			}
			// timerOllie only advances here, while skating during a run.
			this.timerOllie += Game.deltaTime;
			if (this.inAir)
			{
				// Airborne spin comes only from the explicit rotations, so physics angular
				// velocity is cleared.
				this.rigid.angularVelocity = Vector3.zero;
				// A slow board in a stabilize zone is pulled 10% toward its recorded entry point,
				// scaled by frame factor, and loses horizontal speed. A zero entry point disables
				// the pull.
				if (this.stabalizeTrigger > 0 && this.skater.ollie == 0 && this.stabalizeEntryPoint != Vector3.zero && !this.game.exitRamp && !this.horizontal && this.currentSpeedXZ < 5f)
				{
					base.transform.position = Vector3.Lerp(base.transform.position, new Vector3(this.stabalizeEntryPoint.x, base.transform.position.y, this.stabalizeEntryPoint.z), 0.1f * Game.deltaTimeFactor);
					this.rigid.velocity = new Vector3(0f, this.rigid.velocity.y, 0f);
				}
				else
				{
					Vector3 eulerAngles = base.transform.rotation.eulerAngles;
					if (this.timerOllie < 0.1f)
					{
						if (this.rigid.velocity.y < 5f)
						{
							this.rigid.velocity = new Vector3(this.rigid.velocity.x, 5f, this.rigid.velocity.z);
						}
					}
					else if (this.inAir && this.timerOllie < 0.15f && eulerAngles.z < 20f)
					{
						this.rigid.AddTorque(base.transform.forward * this.ollieTorque);
					}
					else if (this.inAir && this.timerOllie < 0.2f && eulerAngles.z < 50f)
					{
						this.rigid.AddTorque(base.transform.forward * this.ollieTorque);
					}
					// After 0.3 s the board levels toward flat, faster below height 2.5. Angles
					// are folded to −180..180 so the lerp takes the short way, and yaw is forced
					// to rot3dnow.
					if (this.timerOllie > 0.3f && !this.doingBackflip)
					{
						if (eulerAngles.x > 180f)
						{
							eulerAngles.x -= 360f;
						}
						if (eulerAngles.z > 180f)
						{
							eulerAngles.z -= 360f;
						}
						eulerAngles.y = this.rot3dnow;
						float levelingRate = 0.02f;
						if (this.height < 2.5f)
						{
							levelingRate = 0.1f;
						}
						base.transform.rotation = Quaternion.Euler(Vector3.Lerp(eulerAngles, new Vector3(0f, eulerAngles.y, 0f), levelingRate * Game.deltaTimeFactor));
					}
					// For the first 0.5 s of a rising ollie in an air-speed zone, the dominant
					// axis (above 8, with the other below 4) is pulled 20% toward the target only
					// when slower. Vertical velocity is always pulled 20% toward its target.
					if (this.airSpeedTrigger > 0 && this.skater.ollie != 0 && this.timerInAir < 0.5f && this.rigid.velocity.y > 0f && this.airSpeedComponent != null)
					{
						if (this.airSpeedComponent.targetVelocity.x > 0f && Mathf.Abs(this.rigid.velocity.x) > 8f && Mathf.Abs(this.rigid.velocity.z) < 4f)
						{
							float x = this.airSpeedComponent.targetVelocity.x;
							float y = this.airSpeedComponent.targetVelocity.y;
							float t = (Mathf.Abs(this.rigid.velocity.x) >= x) ? 0f : 0.2f;
							this.rigid.velocity = new Vector3(Mathf.Lerp(this.rigid.velocity.x, (this.rigid.velocity.x >= 0f) ? x : (-x), t), Mathf.Lerp(this.rigid.velocity.y, y, 0.2f), this.rigid.velocity.z);
						}
						else if (this.airSpeedComponent.targetVelocity.z > 0f && Mathf.Abs(this.rigid.velocity.z) > 8f && Mathf.Abs(this.rigid.velocity.x) < 4f)
						{
							float z = this.airSpeedComponent.targetVelocity.z;
							float y = this.airSpeedComponent.targetVelocity.y;
							float t = (Mathf.Abs(this.rigid.velocity.z) >= z) ? 0f : 0.2f;
							this.rigid.velocity = new Vector3(this.rigid.velocity.x, Mathf.Lerp(this.rigid.velocity.y, y, 0.2f), Mathf.Lerp(this.rigid.velocity.z, (this.rigid.velocity.z >= 0f) ? z : (-z), t));
						}
					}
				}
			}
		}
	}

	public void Rotations()
	{
		// On the ground, rot3d is wrapped to −180..180 and rot3dnow is brought within 180 of it by
		// whole turns, so the chase takes the short path. In the air both stay unwrapped, so spins
		// add up for GetRotationSinceAirStart.
		if (!this.inAir)
		{
			while (this.rot3d > 180f)
			{
				this.rot3d -= 360f;
			}
			while (this.rot3d < -180f)
			{
				this.rot3d += 360f;
			}
			while (Mathf.Abs(this.rot3dnow - this.rot3d) > 180f && this.rot3dnow > 0f)
			{
				this.rot3dnow -= 360f;
			}
			while (Mathf.Abs(this.rot3dnow - this.rot3d) > 180f && this.rot3dnow < 0f)
			{
				this.rot3dnow += 360f;
			}
		}
		float frameFactor = Game.deltaTimeFactor;
		Vector3 eulerAngles = base.transform.rotation.eulerAngles;
		if (this.inAir)
		{
			if (this.skater.trick == 0)
			{
				this.rot3dspeed = this.rot3dspeedAirNoTrick;
			}
			else
			{
				this.rot3dspeed = this.rot3dspeedAir * this.currentBoard.factorRotationAir;
			}
			if (!this.inAirPrev)
			{
				// The takeoff heading is recorded on the first airborne step.
				this.inAirStartRot3d = this.rot3dnow;
			}
		}
		float turnStep = this.rot3dspeed;
		if (!this.inAir)
		{
			this.rot3dspeed = this.rot3dspeedGround;
			// The ground turn step shrinks slightly with speed, e.g. 5 × (13 − 1)/13 ≈ 4.6 at
			// speed 10. It doubles on a rail and halves when land equals 2.
			turnStep = this.rot3dspeed * (this.maxSpeed - this.currentSpeed * 0.1f) / this.maxSpeed;
			if (this.isGrinding)
			{
				turnStep *= 2f;
			}
			else if (this.skater.land == 2)
			{
				turnStep *= 0.5f;
			}
		}
		turnStep *= frameFactor;
		float previousRot3dnow = this.rot3dnow;
		// Outside one step of the target, rot3dnow moves one step toward it and lean builds by ±1
		// per frame factor up to ±20. Within one step it snaps and the lean decays toward zero.
		if (Mathf.Abs(this.rot3dnow - this.rot3d) >= turnStep)
		{
			if (!this.doingBackflip)
			{
				// During a backflip the yaw is frozen, but the lean still changes.
				this.rot3dnow += ((this.rot3dnow >= this.rot3d) ? (-turnStep) : turnStep);
			}
			this.leanover += (((this.rot3dnow >= this.rot3d) ? 1f : -1f) * frameFactor);
			this.leanover = Mathf.Clamp(this.leanover, -20f, 20f);
		}
		else
		{
			this.rot3dnow = this.rot3d;
			if (this.leanover < -frameFactor)
			{
				this.leanover += frameFactor;
			}
			else if (this.leanover > frameFactor)
			{
				this.leanover -= frameFactor;
			}
			else
			{
				this.leanover = 0f;
			}
		}
		if (this.inAir && !this.isGrinding)
		{
			this.rigid.maxAngularVelocity = 30f;
			// In the air the transform turns by the actual heading change, clamped to one step; a
			// backflip also pitches by one step around forward.
			base.transform.Rotate(Vector3.up, Mathf.Clamp(this.rot3dnow - previousRot3dnow, -turnStep, turnStep), Space.Self);
			if (this.doingBackflip)
			{
				base.transform.Rotate(Vector3.forward, turnStep, Space.Self);
			}
		}
		else if (this.isGrinding)
		{
			if (eulerAngles.x > 180f)
			{
				eulerAngles.x -= 360f;
			}
			if (eulerAngles.z > 180f)
			{
				eulerAngles.z -= 360f;
			}
			eulerAngles.y = this.rot3dnow;
			// On a rail the board eases 10% toward level with its yaw set to rot3dnow; on flat
			// ground the yaw snaps, and on slopes it turns by the clamped change.
			base.transform.rotation = Quaternion.Euler(Vector3.Lerp(eulerAngles, new Vector3(0f, eulerAngles.y, 0f), 0.1f));
		}
		else if (this.horizontal)
		{
			base.transform.Rotate(Vector3.up, Mathf.DeltaAngle(base.transform.rotation.eulerAngles.y, this.rot3dnow), Space.Self);
		}
		else
		{
			base.transform.Rotate(Vector3.up, Mathf.Clamp(this.rot3dnow - previousRot3dnow, -this.rot3dspeedGround, this.rot3dspeedGround), Space.Self);
		}
		// Lean is shown as the deck's local x rotation.
		this.deck.localRotation = Quaternion.Euler(this.leanover, this.deck.localRotation.eulerAngles.y, this.deck.localRotation.eulerAngles.z);
	}

	public void PlayDust()
	{
		this.dustParticles.transform.position = base.transform.position;
		this.dustParticles.Play();
	}

	private void DrawSkidMarks()
	{
		bool hardLanding = this.skater.land == 2 && this.timerHardLanding > 0f;
		// The left mark shows for lean below −2 or above 15, the right one for lean above 2 or
		// below −15. A hard landing marks both.
		this.skidMarkRearLeft.shouldMark = ((this.hasFullGroundContact() && this.currentSpeed > 5f && (this.leanover < -2f || this.leanover > 15f)) || hardLanding);
		this.skidMarkRearRight.shouldMark = ((this.hasFullGroundContact() && this.currentSpeed > 5f && (this.leanover > 2f || this.leanover < -15f)) || hardLanding);
	}

	private void AnimHover()
	{
		float hoverOffset = 0f;
		if (this.skater.trick == 0)
		{
			// The board bobs ±0.05 at 6 radians per second when no trick runs; the deck sits 0.1
			// above the mesh.
			hoverOffset = Mathf.Sin(Time.timeSinceLevelLoad * 6f) * 0.05f;
		}
		this.mesh.localPosition = new Vector3(this.mesh.localPosition.x, hoverOffset, this.mesh.localPosition.z);
		this.deck.localPosition = new Vector3(this.deck.localPosition.x, hoverOffset + 0.1f, this.deck.localPosition.z);
	}

	public void SwitchGoofy()
	{
		// Both headings and the transform turn 180, and mesh x and z scale are negated so the
		// model keeps facing the same way.
		this.rot3d += 180f;
		this.rot3dnow += 180f;
		base.transform.Rotate(0f, 180f, 0f);
		this.mesh.localScale = new Vector3(-this.mesh.localScale.x, this.mesh.localScale.y, -this.mesh.localScale.z);
	}

	private void OnCollisionEnter(Collision other)
	{
		// Prefix order matters: "GroundCar" also starts with "Ground", so it counts as floor
		// before the car shake check.
		if (other.collider.material.name.StartsWith("RampUp"))
		{
			this.rampUpCollide++;
		}
		else if (other.collider.material.name.StartsWith("Ground") || other.collider.material.name.StartsWith("Default"))
		{
			this.floorCollide++;
		}
		else if (other.collider.material.name.StartsWith("Rail"))
		{
			this.railCollide++;
		}
		if (other.collider.material.name.StartsWith("GroundCar") && other.transform.parent.GetComponent<Car>() != null)
		{
			other.transform.parent.GetComponent<Car>().Shake();
		}
	}

	private void OnCollisionExit(Collision other)
	{
		// Each counter is lowered by the same prefix test used on enter.
		if (this.rampUpCollide > 0 && other.collider.material.name.StartsWith("RampUp"))
		{
			this.rampUpCollide--;
		}
		else if ((this.floorCollide > 0 && (other.collider.material.name.StartsWith("Ground") || other.collider.material.name.StartsWith("Default"))) || other.collider.material.name.StartsWith("Default"))
		{
			this.floorCollide--;
		}
		else if (this.railCollide > 0 && other.collider.material.name.StartsWith("Rail"))
		{
			this.railCollide--;
		}
	}


	private void OnTriggerEnter(Collider other)
	{
		if (other.material.name.StartsWith("AirStabalize"))
		{
			// The entry point is recorded only on the first nested entry, when rising with pitch
			// under 30; otherwise it is zero, which turns off the pull in Velocity.
			if (this.stabalizeTrigger == 0)
			{
				float pitch = Mathf.Abs(Mathf.DeltaAngle(0f, base.transform.rotation.eulerAngles.x));
				if (this.rigid.velocity.y > 0.1f && pitch < 30f)
				{
					this.stabalizeEntryPoint = base.transform.position;
				}
				else
				{
					this.stabalizeEntryPoint = Vector3.zero;
				}
			}
			this.stabalizeTrigger++;
		}
		else if (other.material.name.StartsWith("FallOffCube"))
		{
			this.fallOffCubeTrigger++;
		}
		else if (other.material.name.StartsWith("GroundContact"))
		{
			this.groundContactTrigger++;
		}
		else if (other.material.name.StartsWith("NoCrash"))
		{
			this.noCrashTrigger++;
		}
		else if (other.material.name.StartsWith("CameraMoveUp"))
		{
			this.cameraMoveUpTrigger++;
		}
		else if (other.material.name.StartsWith("CameraMaxX"))
		{
			this.cameraMaxXTrigger++;
		}
		else if (other.material.name.StartsWith("AirSpeed"))
		{
			this.airSpeedTrigger++;
			this.airSpeedComponent = other.transform.GetComponent<AirSpeedTrigger>();
		}
		if (this.game.isTutor && other.material.name.StartsWith("TutorialTrigger"))
		{
			// Reads the single character after the 15-character "TutorialTrigger" prefix, which
			// must be a digit from 0 to 4 for the five-slot array.
			int triggerIndex = int.Parse(other.material.name.Substring(15, 1));
			this.tutorTrigger[triggerIndex]++;
		}
		bool canCollect = this.skater.isSkating;
		// Remote boards never collect multipliers; only the local skater can.
		if (GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer(false) && this.gameSynchronizer.GetPlayerState(this.photonView) == PlayerState.MultiplayerRemote)
		{
			canCollect = false;
		}
		if (canCollect && other.material.name.StartsWith("Multiplier") && other.transform.GetComponent<Multiplier>() != null)
		{
			Multiplier multiplier = other.transform.GetComponent<Multiplier>();
			this.game.ActivateMultiplier(multiplier, false);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (other.material.name.StartsWith("AirStabalize"))
		{
			this.stabalizeTrigger--;
		}
		else if (other.material.name.StartsWith("FallOffCube"))
		{
			this.fallOffCubeTrigger--;
		}
		else if (other.material.name.StartsWith("GroundContact"))
		{
			this.groundContactTrigger--;
		}
		else if (other.material.name.StartsWith("NoCrash"))
		{
			this.noCrashTrigger--;
		}
		else if (other.material.name.StartsWith("CameraMoveUp"))
		{
			this.cameraMoveUpTrigger--;
		}
		else if (other.material.name.StartsWith("CameraMaxX"))
		{
			this.cameraMaxXTrigger--;
		}
		else if (other.material.name.StartsWith("AirSpeed"))
		{
			this.airSpeedTrigger--;
		}
		if (this.game.isTutor && other.material.name.StartsWith("TutorialTrigger"))
		{
			int triggerIndex = int.Parse(other.material.name.Substring(15, 1));
			this.tutorTrigger[triggerIndex]--;
		}
		if (other.material.name.StartsWith("DominationTrigger"))
		{
			// The trigger's parent is remembered as the last touched ramp when the board leaves
			// it.
			this.lastTouchedRamp = other.gameObject.transform.parent.gameObject;
		}
	}

	public Game game;

	public Stick skater;

	public Transform mesh;

	public Transform deck;

	public Transform shadow;

	public ParticleSystem dustParticles;

	public ParticleSystem railSparks;

	public ParticleSystem switchBoardParticles;

	public TrailRenderer trail;

	public float timer;

	public float timerSlowdown;

	public float timerOllie;

	
	public float timerGrinding;

	
	public float timerInAir; 

	public float timerLastJumpSound;

	public float timerHardLanding;

	/// <summary>
	/// Target heading in degrees that the board turns toward.
	/// </summary>
	public float rot3d;

	/// <summary>
	/// Current heading in degrees, moved toward rot3d each step and used for ground velocity.
	/// </summary>
	public float rot3dnow;

	/// <summary>
	/// Heading received for remote players, read by GetRotationSinceAirStart.
	/// </summary>
	public float rot3dnowSync;

	public float rot3dspeed;

	public float rot3dspeedAir;

	public float rot3dspeedAirNoTrick;

	public float rot3dspeedGround;

	public float height;

	/// <summary>
	/// Deck roll in degrees, −20..20, built up while turning.
	/// </summary>
	public float leanover;

	/// <summary>
	/// Open collision counts per surface type, raised on enter and lowered on exit.
	/// </summary>
	public int floorCollide;

	public int rampUpCollide;

	public int railCollide;

	/// <summary>
	/// Nesting count of open stabilize zones.
	/// </summary>
	public int stabalizeTrigger;

	public int groundContactTrigger;

	public int noCrashTrigger;

	public int airSpeedTrigger;

	public int cameraMoveUpTrigger;

	public int cameraMaxXTrigger;

	public int fallOffCubeTrigger;


	public int[] tutorTrigger;

	public Vector3 stabalizeEntryPoint;

	public Vector3 currentVelocity;

	public Vector3 lastVelocity;

	public Vector3 currentPosition;

	public Vector3 lastPosition;

	public Vector3 lastGroundPosition;

	public float currentSpeed;

	public float currentSpeedXZ;

	public float lastSpeedXZ;

	/// <summary>
	/// Horizontal speed history, newest first.
	/// </summary>
	public float[] lastSpeedsXZ;

	public float speedLimit;

	public float maxSpeed;

	public float crashSpeed;

	public float pushPower;

	public float olliePower;

	public float olliePowerLow;

	public float olliePowerRampUp;

	public float ollieTorque;

	public float rampUpPower;

	public float grindingSpeed;

	public bool inAir;

	public bool inAirPrev;

	public bool edgeHelp;

	/// <summary>
	/// Edge-help assists since the last normal step, limited to one.
	/// </summary>
	public int edgeHelpTrys;

	public float inAirStartRot3d;

	public bool horizontal;



	public bool doingBackflip;

	public Rigidbody rigid;

	public RailController attachedRail;

	public RailController lastAttachedRail;

	/// <summary>
	/// 1 while approaching a rail, 2 once locked on.
	/// </summary>
	public int railingStep;

	public Vector3 railStartVelocity;

	public SkateboardDefinition currentBoard;

	public GameObject lastTouchedRamp;

	public PhotonView photonView;

	public GameSynchronizer gameSynchronizer;

	/// <summary>
	/// Set in Awake when the Global object is missing.
	/// </summary>
	private bool invalid;

	public int skateboardIndex;

	private bool allowTrails;

	public bool isHover;

	public float pushFactor;

	public AudioClip clipSkateStd;

	public AudioClip clipSkateHover;

	public SkidMark skidMarkRearRight;

	public SkidMark skidMarkRearLeft;

	private AirSpeedTrigger airSpeedComponent;
}
