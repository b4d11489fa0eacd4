using UnityEngine;

/// <summary>
/// The rider: the state machine of the stickman on the board (stand, skate, push, air, ollie,
/// landing, tricks, faint, cheer), the character model it shows and the board pose during tricks.
/// Game drives the local rider through the do* calls; the opponent's copy shows what the owner
/// sends (PlayerSkater's OnTrickData, OnFaint, OnEndFaint).
/// </summary>
public class Stick : MonoBehaviour {

	/// <summary>
	/// Animator states; trick data names its own (animationState, animationStateTrickEnd), and
	/// Unknown there means the plain Trick and TrickEnd states.
	/// </summary>
	public enum AnimationState {
		Unknown,
		Stand,
		Run,
		Sad,
		CheerJump,
		Skate,
		SkatePush,
		SkateAir,
		OllieDown,
		OllieUp,
		OllieLand,
		OllieLandHard,
		Trick,
		TrickEnd,
		TrickKickflip,
		TrickHeelflip,
		TrickShoveIt,
		TrickBackflip,
		Faint
	}

	// Seconds a push, a landing (soft, hard) and an ollie's rise last; a faint lies until
	// faintPain, then until faintEnd.
	const float pushTime = 0.4f;
	const float landTime = 0.25f;
	const float landTimeHard = 0.5f;
	const float ollieUpTime = 0.5f;
	const float faintPain = 1.8f;
	const float faintEnd = 2.5f;
	const float runSpeed = 3f;
	const float turnSpeed = 360f;
	const float boardRotateSpeedDefault = 720f;

	public bool active;
	public bool isSkating;
	public bool isWatching;
	public bool goofy;
	public bool isSad;
	public bool rotationFixed;
	public bool boardToFeet = true;
	public bool boardToHand;
	public bool sendNewTrick;

	public int trick;		// 0 none, 1 board turning, 2 held after the board's rotation
	public int ollie;		// 0 none, 1 crouched (armed), 2 going up, 3 done (lands on the ground)
	public int land;		// 0 none, 1 soft, 2 hard landing
	public int push;		// >0 while a push runs
	public int faint;		// 0 ok, 1 falling, 2 lying in pain
	public int colliding;	// body contacts with obstacles
	public int skaterIndex;

	public float rot3d;
	public float rot3dnow;
	public float speed = 1f;
	public float timer;		// time in the current push, ollie, landing or faint
	public float timerTrick;

	public Vector3 pos3d;
	public Vector3 runTo;
	public Vector3 boardRotation;	// board rotation of the trick still to turn

	public string lastCollision = string.Empty;

	[HideInInspector]
	public TrickDefinition trickDef;
	[HideInInspector]
	public Skateboard skateboard;
	[HideInInspector]
	public PhotonView photonView;

	public Animator animator;
	public Transform visualParts;
	public Transform arrow;
	public GameEngineAnimatedCharacter animatedCharacter;

	public AnimationState animationState;

	public AudioClip clipPush;
	public AudioClip clipPain;
	public AudioClip clipPainGirl;

	private Game game;
	private PlayerSkater playerSkater;
	private bool invalid;
	private bool playback;
	private float tauntTimer;
	private float cheerTimer;
	private float cheerHeight;
	private Vector3 lookPoint;

	void Awake () {
		if (GameObject.Find ("Global") == null) {
			invalid = true;
			return;
		}
		game = Global.global.game;
		playerSkater = GetComponentInParent<PlayerSkater> ();
		if (playerSkater != null) {
			skateboard = playerSkater.skateboard;
		}
		if (GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer (false)) {
			photonView = GetComponentInParent<PhotonView> ();
		}
		if (animatedCharacter != null && animatedCharacter.GetComponent<Animator> () != null) {
			animator = animatedCharacter.GetComponent<Animator> ();
		}
	}

	void Start () {
		if (invalid) {
			return;
		}
		// The network copy takes the character its owner sent; the local rider the stored one.
		int index = -1;
		if (photonView != null && photonView.instantiationData != null && photonView.instantiationData.Length > 0) {
			index = (int)photonView.instantiationData[0];
		}
		if (index == -1) {
			index = GameEngineSingleton<GameEngineStorage>.Instance.plist.getInt ("SelectedAnimatedCharacter", 0);
		}
		SwitchToAnimatedCharacter (index);
	}

	PlayerState State {
		get { return Global.global.gameSynchronizer.GetPlayerState (photonView); }
	}

	void SetAnimationState (AnimationState state) {
		if (animationState == state) {
			return;
		}
		animationState = state;
		if (animator != null) {
			animator.Play (state.ToString ());
		}
	}

	bool IsTrickState (AnimationState state) {
		return state >= AnimationState.Trick && state <= AnimationState.TrickBackflip;
	}

	// ---------- states

	public void doStand () {
		isSkating = false;
		push = 0;
		ollie = 0;
		land = 0;
		EndTrick ();
		SetAnimationState (isSad ? AnimationState.Sad : AnimationState.Stand);
	}

	public void doSkating () {
		isSkating = true;
		faint = 0;
		push = 0;
		ollie = 0;
		land = 0;
		EndTrick ();
		SetAnimationState (AnimationState.Skate);
	}

	/// <summary>
	/// The plain pose on the board, cancelling a push or a crouch; mount also puts a rider who
	/// is off the board on it.
	/// </summary>
	public void doSkateStand (bool mount) {
		push = 0;
		ollie = 0;
		if (mount) {
			isSkating = true;
		}
		if (isSkating && faint == 0 && trick == 0) {
			SetAnimationState (AnimationState.Skate);
		}
	}

	public void doSkatePush () {
		if (!isSkating) {
			return;
		}
		push = 1;
		timer = 0;
		SetAnimationState (AnimationState.SkatePush);
		game.PlayPushSound (clipPush);
	}

	public void doSkateAir () {
		if (!isSkating || trick != 0) {
			return;
		}
		push = 0;
		SetAnimationState (AnimationState.SkateAir);
	}

	public void doOllieDown () {
		if (!isSkating) {
			return;
		}
		ollie = 1;
		push = 0;
		SetAnimationState (AnimationState.OllieDown);
	}

	public void doOllieUp () {
		if (!isSkating) {
			return;
		}
		ollie = 2;
		push = 0;
		land = 0;
		timer = 0;
		SetAnimationState (AnimationState.OllieUp);
	}

	public void doOllieLand (bool hard) {
		if (!isSkating) {
			return;
		}
		if (trick != 0) {
			doTrickEnd ();
		}
		ollie = 0;
		push = 0;
		land = hard ? 2 : 1;
		timer = 0;
		SetAnimationState (hard ? AnimationState.OllieLandHard : AnimationState.OllieLand);
	}

	/// <summary>
	/// Starts the trick, or switches to it while another runs (Up then UpLeft); called every
	/// frame of the selection window, so the same trick is started once.
	/// </summary>
	public void doTrick (TrickDefinition td) {
		if (!isSkating || td == null || (trick != 0 && trickDef == td)) {
			return;
		}
		trickDef = td;
		trick = 1;
		timerTrick = 0;
		boardRotation = td.boardRotation;
		boardToFeet = false;
		// A trick that does not turn the board is a grab: the board goes to the hand.
		boardToHand = td.boardRotation == Vector3.zero && td.animationState != AnimationState.TrickBackflip;
		sendNewTrick = true;
		td.trickUsedCount++;
		SetAnimationState (td.animationState != AnimationState.Unknown ? td.animationState : AnimationState.Trick);

		if (State == PlayerState.MultiplayerMine) {
			playerSkater.TrickDataCounterpart (trick, td.trickNo, boardToFeet, boardToHand, boardRotation, game.GetActiveMessagePoints ());
		}
	}

	public void doTrickEnd () {
		if (trick == 0) {
			return;
		}
		AnimationState endState = trickDef != null ? trickDef.animationStateTrickEnd : AnimationState.Unknown;
		EndTrick ();
		if (isSkating) {
			SetAnimationState (endState != AnimationState.Unknown ? endState : AnimationState.TrickEnd);
		}
		if (State == PlayerState.MultiplayerMine) {
			playerSkater.TrickDataCounterpart (0, 0, boardToFeet, boardToHand, boardRotation, game.GetActiveMessagePoints ());
		}
	}

	public void EndTrick () {
		trick = 0;
		timerTrick = 0;
		boardRotation = Vector3.zero;
		boardToFeet = true;
		boardToHand = false;
		if (skateboard != null) {
			skateboard.mesh.localRotation = Quaternion.identity;
			skateboard.mesh.localPosition = new Vector3 (skateboard.mesh.localPosition.x, 0f, skateboard.mesh.localPosition.z);
		}
		if (isSkating && IsTrickState (animationState)) {
			SetAnimationState (skateboard != null && skateboard.inAir ? AnimationState.SkateAir : AnimationState.Skate);
		}
	}

	/// <summary>
	/// A fall off the board: the rider keeps the board's momentum, or bounces back off what he
	/// hit, and lies as a ragdoll until the faint ends.
	/// </summary>
	public void doFaint (bool hitObstacle) {
		if (faint != 0) {
			return;
		}
		Vector3 velocity = skateboard != null ? skateboard.currentVelocity : Vector3.zero;
		Vector3 force = (hitObstacle ? velocity * -0.5f : velocity) + new Vector3 (game.CCRANDOM_MINUS1_1 (), 3f, game.CCRANDOM_MINUS1_1 ());
		Faint (force);
		if (State == PlayerState.MultiplayerMine) {
			playerSkater.FaintCounterpart (force);
		}
	}

	public void doMultiplayerFaint (Vector3 force) {
		Faint (force);
	}

	void Faint (Vector3 force) {
		if (faint != 0) {
			return;
		}
		isSkating = false;
		faint = 1;
		timer = 0;
		push = 0;
		ollie = 0;
		land = 0;
		EndTrick ();
		SetAnimationState (AnimationState.Faint);
		SetRagdoll (true, force);
	}

	/// <summary>
	/// Stands the rider up; Game puts him back on the board.
	/// </summary>
	public void EndFaint () {
		bool wasFainted = faint != 0 || isPhysics ();
		faint = 0;
		timer = 0;
		SetRagdoll (false, Vector3.zero);
		SetAnimationState (isSad ? AnimationState.Sad : AnimationState.Stand);
		if (wasFainted && State == PlayerState.MultiplayerMine) {
			playerSkater.EndFaintCounterpart ();
		}
	}

	// The animator lets go of the body while it is a ragdoll.
	void SetRagdoll (bool on, Vector3 force) {
		if (animator != null) {
			animator.enabled = !on && !playback;
		}
		if (animatedCharacter == null) {
			return;
		}
		if (on) {
			animatedCharacter.EnableRagdoll (force);
		}
		else {
			animatedCharacter.DisableRagdoll ();
		}
	}

	/// <summary>
	/// The winner's hops; Game calls it every frame of the cheering, so each call keeps it going.
	/// </summary>
	public void doCheerJump () {
		if (animationState != AnimationState.CheerJump) {
			SetAnimationState (AnimationState.CheerJump);
			if (animator != null) {
				animator.SetInteger ("DanceAnimation", game.rnd (0, Game.DANCEANIMATIONS));
			}
			cheerHeight = 0.3f + game.CCRANDOM_0_1 () * 0.3f;
		}
		cheerTimer = 0.1f;
	}

	public void PlayPainSound () {
		CharacterDefinition characterDefinition = GameEngineSingleton<PlayerProfile>.Instance.characterDefinitions[skaterIndex];
		Game.PlayRecordableAudioClip (characterDefinition.isGirl ? clipPainGirl : clipPain, transform.position);
	}

	/// <summary>
	/// Clears every running state; onBoard places the rider on his board (Game then calls
	/// doSkating), otherwise he stays at pos3d (Game then calls doStand).
	/// </summary>
	public void Reset (bool onBoard) {
		SetRagdoll (false, Vector3.zero);
		faint = 0;
		push = 0;
		ollie = 0;
		land = 0;
		colliding = 0;
		lastCollision = string.Empty;
		timer = 0;
		tauntTimer = 0;
		cheerTimer = 0;
		EndTrick ();
		rotationFixed = false;
		if (onBoard && skateboard != null) {
			pos3d = skateboard.transform.position;
			rot3d = rot3dnow = skateboard.rot3dnow;
		}
		runTo = pos3d;
	}

	public void SwitchGoofy () {
		goofy = !goofy;
	}

	/// <summary>
	/// Watching is the turn of the opponent in a match; followTurn false (a new rider) rides.
	/// </summary>
	public void UpdateWatchState (bool followTurn = true) {
		isWatching = followTurn
			&& GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer ()
			&& playerSkater != null && playerSkater.networkPlayer != null
			&& !playerSkater.networkPlayer.hasTurn;
	}

	public bool HasCrashed () {
		return faint != 0;
	}

	public bool isPhysics () {
		return animatedCharacter != null && animatedCharacter.isRagdoll;
	}

	public bool IsTauntRunning () {
		return tauntTimer > 0;
	}

	public void OnPlayback (bool playbackMode) {
		playback = playbackMode;
		if (animator != null) {
			animator.enabled = !playbackMode;
		}
	}

	// ---------- character choice

	public CharacterDefinition GetCharacterDefinition (int index) {
		if (index == -1) {
			index = GameEngineSingleton<GameEngineStorage>.Instance.plist.getInt ("SelectedAnimatedCharacter", 0);
		}
		return GameEngineSingleton<PlayerProfile>.Instance.characterDefinitions[index];
	}

	public void SwitchToNextAnimatedCharacter () {
		SwitchToStoredAnimatedCharacter (1);
	}

	public void SwitchToPrevAnimatedCharacter () {
		SwitchToStoredAnimatedCharacter (-1);
	}

	// Steps through the characters, wrapping around, to the next unlocked one and stores it.
	void SwitchToStoredAnimatedCharacter (int step) {
		PlayerProfile profile = GameEngineSingleton<PlayerProfile>.Instance;
		int index = skaterIndex;
		do {
			index = (index + step + profile.characterDefinitions.Count) % profile.characterDefinitions.Count;
		} while (!profile.characterDefinitions[index].unlocked && index != skaterIndex);
		GameEngineSingleton<GameEngineStorage>.Instance.plist.setInt ("SelectedAnimatedCharacter", index);
		SwitchToAnimatedCharacter (index);
	}

	public void SwitchToAnimatedCharacter (int index) {
		skaterIndex = index;
		GameEngineAnimatedCharacter prefab = GetCharacterDefinition (index).prefabAnimatedCharacter;
		if (prefab == null) {
			return;
		}
		bool ragdoll = isPhysics ();
		if (animatedCharacter != null) {
			Destroy (animatedCharacter.gameObject);
		}
		animatedCharacter = UnityEngine.Object.Instantiate<GameObject> (prefab.gameObject, visualParts).GetComponent<GameEngineAnimatedCharacter> ();
		animatedCharacter.transform.localPosition = Vector3.zero;
		animatedCharacter.transform.localRotation = Quaternion.identity;
		if (animatedCharacter.GetComponent<Animator> () != null) {
			animator = animatedCharacter.GetComponent<Animator> ();
		}
		if (ragdoll) {
			animatedCharacter.EnableRagdoll (Vector3.zero);
		}
		AnimationState state = animationState;
		animationState = AnimationState.Unknown;
		SetAnimationState (state);
	}

	// ---------- update

	void FixedUpdate () {
		if (invalid || playback) {
			return;
		}
		float dt = Game.deltaTime;
		timer += dt;

		if (trick != 0) {
			UpdateTrick (dt);
		}

		// The opponent's copy changes state only by what its owner sends.
		if (!active) {
			return;
		}
		if (push > 0 && timer > pushTime) {
			push = 0;
			if (animationState == AnimationState.SkatePush) {
				SetAnimationState (AnimationState.Skate);
			}
		}
		if (ollie == 2 && (timer > ollieUpTime || (skateboard.inAir && skateboard.rigid.velocity.y < 0))) {
			ollie = 3;
		}
		if (land != 0 && timer > (land == 2 ? landTimeHard : landTime)) {
			land = 0;
			if (animationState == AnimationState.OllieLand || animationState == AnimationState.OllieLandHard) {
				SetAnimationState (AnimationState.Skate);
			}
		}
		if (faint == 1 && timer > faintPain) {
			faint = 2;
		}
		if (faint == 2 && timer > faintEnd) {
			EndFaint ();
		}
	}

	// The board turns by the trick's rotation; once turned it is back at the feet.
	void UpdateTrick (float dt) {
		timerTrick += dt;
		if (trickDef != null && IsTrickState (animationState) == false && isSkating) {
			SetAnimationState (trickDef.animationState != AnimationState.Unknown ? trickDef.animationState : AnimationState.Trick);
		}
		if (boardRotation != Vector3.zero) {
			float step = ((trickDef != null && trickDef.boardRotateSpeed > 0) ? trickDef.boardRotateSpeed : boardRotateSpeedDefault) * dt;
			boardRotation = new Vector3 (Toward0 (boardRotation.x, step), Toward0 (boardRotation.y, step), Toward0 (boardRotation.z, step));
			if (boardRotation == Vector3.zero) {
				trick = 2;
				boardToFeet = true;
			}
		}
		if (skateboard != null && trickDef != null) {
			skateboard.mesh.localRotation = boardRotation == Vector3.zero ? Quaternion.identity : Quaternion.Euler (trickDef.boardRotation - boardRotation);
			if (boardToFeet) {
				skateboard.mesh.localPosition = new Vector3 (skateboard.mesh.localPosition.x, trickDef.boardToFeetYCorrection, skateboard.mesh.localPosition.z);
			}
		}
	}

	static float Toward0 (float value, float step) {
		return value > 0 ? Mathf.Max (value - step, 0f) : Mathf.Min (value + step, 0f);
	}

	void LateUpdate () {
		if (invalid || playback) {
			return;
		}
		float dt = Game.deltaTime;

		// A taunt is the "Taunt" trigger Game sets on the animator.
		if (animator != null && animator.GetBool ("Taunt")) {
			animator.ResetTrigger ("Taunt");
			tauntTimer = 3f;
		}
		tauntTimer -= dt;

		if (isPhysics ()) {
			return;
		}

		if (isSkating && skateboard != null) {
			transform.position = skateboard.transform.position;
			transform.rotation = skateboard.transform.rotation;
			if (goofy) {
				transform.Rotate (0f, 180f, 0f);
			}
			pos3d = transform.position;
			rot3d = rot3dnow = skateboard.rot3dnow;
			if (trick != 0 && boardToHand && animatedCharacter != null) {
				skateboard.mesh.position = animatedCharacter.transformRightHand.position;
			}
		}
		else {
			UpdateStanding (dt);
		}

		UpdateLook ();
		UpdateArrow ();
	}

	// Off the board the rider runs to runTo, turns to his heading and, cheering, hops.
	void UpdateStanding (float dt) {
		float dist = game.distToRunTo (this);
		if (dist > 0.1f) {
			if (!rotationFixed) {
				rot3d = Game.angle (this, runTo.x, runTo.z);
			}
			pos3d = Vector3.Lerp (pos3d, runTo, Mathf.Min (1f, runSpeed * speed * dt / dist));
			if (animationState == AnimationState.Stand || animationState == AnimationState.Sad) {
				SetAnimationState (AnimationState.Run);
			}
		}
		else if (animationState == AnimationState.Run) {
			SetAnimationState (isSad ? AnimationState.Sad : AnimationState.Stand);
		}

		if (rotationFixed) {
			rot3dnow = rot3d;
		}
		else {
			rot3dnow += Mathf.Clamp (Mathf.DeltaAngle (rot3dnow, rot3d), -turnSpeed * dt, turnSpeed * dt);
		}

		float hop = 0;
		if (cheerTimer > 0) {
			cheerTimer -= dt;
			hop = Mathf.Abs (Mathf.Sin (Time.time * 8f)) * cheerHeight;
			if (cheerTimer <= 0 && animationState == AnimationState.CheerJump) {
				SetAnimationState (isSad ? AnimationState.Sad : AnimationState.Stand);
			}
		}
		transform.position = pos3d + new Vector3 (0f, hop, 0f);
		transform.rotation = Quaternion.Euler (0f, rot3dnow + 90f, 0f);
	}

	// While the opponent rides, the waiting rider looks at his board when it is near.
	void UpdateLook () {
		if (visualParts == null) {
			return;
		}
		PlayerSkater other = (game.localPlayerSkater == playerSkater) ? game.opponentPlayerSkater : game.localPlayerSkater;
		if (!isWatching || other == null || other.skateboard == null) {
			visualParts.localRotation = Quaternion.identity;
			return;
		}
		Vector3 target = other.skateboard.transform.position;
		if (game.distToPos (this, target) < 30f && (lookPoint == Vector3.zero || Game.angleDiff (this, lookPoint.x, lookPoint.z, target.x, target.z) > 10f)) {
			lookPoint = target;
		}
		if (lookPoint != Vector3.zero) {
			visualParts.rotation = Quaternion.Euler (0f, Game.angle (this, lookPoint.x, lookPoint.z) + 90f, 0f);
		}
	}

	// The arrow shows the heading the rider steers to while the board still turns to it.
	void UpdateArrow () {
		if (arrow == null) {
			return;
		}
		bool show = isSkating && skateboard != null && !skateboard.inAir && Mathf.Abs (Mathf.DeltaAngle (skateboard.rot3dnow, skateboard.rot3d)) > 10f;
		if (arrow.gameObject.activeSelf != show) {
			arrow.gameObject.SetActive (show);
		}
		if (show) {
			arrow.rotation = Quaternion.Euler (0f, skateboard.rot3d + 90f, 0f);
		}
	}

	void OnCollisionEnter (Collision other) {
		colliding++;
		lastCollision = other.collider.material.name;
	}

	void OnCollisionExit (Collision other) {
		if (colliding > 0) {
			colliding--;
		}
	}
}
