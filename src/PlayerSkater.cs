/*
 * Ties one skater (its Stick figure and Skateboard) to the game and, in multiplayer, to a Photon
 * view. Awake registers the skater as local or opponent with Global's game and NetworkManager. The
 * owning client then mirrors its choices and events to the other clients: character and board
 * picks, turn changes, faints, trick data and in-air rotation. Each XxxCounterpart or Switch
 * method sends an RPC, and the matching [PunRPC] OnXxx handler applies it to the remote copy. The
 * invalid flag, set when no "Global" object exists, is checked only by OnPhotonInstantiate and
 * FixedUpdate.
 */
using UnityEngine;
using TMPro;

public class PlayerSkater : MonoBehaviour {

	public Stick skater;
	public Skateboard skateboard;
	public StartPosition startPosition;
	[HideInInspector]
	public PhotonView photonView;
	public NetworkPlayer networkPlayer;
	public TextMeshPro labelChat;
	private bool invalid = false;


	public void Awake () {

		// Without the "Global" object, Global.global cannot be used for registration, so the
		// skater marks itself invalid and stops here.
		if (GameObject.Find ("Global") == null) {
			invalid = true;

			Debug.LogError ("INVALID PLAYERSKATER");

			return;
		}

		HideChatMessage ();
		// photonView and networkPlayer are set only in this branch. They stay unset in single
		// player, where the RPC-sending methods must not be used.
		if (GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer ()) {
			photonView = GetComponent<PhotonView>();
			gameObject.name = "Skater_" + photonView.owner.NickName;
			if (photonView.isMine) {
				Global.global.game.localPlayerSkater = this;
				networkPlayer = GameEngineSingleton<NetworkManager>.Instance.localPlayer;
				networkPlayer.playerSkater = this;
			}
			else {
				Global.global.game.opponentPlayerSkater = this;
				networkPlayer = GameEngineSingleton<NetworkManager>.Instance.opponentPlayer;
				networkPlayer.playerSkater = this;

				// The opponent's start position is the opposite of the local player's: a master
				// client sees its opponent at player 2's start, and any other client sees it at
				// player 1's.
				if (GameEngineSingleton<NetworkManager>.Instance.localPlayer.photonPlayer.IsMasterClient) {
					startPosition = Global.global.game.startPositionPlayer2;
				}
				else {
					startPosition = Global.global.game.startPositionPlayer1;
				}

			}
		}
		else {
			Global.global.game.localPlayerSkater = this;
		}


	}

	void OnPhotonInstantiate(PhotonMessageInfo info) {
		if (invalid) {
			return;
		}
		Global.global.gameSynchronizer.OnPlayerInstantiated (photonView.ownerId);
	}

	public void SwitchToNextAnimatedCharacter() {
		skater.SwitchToNextAnimatedCharacter ();
		if (photonView != null) {
			int animatedCharacterIndex = GameEngineSingleton<GameEngineStorage>.Instance.plist.getInt ("SelectedAnimatedCharacter");
			// OthersBuffered keeps the RPC on the Photon server, so players who join later also
			// receive the latest character choice.
			photonView.RPC ("OnSwitchedAnimatedCharacter", PhotonTargets.OthersBuffered, animatedCharacterIndex);
		}
	}

	public void SwitchToPrevAnimatedCharacter() {
		skater.SwitchToPrevAnimatedCharacter ();
		if (photonView != null) {
			int animatedCharacterIndex = GameEngineSingleton<GameEngineStorage>.Instance.plist.getInt ("SelectedAnimatedCharacter");
			photonView.RPC ("OnSwitchedAnimatedCharacter", PhotonTargets.OthersBuffered, animatedCharacterIndex);
		}
	}

	[PunRPC]
	public void OnSwitchedAnimatedCharacter(int index, PhotonMessageInfo info) {
		skater.SwitchToAnimatedCharacter (index);
		// Refreshes the prepare menu's configuration panel only while that menu is open.
		if (Global.global.hud.menuPrepare.IsOpen) {
			Global.global.hud.menuPrepare.UpdatePanelConfiguration ();
		}
	}

	public void SwitchToNextSkateboard () {
		skateboard.SwitchToNextSkateboard ();
		if (photonView != null) {
			int skateboardIndex = GameEngineSingleton<GameEngineStorage>.Instance.plist.getInt ("SelectedSkateboard");
			// Plain Others, unlike the character switch, so the board choice is not replayed to
			// players who join later.
			photonView.RPC ("OnSwitchedSkateboard", PhotonTargets.Others, skateboardIndex);
		}
	}

	public void SwitchToPrevSkateboard () {
		skateboard.SwitchToPrevSkateboard ();
		if (photonView != null) {
			int skateboardIndex = GameEngineSingleton<GameEngineStorage>.Instance.plist.getInt ("SelectedSkateboard");
			photonView.RPC ("OnSwitchedSkateboard", PhotonTargets.Others, skateboardIndex);
		}
	}

	[PunRPC]
	public void OnSwitchedSkateboard(int index, PhotonMessageInfo info) {
		skateboard.SwitchToSkateboard (index);
		if (Global.global.hud.menuPrepare.IsOpen) {
			Global.global.hud.menuPrepare.UpdatePanelConfiguration ();
		}
	}

	/// <summary>
	/// Needs photonView and networkPlayer set. Only the owning client handles round timing: gaining
	/// the turn starts the round clock and clears the connection warning, and losing a turn it held
	/// updates the offset time. With silent, no RPC is sent, so each client must change its own
	/// state.
	/// </summary>
	public void SetTurn (bool turn, bool silent = false) {

		// if the skater fell and lost the turn, stand up
		if (skater.HasCrashed ()) {
			skater.EndFaint ();
		}

		bool previous = networkPlayer.hasTurn;
		networkPlayer.hasTurn = turn;
		if (photonView.isMine) {
			if (turn) {
				Global.global.game.SetRoundStartTime ();
				Global.global.hud.ShowOpponentConnectionIssue (false);
			}
			else if (previous) {
				Global.global.game.UpdateRoundOffsetTime ();
			}
		}
		if (!silent) {
			photonView.RPC ("OnSetTurn", PhotonTargets.Others, turn);
		}
		skater.UpdateWatchState ();
		UpdateEnvironment ();
	}

	void UpdateEnvironment () {

		// Multipliers and the HUD turn flag are applied only for the local player. Ride audio
		// follows whichever skater has the turn, and the skateboard null check protects it.
		if (photonView.isMine) {
			Global.global.game.ApplyTurnToMultipliers (networkPlayer.hasTurn);
			Global.global.hud.isOpponentTurn = !networkPlayer.hasTurn;
		}

		if (networkPlayer.hasTurn) {
			if (skateboard != null) {
				skateboard.ApplyRideAudio (skateboard.IsHover ());
			}
		}

	}

	[PunRPC]
	public void OnSetTurn (bool turn, PhotonMessageInfo info) {
		networkPlayer.hasTurn = turn;
		UpdateEnvironment ();
	}

	/// <summary>
	/// Flips the turn without an RPC, so every client is expected to call this for itself.
	/// </summary>
	public void ChangeTurn () {
		SetTurn (!networkPlayer.hasTurn, true);
	}

	/// <summary>
	/// Makes this skater's copy on the other clients faint with the given force. OnFaint then runs
	/// doMultiplayerFaint there.
	/// </summary>
	public void FaintCounterpart (Vector3 force) {
		photonView.RPC ("OnFaint", PhotonTargets.Others, force);
	}

	[PunRPC]
	public void OnFaint (Vector3 force) {
		skater.doMultiplayerFaint (force);
	}

	public void EndFaintCounterpart () {
		photonView.RPC ("OnEndFaint", PhotonTargets.Others);
	}

	[PunRPC]
	public void OnEndFaint () {
		skater.EndFaint ();
	}

	/// <summary>
	/// The sentinel Message.kNoPoints means "no message points"; receivers skip the points update when they
	/// see it.
	/// </summary>
	public void TrickDataCounterpart (int trick, int trickDefNr, bool boardToFeet, bool boardToHand, Vector3 boardRotation, int messagePoints = Message.kNoPoints) {
		photonView.RPC ("OnTrickData", PhotonTargets.Others, trick, trickDefNr, boardToFeet, boardToHand, boardRotation, messagePoints);
	}

	[PunRPC]
	public void OnTrickData (int trick, int trickDefNr, bool boardToFeet, bool boardToHand, Vector3 boardRotation, int messagePoints) {
		skater.trick = trick;
		skater.boardToFeet = boardToFeet;
		skater.boardToHand = boardToHand;
		skater.boardRotation = boardRotation;
		// Trick 0 ends the trick on the replica. Any other value looks up the definition by
		// number, which is null when no definition has that trickNo.
		if (trick == 0) {
			skater.EndTrick ();
		}
		else {
			skater.trickDef = GameEngineSingleton<PlayerProfile>.Instance.GetTrickDefinition (trickDefNr);
		}
		if (messagePoints != Message.kNoPoints) {
			Global.global.game.SetActiveMessagePoints(messagePoints);
		}
	}

	public void HideChatMessage () {
		// Cancels any pending delayed call to this method, so an earlier scheduled hide cannot
		// fire after a newer message is shown.
		CancelInvoke ("HideChatMessage");
		labelChat.gameObject.SetActive (false);
	}

	/// <summary>
	/// Starts far outside any real angle, so the first airborne check always passes the 25-degree
	/// threshold.
	/// </summary>
	public float lastSentRotation = -10000f;
	
	public void FixedUpdate () {
		if (invalid) {
			return;
		}


		if (!Game.playbackModeActive) {
			// Sends only outside playback, for the locally owned board, during the local player's
			// turn and while airborne, and only after at least 25 units of change. Example: with
			// the last sent value at 30, a reading of 56 is sent and a reading of 54 is not.
			if (
			    Mathf.Abs(skateboard.rot3dnow - lastSentRotation) > 25f && 
			    GameEngineSingleton<NetworkManager>.Instance.GetPlayerState(skateboard.photonView) == PlayerState.MultiplayerMine &&
			    GameEngineSingleton<NetworkManager>.Instance.localPlayer.hasTurn && 
			    skateboard.inAir) {
				RotationCounterPart (skateboard.rot3dnow);
				lastSentRotation = skateboard.rot3dnow;
			}
		}


	}

	public void RotationCounterPart (float rotation) {
		// Also sends inAirStartRot3d, so the receiver gets both values in a single RPC.
		photonView.RPC ("OnRotation", PhotonTargets.Others, rotation, skateboard.inAirStartRot3d);
	}

	[PunRPC]
	public void OnRotation (float rotation, float rotAirStart) {
		skateboard.rot3dnowSync = rotation;
		skateboard.inAirStartRot3d = rotAirStart;
	}


}
