/*
 * Keeps the two clients of a two-player match in step over Photon RPCs. Each Send method calls an
 * RPC on this object's view, and the matching [PunRPC] handler applies it to the NetworkManager's
 * local and opponent player records, the Game and the HUD. The master client arbitrates: ready
 * flags, intro skips, instantiation and turn requests all reach it, and it broadcasts the decision
 * to both sides. Finishing, giving up and disconnecting all flow into TryCreateResult, which
 * stores one MultiplayerResult in the PlayerProfile, and into LeaveGame, which notifies listeners
 * and loads the Menu scene. State shared across calls includes isMatchRunning, the
 * allowChangeRequest latch and the opponent silence timer.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;

/// <summary>
/// Hilfsklasse zur Synchronisierung von Daten bei Multiplayer-Spielen.
/// Muss an ein GameObject gehängt werden. Der zu synchronisierende Code muss in ausführbaren Methoden
/// ausgelagert werden, die von diesem Skript aus aufgerufen werden. Das gleiche gilt für remote aufrufbare Methoden.
/// </summary>
public class GameSynchronizer : Photon.PunBehaviour,INetworkManagerListener,IGameEngineNetworkManagerListener
{
    /// <summary>
    /// Matchstatus
    /// </summary>
	public bool isMatchRunning;

	/// <summary>
	/// Hat der lokale Spieler den Intro übersprunden ?
	/// </summary>
	public bool isIntroSkipped;

	/// <summary>
	/// Der Netzwerkmanager
	/// </summary>
	public NetworkManager networkManager;
    
    /// <summary>
    /// Set once by the parameterless LeaveGame, so later calls return at once, such as a delayed
    /// Invoke arriving after a direct call.
    /// </summary>
    private bool leavingGame;
	/// <summary>
	/// Ensures the opponent's give-up speech bubble appears at most once per match.
	/// </summary>
	private bool showedOpponentLeave;
	/// <summary>
	/// Seconds since the last sign of life from the opponent. OnHeartbeat and SetPlayTime reset it
	/// to 0, Update increases it, and after the warning it is parked at a large negative value.
	/// </summary>
	private float timeSinceOpponentPlayTime;

    /// <summary>
    /// Listener, die über Ereignisse des Matches informiert werden
    /// </summary>
    public List<IGameSynchronizerListener> listeners=new List<IGameSynchronizerListener>();
    /// <summary>
    /// Latch for RequestTurnChange. It is cleared when a request is sent and set again only when an
    /// OnChangeTurn RPC arrives, so at most one request from this client is in flight.
    /// </summary>
    private bool allowChangeRequest=true;

    /// <summary>
    /// (Wird von Unity aufgerufen)
    /// Initialisierung
    /// </summary>
    public void Awake()
    {
        PhotonView photonView = GetComponent<PhotonView>();
        // A fixed view ID, identical on every client, so an RPC sent from this object reaches the
        // same component on the other device, since PUN routes RPCs by view ID.
        photonView.viewID = 998;

        networkManager = GameEngineSingleton<NetworkManager>.Instance;
        // The listener is registered only in multiplayer, while OnDestroy removes it
        // unconditionally.
        if ( GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer( false ) )
        {
            networkManager.AddListener( this );
        }

        // Clears any earlier match result, so that TryCreateResult, which only fills an empty
        // slot, can record this match.
        GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult = null;
    }

	void Update()
	{
        // The silence counter runs only while an unfinished opponent is present and either the
        // match has not started yet or the opponent holds the turn.
        bool isOpponentLeftMatch = networkManager.IsMultiPlayer( false ) &&
                                   networkManager.opponentPlayer != null &&
                                   !networkManager.opponentPlayer.hasFinished &&
                                   (!isMatchRunning ||
                                    (isMatchRunning && networkManager.opponentPlayer.hasTurn));

        if ( isOpponentLeftMatch )
		{
			timeSinceOpponentPlayTime += Time.deltaTime;
			if (timeSinceOpponentPlayTime > 3)
			{
                Global.global.hud.ShowOpponentConnectionIssue( true );
				// Parking the counter far below zero keeps the warning from being raised again
				// every frame. Without a heartbeat it would take over 10000 seconds to pass 3
				// again.
				timeSinceOpponentPlayTime = -10000;
			}
		}
	}

    /// <summary>
    /// Wird von Unity aufgerufen, wenn das Spiel stoppt
    /// </summary>
	public void OnDestroy()
	{
		networkManager.RemoveListener( this );
    }

    /// <summary>
    /// Prüft ab das lokale Spiel Kontrolle über die PhotonView hat
    /// </summary>
    public bool HasControl(PhotonView photonView)
	{
		// Control is granted when there is no view or when the owner ID is 0, which PUN uses for
		// scene-owned views.
		if ( photonView == null || photonView.ownerId == 0 )
		{
			return true;
		}

        // An unknown owner ID also grants control; a known owner has control only while it holds
        // the turn.
        NetworkPlayer player = networkManager.GetPlayer( photonView.ownerId );
        if ( player == null )
        {
            return true;
        }

        return player.hasTurn;
    }

    /// <summary>
    /// Schickt einen Herzschlag an den Gegner.
    /// Ohne diese Muss der Spieler seinen Gegner verloren haben
    /// </summary>
    public void SendHeartbeat()
    {
        // Unbuffered, so a heartbeat only reaches whoever is in the room at that moment.
        photonView.RPC( "OnHeartbeat", PhotonTargets.Others );
    }

    [PunRPC]
    public void OnHeartbeat( PhotonMessageInfo info )
    {
		// Any heartbeat clears the silence counter and hides the connection warning again.
		timeSinceOpponentPlayTime = 0;
        Global.global.hud.ShowOpponentConnectionIssue( false );
    }

    /// <summary>
    /// Signalisiert dem Gegner, dass der Spieler dner Runde zugestimmt hat
    /// </summary>
    public void PlayerReady()
    {
        // AllBuffered also runs the handler on the sender. Each client therefore marks its own
        // player ready through the same path it uses for the opponent.
        photonView.RPC( "OnPlayerReady", PhotonTargets.AllBuffered );
    }

    [PunRPC]
    public void OnPlayerReady( PhotonMessageInfo info )
    {
        NetworkPlayer sender = GameEngineSingleton<NetworkManager>.Instance.GetPlayer( info.sender.ID );
        sender.isReady = true;

        // Only the master starts the match, and only once both flags are set. For example, if the
        // master readies first, the opponent's later message is the one that finds both flags true
        // and triggers the start.
        if ( PhotonNetwork.player.IsMasterClient &&
             networkManager.localPlayer.isReady &&
             networkManager.opponentPlayer.isReady )
        {
            photonView.RPC( "OnStartMatch", PhotonTargets.AllBuffered );
        }
    }

    /// <summary>
    /// Startet das Match
    /// </summary>
    [PunRPC]
    public void OnStartMatch(PhotonMessageInfo info)
	{
        Global.global.hud.HideProfile();
        isMatchRunning = true;

        // Iterating over a copy lets a listener add or remove itself inside the callback without
        // breaking the enumeration.
        List<IGameSynchronizerListener> listCopy = new List<IGameSynchronizerListener>( listeners );
        foreach ( IGameSynchronizerListener listener in listCopy )
        {
            listener.OnStartMatch();
        }
    }
    
    /// <summary>
    /// Der Gegner hat aufgegeben
    /// </summary>
    [PunRPC]
    public void OnLeaveGame(PhotonMessageInfo info)
	{
		// The sender ID resolves to the NetworkPlayer record that PlayerLeftGame marks as left.
		NetworkPlayer sender=GameEngineSingleton<NetworkManager>.Instance.GetPlayer(info.sender.ID);
		PlayerLeftGame(sender);
    }

    /// <summary>
    /// Spieler hat aufgegeben
    /// </summary>
    /// <param name="player"></param>
    public void PlayerLeftGame( NetworkPlayer player )
    {
        // Captured before the flag is set, so the NoRevenge marker below is written only the first
        // time this player is reported as leaving.
        bool alreadyLeft = player.leftGame;
        player.leftGame = true;

        // Runs after the flag is set, so a give-up result can already be recorded.
        TryCreateResult();

		if (!showedOpponentLeave && player == networkManager.opponentPlayer)
		{
            // The give-up bubble is skipped when both players have already finished their rounds.
            if(!networkManager.localPlayer.hasFinished || !networkManager.opponentPlayer.hasFinished)
            {
                Global.global.hud.playerInfoOpponent.speechBubble.Show( "I give up!", 3 );
                showedOpponentLeave = true;
            }
		}

        if ( player == networkManager.opponentPlayer )
        {
            // die Meldung wurde noch nicht angezeigt und der lokale Spieler hat schon keine Runde mehr
            // dann muss das Spiel nach dem ablaufenden Timer verlassen werden, denn es gibt nichts zu zeigen
            if ( networkManager.localPlayer.hasFinished )
            {
                // if the summary screen is open while disconnected, it closes itself without doing anything
                if ( !Global.global.hud.IsMultiplayerSummaryOpen() )
                {
                    // notifyOthers is false because the opponent is the one leaving. The game
                    // returns to the menu after 1.5 seconds.
                    LeaveGame( 1.5f, false );
                }
            }
            else if ( !networkManager.localPlayer.hasTurn )
            {
                // wenn der Gegner gerade nicht an der Reihe spielt, dann kann sofort weiter gemacht werden
                if ( CanChangeTurn() )
                {
                    // With the opponent gone, nobody can answer a turn request, so the turn is
                    // switched locally instead of through the master.
                    OnChangeTurn();
                }
                else
                {
                    // ansonsten muss das Spiel verlassen werden
                    LeaveGame( 1.5f, false );
                }
            }

            // The cached rematch reply, possibly set by OnChatPrivateMessage, is replaced by
            // NoRevenge only for a first, unfinished leave caused by a lost connection.
            if ( !alreadyLeft && !player.hasFinished && player.connectionState == GameEngineNetworkPlayer.ConnectionState.Disconnected )
            {
                GameEngineSingleton<NetworkManager>.Instance.cachedRevengeMessage = "NoRevenge";
            }
			
            // Turns off the HUD's invalid opponent time display once the opponent is gone.
            Global.global.hud.SetInvalidOpponentTime( false );
        }
        else
        {
            // wenn der Spieler aufgegeben hat, dann wird das Spiel sofort verlassen
            LeaveGame();
        }
	}
        
    /// <summary>
    /// Verlässt das Spiel
    /// </summary>
	public void LeaveGame(float delay,bool notifyOthers=true)
	{
		// The buffered OnLeaveGame makes the other client run PlayerLeftGame for this player.
		if (notifyOthers)
        {
            photonView.RPC( "OnLeaveGame", PhotonTargets.OthersBuffered );
        }

        if ( delay == 0 )
		{
			LeaveGame();
		}
		else
		{
			// Unity's Invoke calls by name, so the parameterless overload runs after delay
			// seconds.
			Invoke("LeaveGame",delay);
		}
	}

    /// <summary>
    /// Verlässt das Spiel
    /// </summary>
    public void LeaveGame()
    {
		if(leavingGame)
		{
			return;
		}
		leavingGame = true;

		// Listeners are told before the local player is marked as left and before the room is
		// left.
		List<IGameSynchronizerListener> listCopy = new List<IGameSynchronizerListener>( listeners );
		foreach (IGameSynchronizerListener listener in listCopy)
		{
			listener.OnLeaveGame();
		}

		// Marking the local player as left before TryCreateResult gives GiveUpLocal while the
		// opponent is still in, and MatchEnd when both have finished or both have left. An
		// existing result, for example from SimulateWin, is kept.
		networkManager.localPlayer.leftGame = true;
        TryCreateResult();

        // The local player's buffered RPCs are removed only while a connection still exists.
        if (GameEngineSingleton<NetworkManager>.Instance.IsConnected())
		{
			networkManager.RemoveRPCs(networkManager.localPlayer);
		}
		networkManager.PauseMessageQueue();
		networkManager.LeaveRoom();
        
        // Loading the Menu scene is the last step, after the result is stored and the room has
        // been left.
        SceneManager.LoadScene("Menu");
    }

    /// <summary>
    /// Gibt zurück wie sich der Spieler verhalten soll: SinglePlayer, MultiplayerMine oder MultiplayerRemote
    /// </summary>
    public PlayerState GetPlayerState(PhotonView photonView)
    {
        // Without a view the object always behaves as single player; otherwise view ownership
        // decides only in multiplayer.
        if ( photonView == null )
        {
            return PlayerState.SinglePlayer;
        }

		if ( GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer( false ) )
        {
            if (photonView.isMine)
            {
                return PlayerState.MultiplayerMine;
            }
            else
            {
                return PlayerState.MultiplayerRemote;
            }
        }
        else
        {
            return PlayerState.SinglePlayer;
        }
    }

    /// <summary>
    /// Gibt wahr zurück wenn der Gegner seine Runde beendet hat
    /// </summary>
    public bool HasOpponentFinishedOrDisconnected()
    {
        // True if any one of three conditions holds: the opponent finished, left, or its
        // connection state is Disconnected.
        bool opponentFinished = networkManager.opponentPlayer.hasFinished ||
                                networkManager.opponentPlayer.leftGame || 
                                networkManager.opponentPlayer.connectionState == GameEngineNetworkPlayer.ConnectionState.Disconnected;
        return opponentFinished;
    }

    /// <summary>
    /// Mit dieser Methode kann jeder Client prüfen ob er noch die aktuelle Runde beenden kannn
    /// </summary>
    bool CanChangeTurn()
    {
        // The checks run in order and the first one that matches refuses. For example, if the
        // local player holds the turn and the opponent has left, the second check returns false.
        // The same case with the opponent on turn passes every check and returns true.
        if ( !isMatchRunning )
        {
            return false; // if the match has not started yet, never allow to leave it
        }
        
        if ( networkManager.localPlayer.hasTurn &&
             HasOpponentFinishedOrDisconnected() )
        {
            return false; // if the match has finished completely, no dance turns anymore
        }

        if ( networkManager.localPlayer.connectionState == GameEngineNetworkPlayer.ConnectionState.Disconnected ||
             networkManager.localPlayer.leftGame )
        {
            return false; // if the local player has already left the match, dance turns are not important anymore
        }

        if ( networkManager.localPlayer.hasFinished && networkManager.opponentPlayer.hasFinished )
        {
            return false; // if the match has finished for the local player, dance turns are not important anymore
        }

        return true;
    }

    /// <summary>
    /// Sendet an den Master,dass der lokale Spieler die Runde beenden möchte
    /// </summary>
    public void RequestTurnChange()
    {
        // All four conditions must hold: multiplayer, CanChangeTurn, the local player holds the
        // turn, and no request is already pending.
        if (networkManager.IsMultiPlayer(false) && CanChangeTurn() && networkManager.localPlayer.hasTurn && allowChangeRequest)
        {
            allowChangeRequest = false;
            // AllViaServer sends the request through the server to every client, the sender
            // included, but only the master acts on it.
            photonView.RPC("OnRequestTurnChange", PhotonTargets.AllViaServer);
        }
    }
    
    /// <summary>
    /// Aktiviert den Timer
    /// </summary>
    /// <param name="activate"></param>
    public void ActivateGameTimer(bool activate)
    {        
        // Guarded, because Global or its game may not exist, for example during scene changes.
        if ( Global.global != null && Global.global.game != null )
        {
            Global.global.game.timerActive = activate;
        }
    }

    /// <summary>
    /// Der Master überprüft den Turnwechsel und verschickt neue Turn-Daten
    /// </summary>
    [PunRPC]
    public void OnRequestTurnChange(PhotonMessageInfo info)
    {
        // Other clients ignore the request. The master accepts it only from a known player who
        // currently holds the turn, which rejects a request that arrives after the turn has
        // already changed.
        if ( PhotonNetwork.player.IsMasterClient )
        {
            NetworkPlayer sender=networkManager.GetPlayer(info.sender.ID);   
            if(sender != null && sender.hasTurn)
            {
                // The master stops its own timer first. OnChangeTurn then reaches all clients
                // through the server in the same order and switches the timer back on.
                ActivateGameTimer( false );
                photonView.RPC( "OnChangeTurn", PhotonTargets.AllViaServer );
            }
        }
    }

    /// <summary>
    /// Wird von Photon per RPC aufgerufen, von einem entfernten Gerät oder lokal vom eigenen Gerät (Zeitablauf)
    /// </summary>
    [PunRPC]
    public void OnChangeTurn(PhotonMessageInfo info)
    {        
        // The turn is switched before the request latch reopens.
        OnChangeTurn();

        // The turn change ends the request in flight, the master's own as well as the opponent's.
        NetworkPlayer sender=networkManager.GetPlayer(info.sender.ID);
		if(sender!=null)
		{
			allowChangeRequest=true;
		}
	}
    

    /// <summary>
    /// Wechselt den Zug zwischen lokalem Spieler und Gegner, sofern erlaubt, und aktiviert danach den Timer
    /// </summary>
    public void OnChangeTurn()
    {
        // Both skaters are toggled together, so the local and opponent turns stay opposite. When
        // CanChangeTurn refuses, nothing is toggled, but the timer is still switched on.
        if ( CanChangeTurn() )
        {
            networkManager.localPlayer.playerSkater.ChangeTurn();
            networkManager.opponentPlayer.playerSkater.ChangeTurn();
            Global.global.game.ResetForChangeTurn();
        }

        ActivateGameTimer(true);
    }

    /// <summary>
    /// Schickt an den Gegner dass der lokale Spieler noch die Runde beenden möchte
    /// </summary>
    public void SendExtraTime()
    {
        // Buffered, so the extra-time notice still reaches the opponent's client even if it
        // arrives late.
        photonView.RPC( "OnExtraTime", PhotonTargets.OthersBuffered );
    }

    [PunRPC]
    public void OnExtraTime( PhotonMessageInfo info )
    {
        Global.global.hud.AddOpponentExtraTime();
    }

    public void SendMultiplier( int index )
    {
        // Only the multiplier index travels; the receiver activates the same index in its own
        // Game.
        photonView.RPC( "OnMultiplier", PhotonTargets.OthersBuffered, index );
    }

    [PunRPC]
    public void OnMultiplier( int index, PhotonMessageInfo info )
    {
        Global.global.game.ActivateMultiplier( index, true );
    }
        
    /// <summary>
    /// Sendet eine programmierte Nachricht mit optionalem Sound an den Gegner
    /// </summary>
    /// <param name="text"></param>
    /// <param name="clipIndex"></param>
    /// <param name="clip"></param>
    public void SendChatMessage( string text, int clipIndex, AudioClip clip = null )
    {
        // The RPC is skipped when offline, but the local volume ducking still runs whenever a clip
        // is given.
        if ( networkManager.IsConnected() )
        {
            // Only the clip index is sent, not the audio itself; the receiver looks the index up
            // in its own chat definitions.
            photonView.RPC( "OnChatMessage", PhotonTargets.Others, text, clipIndex );
        }

        if ( clip != null )
        {
            LowerVolumeOnChatMessage( clip );
        }
    }

    /// <summary>
    /// Empfängt eine Nachricht vom Gegner
    /// </summary>
    /// <param name="text"></param>
    /// <param name="clipIndex"></param>
    [PunRPC]
    public void OnChatMessage( string text, int clipIndex, PhotonMessageInfo info )
    {
        Global.global.hud.playerInfoOpponent.speechBubble.Show( text, 3 );

        // A negative or out-of-range index shows the text only, with no sound and no ducking.
        if ( clipIndex >= 0 && clipIndex < GameEngineSingleton<PlayerProfile>.Instance.chatDefinitions.Count )
        {
            Chat chat = GameEngineSingleton<PlayerProfile>.Instance.chatDefinitions[clipIndex];

            AudioClip clip = chat.audioClip;
            if ( clip == null )
            {
                // Falls back to the game's general message clip when the chat entry has none.
                clip = Global.global.game.audioClipMessage;
            }
            GameEngineSingleton<GameEngineAudio>.Instance.PlayOneShot( clip );

            if ( clip != null )
            {
                LowerVolumeOnChatMessage( clip );
            }
        }
    }

    /// <summary>
    /// Wenn diese Methode aufgerufen wird, wird der Sound runtergefahren bis die Soundmeldung zu hören ist
    /// </summary>
    /// <param name="clip"></param>
    private void LowerVolumeOnChatMessage( AudioClip clip )
    {
        // Every listener is asked, even after one reports that it handled the sound; any true
        // answer skips the background ducking.
        List<IGameSynchronizerListener> listCopy = new List<IGameSynchronizerListener>( listeners );
		bool alreadyProcessed = false;

        foreach ( IGameSynchronizerListener listener in listCopy )
        {
            bool processMessage = listener.OnTauntSound( clip );
			if (processMessage)
			{
				alreadyProcessed = true;	
			}
        }

        // Background music is ducked at once, with fade 0, only during a running match.
        // RecoverBackgroundVolume restores it after the clip's length in seconds.
        if ( isMatchRunning && !alreadyProcessed )
        {
            GameEngineSingleton<GameEngineAudio>.Instance.SetBackGroundMusicVolume( Defs.kBackgroundTauntVolume, 0 );
            Invoke( "RecoverBackgroundVolume", clip.length );
        }

        // Dance music is ducked in every case and set back to full volume after the same delay.
        Global.global.game.SetDanceMusicVolume( Defs.kBackgroundTauntVolume );
        Invoke( "RecoverDanceVolume", clip.length );
    }

    /// <summary>
    /// Setzt die Background-Lautstärke wieder zurück auf die normale Hintergrundmusik-Lautstärke
    /// </summary>
    public void RecoverBackgroundVolume()
    {
        float currentVolume = GameEngineSingleton<GameEngineAudio>.Instance.GetBackGroundMusicVolume();

        float targetVolume = Defs.kBackgroundVolume;
        // The target level depends on whether the summary screen is open at the moment of
        // recovery.
        if ( Global.global.hud.IsSummaryOpen() )
        {
            targetVolume = Defs.kBackgroundSummaryVolume;
        }

        // This step only ever raises the volume, over 0.1 seconds. A level already at or above the
        // target is left alone.
        if ( currentVolume < targetVolume )
        {
            GameEngineSingleton<GameEngineAudio>.Instance.SetBackGroundMusicVolume( targetVolume, 0.1f );
        }
    }

    /// <summary>
    /// Setzt die Dance-Lautstärke wieder zurück auf die normale Hintergrundmusik-Lautstärke
    /// </summary>
    public void RecoverDanceVolume()
    {
        // Always restores full volume, whatever level the dance music had before the chat message.
        Global.global.game.SetDanceMusicVolume( 1 );
    }
        

    /// <summary>
    /// Schickt dem Gegner, dass der lokale Spieler die Intro-Animation überspringt
    /// </summary>
    public void SendSkipIntro()
    {
        // The local flag is set before the RPC and the check, so the master can start the
        // countdown here if the opponent's skip arrived first.
        GameEngineSingleton<NetworkManager>.Instance.localPlayer.skippedIntro = true;
        photonView.RPC( "OnSkipIntro", PhotonTargets.OthersBuffered );
        TryStartCountdown();
    }

    [PunRPC]
    public void OnSkipIntro( PhotonMessageInfo info )
    {
        // Runs on both clients, because OthersBuffered sends the skip to the opponent's side.
        GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.skippedIntro = true;
        TryStartCountdown();
    }

    private void TryStartCountdown()
    {
        // Only the master sends the countdown, and only once both flags are set. Each client runs
        // this after either skip, so whichever event completes the pair at the master starts it.
        if ( GameEngineSingleton<NetworkManager>.Instance.localPlayer.photonPlayer.IsMasterClient &&
             GameEngineSingleton<NetworkManager>.Instance.localPlayer.skippedIntro && 
             GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.skippedIntro )
        {
            SendStartCountdown();
        }
    }

    /// <summary>
    /// Schickt an den Gegner, dass der Countdown gestartet wird
    /// </summary>
    private void SendStartCountdown()
    {
        // AllViaServer delivers OnStartCountdown to both clients, the master included.
        photonView.RPC( "OnStartCountdown", PhotonTargets.AllViaServer );
    }

    [PunRPC]
    public void OnStartCountdown( PhotonMessageInfo info )
    {
        List<IGameSynchronizerListener> listCopy = new List<IGameSynchronizerListener>( listeners );
        foreach ( IGameSynchronizerListener listener in listCopy )
        {
            listener.OnStartCountdown();
        }
    }

    /// <summary>
    /// Sendet an den Gegner, wie lange das Match schon läuft
    /// </summary>
    /// <param name="time"></param>
    public void SendPlayTime(int time)
	{
        // Unbuffered; only the latest play time matters to the receiver.
        photonView.RPC( "SetPlayTime", PhotonTargets.Others, time);
    }

    [PunRPC]
	public void SetPlayTime(int time, PhotonMessageInfo info)
    {
        Global.global.hud.SetOpponentTime( time );

		// Play time doubles as a heartbeat: it resets the silence counter and hides the connection
		// warning.
		timeSinceOpponentPlayTime=0;
        Global.global.hud.ShowOpponentConnectionIssue( false );
    }

    private TrickDefinition GetTrickDefinition(int trickNo)
	{
		// A linear search in which the first definition with a matching number wins; null is
		// returned when none matches.
		foreach(TrickDefinition trickDefinition in GameEngineSingleton<PlayerProfile>.Instance.trickDefinitions)
		{
			if(trickDefinition.trickNo==trickNo)
			{
				return trickDefinition;
			}
		}

		return null;
    }
    
    public void SendStartOpponentLog( float boardRotationAirStart, float rot3dNow )
    {
        // Sent when the local skater takes off, so the receiver can follow the opponent's board
        // rotation.
        photonView.RPC( "OnStartOpponentLog", PhotonTargets.Others, boardRotationAirStart, rot3dNow );
    }

    [PunRPC]
    public void OnStartOpponentLog( float boardRotationAirStart, float rot3dNow, PhotonMessageInfo info )
    {        
        // Writes the opponent's take-off rotation and current rotation onto the local copy of the
        // opponent's skateboard.
        GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.playerSkater.skateboard.inAirStartRot3d = boardRotationAirStart;
        GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.playerSkater.skateboard.rot3dnowSync = rot3dNow;
        Global.global.game.showOpponentMessages = true; // display opponent messages while he is in the air
    }

	/// <summary>
    /// Schickt an den Gegner, wenn er alle Tricks geschafft hat
    /// </summary>
    /// <param name="trickScore"></param>
    /// <param name="submessageScore"></param>
    /// <param name="overallScore"></param>
    /// <param name="nullMessages"></param>
    /// <param name="bonusCount">anzahl trick variation bonus</param>
    /// <param name="variationBonus">bonus punkte variations</param>
    public void SendTrickTextAllTricksEnd( int trickScore, int submessageScore, int overallScore, bool nullMessages, int bonusCount, int variationBonus )
    {
        if ( networkManager.localPlayer.hasTurn ) // do this check, because otherwise after the round this will be received twice, once as trick end and a second time as game over
        {
            photonView.RPC( "SetTrickTextAllTricksEnd", PhotonTargets.Others, trickScore, submessageScore, overallScore, nullMessages, bonusCount, variationBonus );
        }
    }

    [PunRPC]
    public void SetTrickTextAllTricksEnd( int trickScore, int submessageScore, int overallScore, bool nullMessages, int bonusCount, int variationBonus, PhotonMessageInfo info )
    {
        Game game = Global.global.game;

        // Shows the trick and submessage scores as the opponent's trick text.
        game.TrickTextAllTricksEnd( trickScore, submessageScore );
        // In domination mode the overall score from this message is not applied.
        if ( !game.isDomination )
        {
            game.SetOpponentScore( overallScore );
            networkManager.opponentPlayer.score.Value = overallScore; // set score so that it is identical to GameUserInterface.Value
        }

        //Show Bonus if picked up
        if(variationBonus != 0)
        {
            // A variation bonus of zero shows nothing.
            game.VariationBonusText(bonusCount, variationBonus);
        }

        if ( nullMessages )
        {
            game.SetMessagesNull();
        }

        // Ends the in-air opponent display started by OnStartOpponentLog.
        game.showOpponentMessages = false;
    }
    
    /// <summary>
    /// Sendet an den Gegner, wenn er einen einzelnen Trick schafft
    /// </summary>
    /// <param name="rotationSinceAirStart"></param>
    /// <param name="messagePoints"></param>
    /// <param name="submessagePoints"></param>
    public void SendTrickTextSingleTrickEnd( int rotationSinceAirStart, int messagePoints, int submessagePoints )
    {
        // Unbuffered and sent for every single landed trick, with no turn check.
        photonView.RPC( "SetTrickTextSingleTrickEnd", PhotonTargets.Others, rotationSinceAirStart, messagePoints, submessagePoints );
    }

    [PunRPC]
    public void SetTrickTextSingleTrickEnd( int rotationSinceAirStart, int messagePoints, int submessagePoints, PhotonMessageInfo info )
    {
        Game game = Global.global.game;
        game.showOpponentMessages = false; // once the opponent has landed, do not continue displaying it, because the game sends another packet as soon as the game is over for him and that will over write this state

        game.TrickTextSingleTrickEnd( rotationSinceAirStart, messagePoints, submessagePoints );
    }
    
    /// <summary>
    /// Sendet an den Gegner dass der lokale Spieler heruntergefallen ist
    /// </summary>
    /// <param name="nullMessages"></param>
    /// <param name="submessagePoints"></param>
    /// <param name="playPain"></param>
    public void SendTrickTextAllTricksFailed( bool nullMessages, int submessagePoints, bool playPain = false )
    {
        // Unlike the all-tricks-end path, this also requires a multiplayer game.
        if ( networkManager.IsMultiPlayer( false ) && networkManager.localPlayer.hasTurn ) // do this check, because otherwise after the round this will be received twice, once as trick end and a second time as game over
        {
            photonView.RPC( "SetTrickTextAllTricksFailed", PhotonTargets.Others, nullMessages, submessagePoints, playPain );
        }
    }

    [PunRPC]
    public void SetTrickTextAllTricksFailed( bool nullMessages, int submessagePoints, bool playPain, PhotonMessageInfo info )
    {
        Game game = Global.global.game;
        // The opponent's fall shows the failed text with the submessage points before the flags
        // below are applied.
        game.TrickTextAllTricksFailed( submessagePoints );
        game.showOpponentMessages = false; // once the opponent has landed, do not continue displaying it, because the game sends another packet as soon as the game is over for him and that will over write this state

        if ( nullMessages )
        {
            game.SetMessagesNull();
        }

        if ( playPain )
        {
            // Each link to the opponent's skater is checked before the pain sound plays.
            if ( networkManager.opponentPlayer != null && networkManager.opponentPlayer.playerSkater != null && networkManager.opponentPlayer.playerSkater.skater != null )
            {
                networkManager.opponentPlayer.playerSkater.skater.PlayPainSound();
            }
        }
    }

    
    /// <summary>
    /// Grind-Punkte an den Gegner senden
    /// </summary>
    /// <param name="messagePoints"></param>
    public void SendGrindTextUpdate( int messagePoints )
    {
        // Sends grind points as they update, unbuffered.
        photonView.RPC("SetGrindTextUpdate", PhotonTargets.Others, messagePoints);
    }

    [PunRPC]
	public void SetGrindTextUpdate( int messagePoints, PhotonMessageInfo info )
    {
        Game game = Global.global.game;
		// Passes the opponent's grind points straight to the Game's grind text.
		game.GrindTextUpdate( messagePoints );
    }


    /// <summary>
    /// Sendet an den Gegner dass der lokale Spieler eine Domination gemacht hat
    /// </summary>
    /// <param name="rampName"></param>
    /// <param name="rampScore"></param>
    /// <param name="takeOver"></param>
    public void SendDomination( string rampName, int rampScore, bool takeOver )
    {
        // The ramp is identified by name; the receiver resolves it in its own Game.
        photonView.RPC( "SetDomination", PhotonTargets.Others, rampName, rampScore, takeOver );
    }

    /// <summary>
    /// Der Gegner hat eine Domination gemacht
    /// </summary>
    /// <param name="rampName"></param>
    /// <param name="rampScore"></param>
    /// <param name="takeOver"></param>
    [PunRPC]
    public void SetDomination( string rampName, int rampScore, bool takeOver, PhotonMessageInfo info )
    {
        Game game = Global.global.game;
        // The Game applies the opponent's ramp score and takeover flag.
        game.DominationByOpponent( rampName, rampScore, takeOver );
    }

	public bool TryCreateResult()
	{
        // Four end conditions are checked in order, and the first one that holds sets the reason:
        // both finished, only the opponent left, only the local player left, or both left. For
        // example, if both players finished and the opponent then left, the result is still
        // MatchEnd.
        if ( networkManager.localPlayer.hasFinished && networkManager.opponentPlayer.hasFinished )
        {
            // A result is built only into an empty slot, so the first reason found sticks and the
            // analytics events fire once. Later calls still return true.
            if ( GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult == null )
            {
                // The local score is read from the Game, and the opponent's from its player
                // record, which OnFinalScore and SetTrickTextAllTricksEnd update.
                MultiplayerResult result = new MultiplayerResult( MultiplayerResult.Reason.MatchEnd, networkManager.localPlayer, networkManager.opponentPlayer, Global.global.game.score.Value, networkManager.opponentPlayer.score.Value );
                GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult = result;
                GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent( "Match:End:BothFinished" );
                GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent( "Match:Done:Finished" );
            }

            return true;
        }

        if ( !networkManager.localPlayer.leftGame && networkManager.opponentPlayer.leftGame )
        {
            if ( GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult == null )
            {
                MultiplayerResult result = new MultiplayerResult( MultiplayerResult.Reason.GiveUpOpponent, networkManager.localPlayer, networkManager.opponentPlayer, Global.global.game.score.Value, networkManager.opponentPlayer.score.Value );
                GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult = result;
                GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent( "Match:End:OpponentGiveUp" );
            }

            return true;
        }

        if ( !networkManager.opponentPlayer.leftGame && networkManager.localPlayer.leftGame )
        {
            if ( GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult == null )
            {
                MultiplayerResult result = new MultiplayerResult( MultiplayerResult.Reason.GiveUpLocal, networkManager.localPlayer, networkManager.opponentPlayer, Global.global.game.score.Value, networkManager.opponentPlayer.score.Value );
                GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult = result;
                GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent( "Match:End:GiveUp" );
            }

            return true;
        }

        if ( networkManager.localPlayer.leftGame && networkManager.opponentPlayer.leftGame )
        {
            if ( GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult == null )
            {
                MultiplayerResult result = new MultiplayerResult( MultiplayerResult.Reason.MatchEnd, networkManager.localPlayer, networkManager.opponentPlayer, Global.global.game.score.Value, networkManager.opponentPlayer.score.Value );
                GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult = result;
                GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent( "Match:End:BothLeft" );
            }

            return true;
        }

        // False means the match is still running for at least one side, and TryShowSummary then
        // shows nothing.
        return false;
    }

    public void TryShowSummary()
    {
        bool showSummary = TryCreateResult();

        if ( showSummary )
        {
            // Shows the summary only when TryCreateResult reported an end.
            Global.global.hud.ShowSummary();
        }
    }

    public void SendFinalScore( int score )
    {
        // The local score and finished flag are set before sending, so TryShowSummary here already
        // sees the local half of the both-finished check.
        GameEngineSingleton<NetworkManager>.Instance.localPlayer.score.Value = score;
        GameEngineSingleton<NetworkManager>.Instance.localPlayer.hasFinished = true;

        // Each client shows the summary once both finishes are known there, whether the local or
        // the remote finish comes second.
        photonView.RPC( "OnFinalScore", PhotonTargets.OthersBuffered, score );
        TryShowSummary();
    }

    [PunRPC]
    public void OnFinalScore( int score, PhotonMessageInfo info )
    {
        NetworkPlayer sender = networkManager.GetPlayer( info.sender.ID );
        if ( sender != null )
        {
            // An unknown sender is ignored, but the multiplier reset and the summary check still
            // run.
            sender.score.Value = score;
            sender.hasFinished = true;
        }

		// The multiplier is reset before the summary check.
		Global.global.game.ResetMultiplier();
        TryShowSummary();
    }
    
    /// <summary>
    /// Weist den Spielern die vom Master vergebenen Rollen zu
    /// </summary>
    public void AssignOpponents()
	{
        // The master's own player takes the first turn and the opponent waits; in this class only
        // the master calls this method.
        networkManager.localPlayer.playerSkater.SetTurn( true, false );
        networkManager.opponentPlayer.playerSkater.SetTurn( false, false );
    }

    /// <summary>
    /// Wird aufgerufen, wenn der entfernte Spieler instanziert wurde
    /// </summary>
    public void OnPlayerInstantiated( int id )
    {
        // An unknown ID sets no flag, but the completion check below still runs.
        NetworkPlayer player = networkManager.GetPlayer( id );
        if ( player != null )
        {
            player.instantiated = true;
        }

        // Only the master, and only once both players are instantiated, assigns turns and
        // announces completion. The announcement is buffered and sent via the server so both
        // clients receive it.
        if ( PhotonNetwork.player.IsMasterClient && 
            networkManager.localPlayer.instantiated &&
            networkManager.opponentPlayer.instantiated)
        {
            AssignOpponents();
            photonView.RPC("OnAllPlayersCreated", PhotonTargets.AllBufferedViaServer);
        }
    }

    [PunRPC]
    public void OnAllPlayersCreated( PhotonMessageInfo info )
    {
    }

    /// <summary>
    /// Simuliert einen Gewinn
    /// </summary>
    public void SimulateWin( bool notifyOther=true )
    {
        // Integer Random.Range excludes the upper bound, so the local score lies in 5000..9999 and
        // the opponent's in 1000..3999, which always gives a win.
        MultiplayerResult result = new MultiplayerResult(MultiplayerResult.Reason.Simulate, networkManager.localPlayer, networkManager.opponentPlayer, UnityEngine.Random.Range( 5000, 10000 ), UnityEngine.Random.Range( 1000, 4000 ));
		if(notifyOther)
		{
			// The other client is told to simulate the opposite outcome. It passes false, so the
			// message is not echoed back.
			photonView.RPC( "SetSimulateLoose", PhotonTargets.Others);
		}
        // Storing the result before LeaveGame makes TryCreateResult keep it instead of writing a
        // give-up result.
        GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult=result;
        LeaveGame();
    }

    /// <summary>
    /// Simuliert eine Niederlage
    /// </summary>
    public void SimulateLoose( bool notifyOther=true )
    {
        // Mirror of SimulateWin: the local score lies in 1000..3999 and the opponent's in
        // 5000..9999.
        MultiplayerResult result = new MultiplayerResult(MultiplayerResult.Reason.Simulate, networkManager.localPlayer, networkManager.opponentPlayer, UnityEngine.Random.Range( 1000, 4000 ), UnityEngine.Random.Range( 5000, 10000 ));
		if(notifyOther)
		{
			photonView.RPC( "SetSimulateWin", PhotonTargets.Others);
		}
        GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult=result;
        LeaveGame();
    }

    /// <summary>
    /// Einen Sieg vom lokalen Spieler wird simuliert
    /// </summary>
    [PunRPC]
    public void SetSimulateWin(PhotonMessageInfo info)
	{
		// Called with false so the simulated win is not sent back to the client that asked for it.
		SimulateWin(false);
	}

    /// <summary>
    /// Einer Niederlage vom lokalen Spieler wird simuliert
    /// </summary>
    [PunRPC]
    public void SetSimulateLoose(PhotonMessageInfo info)
    {
		// Called with false so the simulated loss is not sent back to the client that asked for
		// it.
		SimulateLoose(false);
	}
	
    /// <summary>
    /// Interface-Implementierung
    /// </summary>
    public void OnNetworkConnected()
	{
	}
	
    /// <summary>
    /// Interface-Implementierung
    /// </summary>
    public void OnNetworkConnectedMaster()
	{
	}
    

	private bool HaveBothFinished()
	{
		// The same test as the first branch of TryCreateResult.
		return networkManager.localPlayer.hasFinished && networkManager.opponentPlayer.hasFinished;
	}
    
    /// <summary>
    /// Interface-Implementierung
    /// </summary>
    public void OnNetworkDisconnected()
	{
		// With a local player record present, a disconnect is treated as the local player leaving,
		// which leaves the game at once through PlayerLeftGame.
		if ( GameEngineSingleton<NetworkManager>.Instance.localPlayer != null )
		{
            GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent( "Match:Done:Disconnect" );
			PlayerLeftGame( GameEngineSingleton<NetworkManager>.Instance.localPlayer );

			if ( GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult == null )
            {
                GameEngineSingleton<NetworkManager>.Instance.disconnectedInGame = true;
            }
		}
    }
    
    /// <summary>
    /// Interface-Implementierung
    /// </summary>
    public void OnNetworkConnectFailed(DisconnectCause cause)
	{
	}
	
    /// <summary>
    /// Interface-Implementierung
    /// </summary>
    public void OnNetworkLobbyJoined( string name )
	{
	}
    
    public void OnNetworkLobbyStatisticsUpdated()
    {
    }

    public void OnNetworkRoomJoinRandomFailed( int errorCode )
    {
    }
    
    /// <summary>
    /// Interface-Implementierung
    /// </summary>
    public void OnNetworkRoomJoinFailed( int errorCode )
	{
	}
	
    /// <summary>
    /// Interface-Implementierung
    /// </summary>
    public void OnNetworkRoomJoined()
	{
	}
	
    /// <summary>
    /// Interface-Implementierung
    /// </summary>
    public void OnNetworkPlayerJoined( NetworkPlayer player )
	{
	}
	
    /// <summary>
    /// Interface-Implementierung
    /// </summary>
    public void OnNetworkPlayerDisconnected( NetworkPlayer player )
	{
        // PlayerLeftGame compares the player against opponentPlayer to decide whether to keep
        // playing, switch turns or leave.
        PlayerLeftGame( player );
    }

    public virtual void OnChatGetMessages( string channelName, string[] senders, object[] messages )
    {
    }

    // PLAYFAB

    /// <summary>
    /// Wird aufgerufen wenn Chat-Nachrichten an den eigenen Benutzer von einem anderen Spieler geschickt wurden
    /// </summary>
    public virtual void OnChatPrivateMessage( string sender, string message, Dictionary<string, object> messageData )
    {
        // Only a private message from the current opponent's PlayFab ID is kept, as the cached
        // rematch reply.
        if ( GameEngineSingleton<NetworkManager>.Instance.opponentPlayer != null && sender == GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.playFabId )
        {
            GameEngineSingleton<NetworkManager>.Instance.cachedRevengeMessage = message;
        }
    }

    /// <summary>
    /// Wird aufgerufen wenn der Chat verbunden wurde
    /// </summary>
    public virtual void OnChatConnected()
    {
    }

    /// <summary>
    /// Wird aufgerufen wenn ein Freund online oder offline geht
    /// </summary>
    public virtual void OnChatOnlineStatusChanged( GameEngineChatFriend friend )
    {
    }

    /// <summary>
    /// Wird aufgerufen wenn eine Challenge angekommen ist
    /// </summary>
    public virtual void OnChallengeRequestReceived()
    {
    }

    /// <summary>
    /// Wird aufgerufen wenn eine RPC-Anfrage angekommen ist
    /// </summary>
    public virtual void OnNetworkRPC( string message, object param )
    {
    }
}
