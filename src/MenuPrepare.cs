/*
 * Drives the pre-match screen: it fills the HUD's player info, lets the player skip the intro,
 * then pick a skater and board, and then start. Skipping swaps the skip button for the start
 * button and reveals the configuration panels. Starting, through StartClicked or the countdown in
 * Update, reports readiness to the GameSynchronizer in multiplayer or closes the screen directly
 * in single player. The menu listens to NetworkManager and the synchronizer from OnMenuOpened
 * until OnMenuClosing. In multiplayer, Update also sends heartbeats, presses skip after a delay
 * and gives up on an opponent who never joins; the started and skipped flags make each step act
 * once per opening.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuPrepare : Menu, IGameSynchronizerListener
{
  public Button buttonStart;
  public Button buttonSkip;
  public PanelConfigure panelConfigureLeft;
  public PanelConfigure panelConfigureRight;
  public PanelConfigure panelLocalPlayer;
  public PanelConfigure panelOpponentPlayer;
  public Text labelButtonStart;

  /// <summary>
  /// Seconds since OnMenuOpened; it drives the "Joining soon..." hint after 7.5 s and the autoPlay
  /// give-up after 60 s.
  /// </summary>
  private float timeInMenu = 0.0f;
  /// <summary>
  /// The joypad's control visibility, saved on open and restored in OnMenuClosed; the controls stay
  /// hidden while this screen is up.
  /// </summary>
  private bool showControls = false;
  /// <summary>
  /// Set by OnStartCountdown; the start countdown in Update runs only while this is true.
  /// </summary>
  public bool countdown = false;
  /// <summary>
  /// Multiplayer start countdown in seconds, set to 10 on open; when it runs out the player is sent
  /// ready automatically.
  /// </summary>
  private float timeBeforeStart = 0.0f;
  /// <summary>
  /// Seconds the visible skip button waits before Update presses it in multiplayer; reset to 5 on
  /// each open.
  /// </summary>
  private float timeBeforeSkip = 0.0f;
  /// <summary>
  /// Zeroed on open, so the first heartbeat goes out in the first frame the opponent skater exists.
  /// </summary>
  private float timeUntilHeartbeat = 0.0f;
  /// <summary>
  /// started and skipped make StartClicked and OnSkipClicked one-shot per opening; both are reset
  /// in OnMenuOpen.
  /// </summary>
  private bool started = false;
  private bool skipped = false;
  public GameSynchronizer gameSynchronizer;

  public override void Awake()
  {
    base.Awake();
    // Cached here because OnMenuOpened and OnMenuClosing add and remove this menu in its listener
    // list.
    gameSynchronizer = Global.global.gameSynchronizer;
    this.buttonStart.gameObject.SetActive(false);
    this.panelConfigureLeft.gameObject.SetActive(false);
    this.panelConfigureRight.gameObject.SetActive(false);
    // The skip button is shown at once only in single player; in multiplayer, Update reveals it
    // once the opponent skater exists.
    this.buttonSkip.gameObject.SetActive(!GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer(false));
  }

  public override void OnMenuOpen()
  {
    base.OnMenuOpen();

    // The current visibility is saved before the controls are hidden, so OnMenuClosed can put it
    // back.
    this.showControls = Global.global.game.joypad.showControls ;
    // Reset on every opening so a reopened menu runs the skip and start sequence again.
    this.timeBeforeSkip = 5.0f;
    this.skipped = false;
    this.started = false;
    this.countdown = false;
    Global.global.game.joypad.showControls = false;

    if(GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer(false))
    {
      this.timeBeforeStart = 10.0f;
  
      // The opponent is read without a null check, so in multiplayer an opponent player must exist
      // when the menu opens.
      NetworkPlayer networkPlayer = GameEngineSingleton<NetworkManager>.Instance.opponentPlayer;
      Global.global.hud.playerInfoOpponent.labelName.text = networkPlayer.name;
      Global.global.hud.playerInfoOpponent.rankStatus.SetRank(networkPlayer.rank);
      Global.global.hud.playerInfoOpponent.imageProfile.sprite = networkPlayer.spriteProfilePicture;
      Global.global.hud.playerInfoOpponent.imageCountryFlag.sprite = GameEngineSingleton<PlayerProfile>.Instance.countryFlags.GetFlagForCountryCode(networkPlayer.location);
      // The flag image is shown only when a sprite was found for the country code.
      Global.global.hud.playerInfoOpponent.imageCountryFlag.gameObject.SetActive(Global.global.hud.playerInfoOpponent.imageCountryFlag.sprite != null);
    }
    else
    {
      Global.global.hud.SetIsMultiplayer(false);
    }

    // A logged-out player appears as "OFFLINE" with the default rank and no flag.
    if(!GameEngineSingleton<PlayerAccount>.Instance.IsUserLoggedIn())
    {
      Global.global.hud.playerInfoLocal.labelName.text = "OFFLINE" ;
      Global.global.hud.playerInfoLocal.rankStatus.SetRank();
      Global.global.hud.playerInfoLocal.imageCountryFlag.gameObject.SetActive(false);
    }
    else
    {
      Global.global.hud.playerInfoLocal.labelName.text = GameEngineSingleton<PlayerAccount>.Instance.userProfile.userDisplayName;
      // The local rank comes from the account's XP through the profile's rank definition.
      RankInfo localRankInfo = GameEngineSingleton<PlayerProfile>.Instance.rankDefinition.GetRankInfo(GameEngineSingleton<PlayerAccount>.Instance.userProfile.xp);
      Global.global.hud.playerInfoLocal.rankStatus.SetRank(localRankInfo);
      Global.global.hud.playerInfoLocal.imageProfile.sprite = GameEngineSingleton<PlayerAccount>.Instance.userProfile.userProfilePicture;
      Global.global.hud.playerInfoLocal.imageCountryFlag.sprite = GameEngineSingleton<PlayerProfile>.Instance.countryFlags.GetFlagForCountryCode(GameEngineSingleton<PlayerAccount>.Instance.userProfile.userCountryCode);
      Global.global.hud.playerInfoLocal.imageCountryFlag.gameObject.SetActive(Global.global.hud.playerInfoLocal.imageCountryFlag.sprite != null);
    }

    Global.global.hud.buttonPause.gameObject.SetActive(true);
    Global.global.hud.buttonTaunt.gameObject.SetActive(true);
    Global.global.hud.buttonTaunt.interactable = true;
  }

  public override void OnMenuOpened()
  {
    base.OnMenuOpened();
    // The network listener is added only in multiplayer, but the synchronizer listener always;
    // OnMenuClosing removes both unconditionally.
    if(GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer(false))
      GameEngineSingleton<NetworkManager>.Instance.AddListener(this);
    this.gameSynchronizer.listeners.Add(this);
    // The timers start here rather than in OnMenuOpen, so counting begins once the menu is fully
    // open.
    this.timeInMenu = 0.0f;
    this.timeUntilHeartbeat = 0.0f;

    // Called after both listener registrations above.
    GameEngineSingleton<NetworkManager>.Instance.ResumeMessageQueue();
  }

  public override void OnMenuClosing()
  {
    base.OnMenuClosing();
    GameEngineSingleton<NetworkManager>.Instance.RemoveListener(this);
    this.gameSynchronizer.listeners.Remove(this);
  }

  /// <summary>
  /// All four skater and board handlers share this shape: they do nothing without a game and local
  /// skater, and after a switch they redraw the panels from the new item indexes.
  /// </summary>
  public void OnNextSkaterClicked()
  {
      GameEngineSingleton<GameEngineAudio>.Instance.Click();
      if(Global.global.game != null && Global.global.game.localPlayerSkater != null)
      {
        Global.global.game.localPlayerSkater.SwitchToNextAnimatedCharacter();

        this.UpdatePanelConfiguration();
      }
  }

  public void OnPrevSkaterClicked()
  {
      GameEngineSingleton<GameEngineAudio>.Instance.Click();
      if(Global.global.game != null && Global.global.game.localPlayerSkater != null)
      {
        Global.global.game.localPlayerSkater.SwitchToPrevAnimatedCharacter();

        this.UpdatePanelConfiguration();
      }
  }

  public void OnNextBoardClicked()
  {
      GameEngineSingleton<GameEngineAudio>.Instance.Click();
      if(Global.global.game != null && Global.global.game.localPlayerSkater != null)
      {
        Global.global.game.localPlayerSkater.SwitchToNextSkateboard();

        this.UpdatePanelConfiguration();
      }
  }

  public void OnPrevBoardClicked()
  {
      GameEngineSingleton<GameEngineAudio>.Instance.Click();
      if(Global.global.game != null && Global.global.game.localPlayerSkater != null)
      {
        Global.global.game.localPlayerSkater.SwitchToPrevSkateboard();

        this.UpdatePanelConfiguration();
      }
  }

  public override void OnMenuClose()
  {
    // Marked ready before the base close runs.
    Global.global.playersReady = true;
    base.OnMenuClose();
  }

  public override void OnMenuClosed()
  {
    // Restores the saved control visibility before the base close, then resumes the game.
    Global.global.game.joypad.showControls = this.showControls;
    base.OnMenuClosed();

    Global.global.Resume();
  }

  public void StartClicked()
  {
    // The countdown in Update sets the same started flag, so whichever comes first wins and the
    // other does nothing.
    if(!started)
    {
      GameEngineSingleton<GameEngineAudio>.Instance.Click();
      // The event names use the local panel labels, which UpdatePanelConfiguration filled with the
      // chosen item names.
      GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("PlayGame:Character:" + panelLocalPlayer.labelSkater.text);
      GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("PlayGame:Board:" + panelLocalPlayer.labelBoard.text);

      if(Global.global.game.usesExtraTime)
      {
        GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("PlayGame:Extra:TimeBonus");
      }

      // In multiplayer only readiness is reported and the screen stays open; in single player it
      // closes right away.
      if(GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer(true))
      {
        this.gameSynchronizer.PlayerReady();
      }
      else
      {
        GameEngineSingleton<GameEngineAudio>.Instance.Click();
        this.ClosePrepare();
      }
      // Needs panelLocalPlayer to be set; OnSkipClicked assigns it.
      this.HidePanelConfiguration();
      labelButtonStart.text = "STARTING";
      started = true;
    }
  }

  public void SimulateWinClicked()
  {
    GameEngineSingleton<GameEngineAudio>.Instance.Click();
    this.gameSynchronizer.SimulateWin(true);
  }

  public void SimulateLooseClicked()
  {
    GameEngineSingleton<GameEngineAudio>.Instance.Click();
    this.gameSynchronizer.SimulateLoose(true);
  }

  public override void Update()
  {
    // Counted in every mode, though only the multiplayer branch reads it.
    this.timeInMenu += Time.deltaTime ;

    if(GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer(false))
    {
        // The autoPlay give-up after 60 s records a GiveUpOpponent result with zero scores, or
        // copies the score into an existing one. It then logs, leaves, and returns so that nothing
        // else runs this frame.
        if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay && timeInMenu > 60.0f)
        {
            if (GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult == null)
            {
                GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult = new MultiplayerResult(MultiplayerResult.Reason.GiveUpOpponent, GameEngineSingleton<NetworkManager>.Instance.localPlayer, GameEngineSingleton<NetworkManager>.Instance.opponentPlayer, 0, 0, false);
            }
            else
            {
                GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult.score.Value = Global.global.game.score.Value;
            }
            Debug.LogError("MenuPrepare: OK, but other player cannot join... room: " + PhotonNetwork.room + " time: " + System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
            Global.global.gameSynchronizer.LeaveGame(0.0f, true);
            return;
        }
        else
        {
            // While the skip button is hidden, it is revealed once the opponent skater exists and
            // start is not yet shown; before that, after 7.5 s, a "Joining soon..." bubble is
            // shown whenever it is not already active.
            if(!this.buttonSkip.gameObject.activeSelf)
            {
              if(!this.buttonStart.gameObject.activeSelf && Global.global.game.opponentPlayerSkater != null)
              {
                this.buttonSkip.gameObject.SetActive(true);
                if (Global.global.hud.playerInfoOpponent != null)
                  Global.global.hud.playerInfoOpponent.speechBubble.Hide();
                if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay)
                {
                    // autoPlay presses skip after 1 to 5 s and start 1 to 5 s later, so skip = 2
                    // puts start between 3 and 7 s. Skater and board switches fall between skip +
                    // 0.25 and start − 0.25. Each loop limit is drawn again on every check, so the
                    // count of switches varies; ClosePrepare's CancelInvoke drops any still
                    // pending.
                    float skip = Random.Range(1.0f, 5.0f);
                    float start = Random.Range(skip + 1.0f, skip + 5.0f);
                    this.Invoke("OnSkipClicked", skip);
                    this.Invoke("StartClicked", start);
                    for (int i = 0; i < Random.Range(0, 10); i++)
                    {
                        if (Random.Range(0, 100) < 50)
                        {
                            this.Invoke("OnNextSkaterClicked", Random.Range(skip + 0.25f, start - 0.25f));
                        }
                        else
                        {
                            this.Invoke("OnPrevSkaterClicked", Random.Range(skip + 0.25f, start - 0.25f));
                        }
                    }
                    for (int i = 0; i < Random.Range(0, 10); i++)
                    {
                        if(Random.Range(0, 100) < 50)
                        {
                            this.Invoke("OnNextBoardClicked", Random.Range(skip + 0.25f, start - 0.25f));
                        }
                        else
                        {
                            this.Invoke("OnPrevBoardClicked", Random.Range(skip + 0.25f, start - 0.25f));
                        }
                    }
                }
              }
              else if(this.timeInMenu > 7.5f && Global.global.game.opponentPlayerSkater == null && Global.global.hud.playerInfoOpponent != null && !Global.global.hud.playerInfoOpponent.speechBubble.IsActive())
              {
                Global.global.hud.playerInfoOpponent.speechBubble.Show("Joining soon...", 1000.0f);
              }
            }
          // The countdown needs time left, a visible start button and the countdown flag. The
          // label rounds to the nearest second: 3.6 s gives (int)4.1 = 4 and 3.4 s gives 3, so it
          // begins at "START (10)".
          if(this.timeBeforeStart > 0.0f && this.buttonStart.gameObject.activeSelf && countdown)
          {
            this.timeBeforeStart -= Time.deltaTime ;
            if(this.timeBeforeStart > 0.0f)
            {
              if(!started)
                labelButtonStart.text = "START (" + (int)(this.timeBeforeStart + 0.5f) + ")";
            }
            else if(!started)
            {
              // On expiry the intro skip is sent and the player is marked ready, once, if
              // StartClicked never ran.
              this.gameSynchronizer.SendSkipIntro();
              labelButtonStart.text = "STARTING";
              this.gameSynchronizer.PlayerReady();
              started = true;
            }
          }
          // Once the opponent skater exists, a heartbeat goes out every 2 s; before that, the
          // timer keeps falling below zero.
          this.timeUntilHeartbeat -= Time.deltaTime ;
          if(this.timeUntilHeartbeat <= 0.0f && Global.global.game.opponentPlayerSkater != null)
          {
            this.gameSynchronizer.SendHeartbeat();
            this.timeUntilHeartbeat = 2.0f;
          }
      }
    }
    else
    {
      // In single-player autoPlay each frame rolls 1 in 100 to skip while skip is visible,
      // otherwise a separate 1-in-100 roll to start while start is visible.
      if(GameEngineSingleton<PlayerProfile>.Instance.autoPlay)
      {
        if(UnityEngine.Random.Range(0, 100) == 1 && this.buttonSkip.IsActive())
        {
          this.OnSkipClicked();
        }
        else if(UnityEngine.Random.Range(0, 100) == 1 && this.buttonStart.IsActive())
        {
          this.StartClicked();
        }
      }
    }

    // In multiplayer this timer runs only while the skip button is visible, so skip is pressed 5 s
    // after it appears unless the player pressed it first.
    if(GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer(false) && this.buttonSkip.IsActive() && this.timeBeforeSkip > 0.0f)
    {
      this.timeBeforeSkip -= Time.deltaTime;
      if(timeBeforeSkip <= 0.0f)
      {
        this.OnSkipClicked();
      }
    }
  }

  /// <summary>
  /// Reacts only to the opponent's disconnect while this menu is open. It sets leftGame, records a
  /// GiveUpOpponent result with zero scores unless one exists, and leaves with LeaveGame(2.5f,
  /// true).
  /// </summary>
  public override void OnNetworkPlayerDisconnected(NetworkPlayer player)
  {
    if (this.IsOpen && player == GameEngineSingleton<NetworkManager>.Instance.opponentPlayer)
    {
      player.leftGame = true;

      // opponent left game
      if(GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult == null)
      {
        MultiplayerResult result = new MultiplayerResult(MultiplayerResult.Reason.GiveUpOpponent, GameEngineSingleton<NetworkManager>.Instance.localPlayer, GameEngineSingleton<NetworkManager>.Instance.opponentPlayer, 0, 0, false) ;
        GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult = result;
      }
      gameSynchronizer.LeaveGame(2.5f, true);
    }
  }

  /// <summary>
  /// On a local disconnect, network callbacks stop, the local player is marked as left, and a
  /// GiveUpLocal result is recorded unless one exists. LeaveGame is called only while the menu is
  /// interactable.
  /// </summary>
  public override void OnNetworkDisconnected()
  {
    GameEngineSingleton<NetworkManager>.Instance.RemoveListener(this);
    GameEngineSingleton<NetworkManager>.Instance.localPlayer.leftGame = true;

    if(GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult == null)
    {
      MultiplayerResult result = new MultiplayerResult(MultiplayerResult.Reason.GiveUpLocal, GameEngineSingleton<NetworkManager>.Instance.localPlayer, GameEngineSingleton<NetworkManager>.Instance.opponentPlayer, 0, 0, false) ;
      GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult = result;
    }
    if (this.IsInteractable())
    {
      gameSynchronizer.LeaveGame();
    }
  }

  public void OnStartMatch()
  {
    this.ClosePrepare();
  }

  /// <summary>
  /// CancelInvoke drops every pending Invoke on this menu, including autoPlay clicks and the
  /// FullBackgroundVolume restore. The menu is popped only while the game is paused, and tutor
  /// games skip the turn display.
  /// </summary>
  public void ClosePrepare()
  {
    CancelInvoke();

    if(Global.global.isPaused)
      Global.global.menuManager.PopMenu();

    Global.global.menuManager.ShowMenu();

    if(!Global.global.game.isTutor)
    {
      Global.global.hud.ShowTurn();
    }
  }

  /// <summary>
  /// One-shot per opening; in multiplayer the peer is told before any local state changes.
  /// </summary>
  public void OnSkipClicked()
  {
    if(skipped)
      return;

    GameEngineSingleton<GameEngineAudio>.Instance.Click(false);

    if(GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer(false))
      this.gameSynchronizer.SendSkipIntro();

    this.skipped = true;
    this.gameSynchronizer.isIntroSkipped = true;
    // A tutor game skips the intro and closes straight away without showing the configuration
    // panels.
    if(Global.global.game.isTutor)
    {
      Global.global.game.SkipIntro();
      OnStartMatch();
    }
    else
    {
      this.buttonStart.gameObject.SetActive(true);
      this.buttonSkip.gameObject.SetActive(false);
      this.panelOpponentPlayer = null;

      // In multiplayer the master client uses the left panel and the other player the right;
      // single player uses the left panel only and leaves the opponent panel null.
      if(GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer(false))
      {
        if(GameEngineSingleton<NetworkManager>.Instance.localPlayer.photonPlayer.IsMasterClient)
        {
          this.panelLocalPlayer = this.panelConfigureLeft;
          this.panelOpponentPlayer = this.panelConfigureRight;
        }
        else
        {
          this.panelLocalPlayer = this.panelConfigureRight;
          this.panelOpponentPlayer = this.panelConfigureLeft;
        }
      }
      else
      {
        this.panelLocalPlayer = this.panelConfigureLeft;
      }

      this.panelLocalPlayer.gameObject.SetActive(true);
      if(this.panelOpponentPlayer != null)
      {
        this.panelOpponentPlayer.gameObject.SetActive(true);
        // The opponent's switch buttons are hidden, so only the local selection can change.
        this.panelOpponentPlayer.buttonBoardNext.gameObject.SetActive(false);
        this.panelOpponentPlayer.buttonBoardPrev.gameObject.SetActive(false);
        this.panelOpponentPlayer.buttonSkaterNext.gameObject.SetActive(false);
        this.panelOpponentPlayer.buttonSkaterPrev.gameObject.SetActive(false);
      }
      Global.global.game.SkipIntro();

      this.UpdatePanelConfiguration();
    }
  }

  /// <summary>
  /// Scales the three inputs by 100 and passes a target range from 30% of the frame width,
  /// truncated to an int, up to the full width; a 200-wide frame gives 60 to 200.
  /// </summary>
  public void UpdateGraph(float min, float max, float v, RectTransform frame, RectTransform fill)
  {
    float width = GameEngineMath.ScaleValueWithSource(v * 100.0f, min * 100.0f, max * 100.0f, (int)(frame.rect.width / 100.0d * 30.0d), frame.rect.width);
    fill.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
  }

  public void OnStartCountdown()
  {
    countdown = true;
  }

  /// <summary>
  /// Before the match runs, a taunt lowers the music to taunt volume for the clip's length and
  /// returns true; once the match runs it does nothing and returns false.
  /// </summary>
  public bool OnTauntSound(AudioClip clip)
  {
    if(!this.gameSynchronizer.isMatchRunning)
    {
      GameEngineSingleton<GameEngineAudio>.Instance.SetBackGroundMusicVolume(Defs.kBackgroundTauntVolume, 0.0f);
      this.Invoke("FullBackgroundVolume", clip.length);
      return true;
    }
    return false;
  }

  private void FullBackgroundVolume()
  {
    // Restores the music only if it is still exactly at taunt volume, so a volume set meanwhile is
    // left alone.
    if(GameEngineSingleton<GameEngineAudio>.Instance.GetBackGroundMusicVolume() == Defs.kBackgroundTauntVolume)
      GameEngineSingleton<GameEngineAudio>.Instance.SetBackGroundMusicVolume(Defs.kBackgroundVolume, 0.1f);
  }

  /// <summary>
  /// Stops pending invokes and network callbacks when the game is left.
  /// </summary>
  public void OnLeaveGame()
  {
    CancelInvoke();
    GameEngineSingleton<NetworkManager>.Instance.RemoveListener(this);
  }

  public void UpdatePanelConfiguration()
  {
    // Does nothing while no local panel is assigned.
    if(this.panelLocalPlayer == null)
      return;

    // The profile's definition lists are indexed directly by the skater's skaterIndex and
    // skateboardIndex.
    CharacterDefinition characterDefinition = GameEngineSingleton<PlayerProfile>.Instance.characterDefinitions[Global.global.game.localPlayerSkater.skater.skaterIndex];
    SkateboardDefinition skateboardDefinition = GameEngineSingleton<PlayerProfile>.Instance.skateboardDefinitions[Global.global.game.localPlayerSkater.skateboard.skateboardIndex];

    this.panelLocalPlayer.labelSkater.text = characterDefinition.itemName;
    this.panelLocalPlayer.labelBoard.text = skateboardDefinition.itemName;

    this.UpdateGraph(GameEngineSingleton<Items>.Instance.minAcceleration, GameEngineSingleton<Items>.Instance.maxAcceleration, characterDefinition.factorAcceleration, this.panelLocalPlayer.barAccelerationFrame, this.panelLocalPlayer.barAccelerationFill);
    this.UpdateGraph(GameEngineSingleton<Items>.Instance.minOllieHeight, GameEngineSingleton<Items>.Instance.maxOllieHeight, characterDefinition.factorOllieJumpHeight, this.panelLocalPlayer.barOllieHeightFrame, this.panelLocalPlayer.barOllieHeightFill);
    this.UpdateGraph(GameEngineSingleton<Items>.Instance.minMaxSpeed, GameEngineSingleton<Items>.Instance.maxMaxSpeed, skateboardDefinition.factorMaxSpeed, this.panelLocalPlayer.barSpeedFrame, this.panelLocalPlayer.barSpeedFill);
    this.UpdateGraph(GameEngineSingleton<Items>.Instance.minRotationGround, GameEngineSingleton<Items>.Instance.maxRotationGround, skateboardDefinition.factorRotationGround, this.panelLocalPlayer.barGroundFrame, this.panelLocalPlayer.barGroundFill);
    this.UpdateGraph(GameEngineSingleton<Items>.Instance.minRotationAir, GameEngineSingleton<Items>.Instance.maxRotationAir, skateboardDefinition.factorRotationAir, this.panelLocalPlayer.barAirFrame, this.panelLocalPlayer.barAirFill);

    // The opponent panel is refreshed only while it is active, which happens only after a
    // multiplayer skip.
    if(this.panelOpponentPlayer != null && this.panelOpponentPlayer.gameObject.activeSelf)
    {
      characterDefinition = GameEngineSingleton<PlayerProfile>.Instance.characterDefinitions[Global.global.game.opponentPlayerSkater.skater.skaterIndex];
      skateboardDefinition = GameEngineSingleton<PlayerProfile>.Instance.skateboardDefinitions[Global.global.game.opponentPlayerSkater.skateboard.skateboardIndex];

      this.panelOpponentPlayer.labelSkater.text = characterDefinition.itemName;
      this.panelOpponentPlayer.labelBoard.text = skateboardDefinition.itemName;

      this.UpdateGraph(GameEngineSingleton<Items>.Instance.minAcceleration, GameEngineSingleton<Items>.Instance.maxAcceleration, characterDefinition.factorAcceleration, this.panelOpponentPlayer.barAccelerationFrame, this.panelOpponentPlayer.barAccelerationFill);
      this.UpdateGraph(GameEngineSingleton<Items>.Instance.minOllieHeight, GameEngineSingleton<Items>.Instance.maxOllieHeight, characterDefinition.factorOllieJumpHeight, this.panelOpponentPlayer.barOllieHeightFrame, this.panelOpponentPlayer.barOllieHeightFill);
      this.UpdateGraph(GameEngineSingleton<Items>.Instance.minMaxSpeed, GameEngineSingleton<Items>.Instance.maxMaxSpeed, skateboardDefinition.factorMaxSpeed, this.panelOpponentPlayer.barSpeedFrame, this.panelOpponentPlayer.barSpeedFill);
      this.UpdateGraph(GameEngineSingleton<Items>.Instance.minRotationGround, GameEngineSingleton<Items>.Instance.maxRotationGround, skateboardDefinition.factorRotationGround, this.panelOpponentPlayer.barGroundFrame, this.panelOpponentPlayer.barGroundFill);
      this.UpdateGraph(GameEngineSingleton<Items>.Instance.minRotationAir, GameEngineSingleton<Items>.Instance.maxRotationAir, skateboardDefinition.factorRotationAir, this.panelOpponentPlayer.barAirFrame, this.panelOpponentPlayer.barAirFill);
    }
  }
  
  /// <summary>
  /// Hides only the local switch buttons; OnSkipClicked already hid the opponent's.
  /// </summary>
  public void HidePanelConfiguration()
  {
    this.panelLocalPlayer.buttonBoardNext.gameObject.SetActive(false);
    this.panelLocalPlayer.buttonBoardPrev.gameObject.SetActive(false);
    this.panelLocalPlayer.buttonSkaterNext.gameObject.SetActive(false);
    this.panelLocalPlayer.buttonSkaterPrev.gameObject.SetActive(false);
  }
}
