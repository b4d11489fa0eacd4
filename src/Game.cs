/*
 * Runs one skate session in a Unity scene. Start reads the player profile to pick the mode
 * (tutorial, domination, free ride), chooses start positions and run time, spawns the local skater
 * with Instantiate or PhotonNetwork.Instantiate, and sets up camera, HUD and intro. Update
 * advances timers, starts the round and steps through the end-of-match sequence. FixedUpdate reads
 * both sticks and runs the ground, air, grind and crash logic, and LateUpdate places the camera.
 * Trick points build up in HUD messages through TrickTextUpdate and GrindTextUpdate, and
 * TricksEndSuccess adds them to score on landing. For the local network skater, state changes go
 * out through gameSynchronizer, and public methods such as DominationByOpponent apply what the
 * opponent sends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Game : MonoBehaviour
{

    [Header("Audio Clips")]
    public AudioClip audioClipHorn;
    public AudioClip audioClipCrowdExcite;
    public AudioClip audioClipCrowdGoal;
    public AudioClip audioClipCrowdAuuu;
    public AudioClip audioClipJump;
    public AudioClip audioClipLand;
    public AudioClip audioClipTrickSelected;
    public AudioClip audioClipScoreAdded;
    public AudioClip audioClipGlitterGun;
    public AudioClip audioClipCombo;
    public AudioClip audioClipScoreEffect1;
    public AudioClip audioClipScoreEffect2;
    public AudioClip audioClipMessage;
    public AudioClip audioClipSlomo;

    /// <summary>
    /// audioSourceAir is set every frame by UpdateAirSound. audioSourceScore plays while a trick
    /// message runs and rises in pitch in FixedUpdate. audioSourceMisc plays push sounds and takes
    /// a higher pitch for each combo step. audioSourceDance plays the winner's music at the end.
    /// </summary>
    public AudioSource audioSourceDance;
    public AudioSource audioSourceRide;
    public AudioSource audioSourceGrind;
    public AudioSource audioSourceMisc;
    public AudioSource audioSourceScore;
    public AudioSource audioSourceAir;


#pragma warning disable 0169
    /// <summary>
    /// Played when a domination ramp changes owner, from CheckDomination or DominationByOpponent.
    /// </summary>
    public AudioClip audioClipRampTakeover;
#pragma warning restore 0169

	/// <summary>
	/// Left-stick length below joypadPushOffsetL never pushes, and between it and joypadPushMaxL
	/// push strength rises (see GetSkateboardPushFactor). The right stick must go past
	/// joypadPushOffsetR before a trick direction counts. Start shrinks both offsets to 70 percent
	/// on large screens, so 0.2 becomes 0.14.
	/// </summary>
	float joypadPushOffsetL = 0.2f;
	float joypadPushMaxL = 0.5f;
    float joypadPushOffsetR = 0.6f;
	
	/// <summary>
	/// Number of skaters whose parts gameStarters registers with the recorder in single player.
	/// </summary>
	int sticks = 1;

	/// <summary>
	/// Static so that the static PlayRecordableAudioClip can reach it. Start takes it from the
	/// scene object named Recorder and points it back at this Game.
	/// </summary>
	public static Recorder recorder;

    /// <summary>
    /// Set by OnPlayback. While true, Update skips the round logic, and FixedUpdate and LateUpdate
    /// return at once.
    /// </summary>
    public static bool playbackModeActive;

    Global global;
    PlayerProfile pp;

    public HUD hud;

    public Stick skater;
    public Skateboard skateboard;

    public ParticleSystem glitter;
    public Transform textWinner;
    public Transform textYouLost;
    public Transform textDraw;
    public Transform pokal;

    /// <summary>
    /// Rolling debug text filled by Log. Start clears it because a static field keeps its value
    /// from one scene load to the next.
    /// </summary>
    static string logText = string.Empty;

    /// <summary>
    /// Seconds left in the run. updateTime counts it down, and endPeriodAndGame starts the end
    /// sequence when it reaches 0.
    /// </summary>
    public float time;
    public int start; // 0 - not started, 1 - started, 2 - stoped
    public int end;   // 0 - not ended
    /// <summary>
    /// Step of the end sequence in endPeriodAndGame: 0 while playing, then 1 to 6. From 3 up,
    /// moveCamera and updateSkater switch to podium behaviour, and from 1 up ignoreControls drops
    /// input.
    /// </summary>
    public int endRun;

    /// <summary>
    /// Full length of the run in seconds. updateTime uses it in multiplayer to derive time from
    /// real elapsed time, and the extra-time item adds to both this and time.
    /// </summary>
    private float gameTime; 
    /// <summary>
    /// Last whole second sent to the opponent. The large start value makes the first whole second
    /// lower, so it is always sent.
    /// </summary>
    private int lastSentTime = 99999999;

    public bool timerActive = true;
    /// <summary>
    /// 0 while the orbiting intro camera runs and -1 once it has ended or when the scene has no
    /// orbit rig. gameStarters waits for -1.
    /// </summary>
    public int intro;
    /// <summary>
    /// General stopwatch cleared by nextStep, SkipIntro and each endRun step. During the intro
    /// moveCamera also uses it as the orbit angle.
    /// </summary>
    public float timer;
    /// <summary>
    /// Grows only while board speed is above 6 and is cleared by ResetSkater. Two crash tests need
    /// it above 1 s, so a skater who has just respawned is not judged at once.
    /// </summary>
    public float timerReset;
    public float timerSound;
    public float timerTrickSelect;
    /// <summary>
    /// Seconds since the round started, cleared in gameStarters. recording waits until it passes
    /// 0.5.
    /// </summary>
    public float life;
    /// <summary>
    /// Cooldown in seconds between pushes. While it is positive, updateOnGround keeps calling
    /// doPush(1), and updateInAir sets it to 0.
    /// </summary>
    public float nextPush;
    public bool isTutor;
    public bool isDomination;
    public bool isFastGame;
    public bool isSeason;
    public bool isRecordingSupported;

    /// <summary>
    /// Values 0 to 7 are the eight 45-degree sectors in the order the right-stick angle maths in
    /// updateSkater yields them. They also serve as indexes into the trick arrays in
    /// SelectNextTrickIfNoTrickSelected. Center (8) means the stick is at rest.
    /// </summary>
    public enum JoyDirection { Down, DownLeft, Left, UpLeft, Up, UpRight, Right, DownRight, Center }

    public Joypad joypad;
    /// <summary>
    /// True when the board touched floor or ramp with both sticks released. It turns off the in-air
    /// stabilising in updateSkater and keeps its last value while airborne.
    /// </summary>
    public bool exitRamp;

    public PlayerSkater prefabPlayer;
    public StartPosition startPositionPlayer1;
    public StartPosition startPositionPlayer2;
    public GameObject startPositionCenter;
    public PlayerSkater localPlayerSkater;
    public PlayerSkater opponentPlayerSkater;

    public Messages messages;

    public Camera mainCamera;

    public Transform rotateCameraLookAt;
    public Camera rotateCamera1;
    public Camera rotateCamera2;

    public int cameraSetting;

    /// <summary>
    /// Real-time stamp of the current multiplayer turn start, and the offset that
    /// UpdateRoundOffsetTime accumulates. updateTime subtracts both from gameTime.
    /// </summary>
    float roundStartTime;
    float roundStartTimeOffset;

    /// <summary>
    /// Tinted copies of the domination material made in SetDominationMaterials. One goes on a ramp
    /// the local player takes over, the other on a ramp the opponent takes.
    /// </summary>
    Material dominationMaterial;
    Material dominationMaterialOpponent;

    public bool showOpponentMessages;
    /// <summary>
    /// Re-armed by updateInAir and ResetForChangeTurn, and cleared once the single-trick end has
    /// been sent.
    /// </summary>
    bool sendOpponentStartLog;
	/// <summary>
	/// Ensures the horn for the opponent's time running out plays only once.
	/// </summary>
	bool opponentHornPlayed;
    /// <summary>
    /// Set at endRun 3. Null means a draw, and only a winner gets the cheer jump.
    /// </summary>
    Stick winner;

    public const float HALFX  = 20f;
    public const float HALFZ  = 20f;
    public const float BLOCKX = 2f;
    public const float BLOCKZ = 2f;

    public const float MAXX   = 40f;
    public const float MAXZ   = 40f;
    public const float HEADY  = 1.25f;
    public const float HEAD_R = 0.3f;

    public const int DANCEANIMATIONS = 4;

    /// <summary>
    /// Right-stick directions in the order visited, with no direction listed twice in a row. It is
    /// cleared on the ground and holds a single Center while the stick rests. Two-step tricks such
    /// as Up then UpLeft are read from its last two entries.
    /// </summary>
    public List<JoyDirection> joyRsequence = new List<JoyDirection>();
    public JoyDirection joyRdirection;
    /// <summary>
    /// Direction of the trick picked during this air time. Once the selection window has passed,
    /// SetJoypadImage fades all other icons.
    /// </summary>
    JoyDirection joyRdirectionSelectedTrick;
    /// <summary>
    /// Selection window in seconds. It is multiplied by Time.timeScale where updateInAir compares
    /// it, so slow motion shortens it in unscaled time.
    /// </summary>
    public const float TIMETOSELECTTRICK = 0.3f;

    /// <summary>
    /// Random stick values and their countdowns, used by updateJoypad when pp.autoPlay is on.
    /// </summary>
    Vector2 autoPlayL;
    Vector2 autoPlayR;
    float autoPlayTimerL;
    float autoPlayTimerR;

    CameraMove cameraMove;

    /// <summary>
    /// Distances in the XZ plane on a 0.1 grid, built by InitDistanceTable and read by distance.
    /// </summary>
    float[,] distanceTable;
    const int distanceTableSize = 280;

    /// <summary>
    /// All rails in the scene. updateInAir searches them for a rail to attach to, and
    /// updateGrinding for the next rail at a rail's end.
    /// </summary>
    RailController[] railControllers;
    SpawnPointController spawnPointController;

    /// <summary>
    /// Trick numbers of the current chain, read by CalcVariationBonus and cleared on a failed
    /// landing.
    /// </summary>
    List<int> trickSequence = new List<int>();
    /// <summary>
    /// All Multiplier objects, sorted once in Awake. A multiplier's place in this list is its
    /// index, which ActivateMultiplier looks up and sends to the opponent.
    /// </summary>
    List<Multiplier> multipliers = new List<Multiplier>();

    /// <summary>
    /// Push factor that started the current push animation. Later frames of that push only add any
    /// increase beyond it.
    /// </summary>
    float lastSkateboardPushFactor;

    /// <summary>
    /// Set when the board runs off a rail's end with no rail to switch to. updateOnGround then
    /// judges and books the grind like a landing.
    /// </summary>
    bool addGrindScore;
    /// <summary>
    /// Number of calls to PlayScoreEffect, including scores too small for an effect. Together with
    /// score it gives the running average.
    /// </summary>
    int scoreAddedCount;
    int highestScoreTrick;
    float railDuration;

    bool playedTutorSlomo;

    /// <summary>
    /// Records the clip and volume through the static recorder, then plays it as a one-shot at the
    /// world origin. recorder must already be set by Start.
    /// </summary>
    public static void PlayRecordableAudioClip(AudioClip clip, Vector3 pos, float volume = 1)
    {
        // record audio when we use the function in the level, otherwise ignore
        recorder.RecordAudioClip(clip, volume);
        AudioSource.PlayClipAtPoint(clip, Vector3.zero, volume);
    }

    /// <summary>
    /// Undoes the event subscriptions made in Start and clears the profile's startedLevelScene
    /// flag. It is needed before this component goes away, because the static events would
    /// otherwise still hold its handlers. In the tutorial it also restores time scale 1 and the
    /// 1/60 s physics step, which updateTutor may have slowed.
    /// </summary>
    public void RemoveDelegates()
    {
        GameEngineAds.OnShowInterstitial -= OnShowInterstitial;
        GameEngineAds.OnHideInterstitial -= OnHideInterstitial;
        GameEngineInput.onControllerConnected -= OnControllerConnected;
        GameEngineInput.onControllerDisconnected -= OnControllerDisconnected;

        pp.startedLevelScene = false;

        if (isTutor)
        {
            Time.timeScale = 1;
            Time.fixedDeltaTime = 0.016666668f;
        }
    }

    /// <summary>
    /// Stops game time while an interstitial ad is shown. OnHideInterstitial sets it back to 1.
    /// </summary>
    public void OnShowInterstitial()
    {
        Time.timeScale = 0;
    }

    public void OnHideInterstitial()
    {
        Time.timeScale = 1;
    }

    public void SetDanceMusicVolume(float vol)
    {
        audioSourceDance.volume = vol;
    }

    /// <summary>
    /// Pause exists only as Time.timeScale 0, so IsPause also reports true while an ad interstitial
    /// is up.
    /// </summary>
    public static void SetPause(bool pause)
    {
        Time.timeScale = pause ? 0 : 1;
	}

    public static bool IsPause()
    {
        return Time.timeScale == 0;
    }

    /// <summary>
    /// Runs before Start. It creates the score holder, frees unused assets and forces a garbage
    /// collection, caches Global and its synchronizer, and builds the multiplier list.
    /// </summary>
    private void Awake()
    {
        // Must exist before Start, because prepareTutor writes score.Value there.
        score = new GameEngineValueSecure();

        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        global = Global.global;

		gameSynchronizer = global.gameSynchronizer;

        CreateMultiplierList();
    }

    /// <summary>
    /// Sorts with MultiplierSorter and writes each object's position into its index field, the
    /// number that ActivateMultiplier looks up and sends.
    /// </summary>
    private void CreateMultiplierList()
    {
        multipliers.AddRange(FindObjectsOfType<Multiplier>());

        multipliers.Sort(new MultiplierSorter());

        for (int i = 0; i < multipliers.Count; i++)
        {
            multipliers[i].index = i;
        }

    }

    /// <summary>
    /// Called by Invoke from Start in autoplay, to drop the network connection at a random moment.
    /// </summary>
    private void AutoplayDisconnect()
    {
        GameEngineSingleton<NetworkManager>.Instance.Disconnect();
    }

    /// <summary>
    /// Order matters. Recorder, rails and spawn points are found first, then mode flags come from
    /// the profile. Next, prepareTutor or prepareRun set start positions and time, and only then is
    /// the player spawned. Camera, HUD, intro rig, result texts and domination setup follow, and in
    /// multiplayer an extra-time item may be used up.
    /// </summary>
    private void Start()
    {
        // recorder is static, so each scene re-binds it to its own Recorder object and this Game.
        recorder = GameObject.Find("Recorder").GetComponent<Recorder>();
        recorder.game = this;

        railControllers = FindObjectsOfType<RailController>();
        spawnPointController = FindObjectOfType<SpawnPointController>();
        // If the found controller is a child of another SpawnPointController, the parent is used
        // instead.
        if (spawnPointController.transform.parent != null && spawnPointController.transform.parent.GetComponent<SpawnPointController>() != null)
        {
            spawnPointController = spawnPointController.transform.parent.GetComponent<SpawnPointController>();
        }

        GameEngineSingleton<GameEngine>.Initialize();

        // Music already running from an earlier scene is left alone. It is only started when
        // silent.
        if (!GameEngineSingleton<GameEngineAudio>.Instance.IsBackgroundMusicPlaying())
	{
            GameEngineSingleton<GameEngineAudio>.Instance.SetBackGroundMusicVolume(Defs.kBackgroundVolume);
            GameEngineSingleton<GameEngineAudio>.Instance.PlayBackgroundMusic();
	}

        GameEngineAds.OnShowInterstitial += OnShowInterstitial;
        GameEngineAds.OnHideInterstitial += OnHideInterstitial;
        GameEngineInput.onControllerConnected += OnControllerConnected;
        GameEngineInput.onControllerDisconnected += OnControllerDisconnected;

        pp = GameEngineSingleton<PlayerProfile>.Instance;

        GameEngineSingleton<GameEngine>.Instance.location = "Game";

        //some global conditions for the game
        isTutor = pp.selectedGameModeDefinition.gameMode == GameMode.Tutorial || SceneManagerHelper.ActiveSceneName.StartsWith("Level_Tutorial");
        // Domination needs a selected event definition; without one the run is never domination.
        isDomination = (pp.selectedEventDefinition != null && pp.selectedEventDefinition.eventGameMode == EventDefinition.EventGameMode.Domination);
        isFastGame = pp.selectedGameModeDefinition.gameMode == GameMode.FreeRide;
        // Season is every mode that is not free ride, so a tutorial also counts as season.
        isSeason = !isFastGame;

        isRecordingSupported = false;

        joypad.showButton3 = true;

        // The analytics level name is the scene name without the Level_ prefix, with Domination
        // appended in that mode. For example, Level_Park becomes Park or ParkDomination.
        String levelName = Application.loadedLevelName.Replace("Level_", String.Empty);
        if (isDomination)
            levelName += "Domination";

        // design event for analytics
        if (isTutor)
        {
            GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("PlayGame:Mode:Tutorial");
        }
        else if (GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer())
        {
            GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("PlayGame:Mode:Event:" + levelName);
        }
        else
        {
            if (!GameEngineSingleton<PlayerAccount>.Instance.IsUserLoggedIn())
            {
                GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("PlayGame:Mode:Offline:" + levelName);
            }
            else
            {
                GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("PlayGame:Mode:Freeride:" + levelName);
            }
        }

        // initialize run
        if (isTutor)
            prepareTutor();
        else
            prepareRun();

        // start game
        if (!GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer())
        {
            // prepareTutor or prepareRun has already set startPositionPlayer1 and
            // startPositionPlayer2, which the start methods read.
            StartSingleplayer();
        }
        else
        {
            // multiplayer
            StartMultiplayer(); 
        }

        //update camera position on start to avoid jump when starting run first time
        cameraMove = mainCamera.GetComponent<CameraMove>();
        // Places the camera before the first LateUpdate at 1.4 times its base height and depth.
        // For example, base y 8.7 gives 12.18.
        cameraMove.transform.position = new Vector3(0, cameraMove.basePos.y * 1.4f, cameraMove.basePos.z * 1.4f);

        GameEngineSingleton<GameEngineAudio>.Instance.audioListener = GetComponent<AudioListener>();
        GameEngineSingleton<GameEngineAudio>.Instance.audioSourceBackground.volume = 1;

        logText = string.Empty;

        InitDistanceTable();

        // twice to solve racing condition
        if (skater != null)
        {
            // Puts the skater on its run-to target and standing once more, after
            // InitSkaterAndBoard already did so.
            skater.pos3d = skater.runTo;
            skater.doStand();
        }

        hud.gameObject.SetActive(true);
        hud.ShowStartMenu();

        if (isTutor)
        {
            GameEngineSingleton<Items>.Instance.AccountForReward(RewardConditionType.TutorialStarted, null);
            GameEngineSingleton<GameEngineStorage>.Instance.plist.setBool("OfflineModeTutorialStarted", true);
        }

        hud.SetOpponentTime((int)time);

        // check for tablets
        float screenInches = GameEngineSingleton<GameEngineDevice>.Instance.GetDiagonalSizeInInches();
        // On screens over 8.5 inches both stick thresholds drop to 70 percent: 0.2 becomes 0.14
        // and 0.6 becomes 0.42.
        if (screenInches > 8.5f)
        {
            joypadPushOffsetL *= 0.7f;
            joypadPushOffsetR *= 0.7f;
        }

        if (pp.autoPlay)
        {
            // Range(0, 100) returns 0 to 99, so values above 90 give a 9 in 100 chance that
            // autoplay disconnects after 0 to 5 seconds.
            if (UnityEngine.Random.Range(0, 100) > 90)
            {
                Invoke("AutoplayDisconnect", UnityEngine.Random.Range(0f, 5f));
            }
        }

        // camera
        ActivateCameraSetting(2);
        // Setting 2 is the wide view, also used on the podium. gameStarters switches to setting 1
        // when play begins.
        intro = 0;    
        GameObject lookAt = GameObject.Find("CameraRotate (Lookat)");
        // The rig cameras are found but kept inactive. moveCamera only reads their positions for
        // the orbit. With no rig, intro is set to -1 and the intro is skipped.
        if (lookAt != null)
        {
            rotateCameraLookAt = lookAt.transform;
            rotateCamera1 = GameObject.Find("CameraRotate (1)").GetComponent<Camera>();
            rotateCamera2 = GameObject.Find("CameraRotate (2)").GetComponent<Camera>();

            rotateCameraLookAt.gameObject.SetActive(false);
            rotateCamera1.gameObject.SetActive(false);
            rotateCamera2.gameObject.SetActive(false);
        }
        else
        {
            intro = -1;
        }

        // Result texts and trophy stay hidden until endRun 3 shows one of them.
        textWinner.gameObject.SetActive(false);
        textYouLost.gameObject.SetActive(false);
        textDraw.gameObject.SetActive(false);
        pokal.gameObject.SetActive(false);

        // Outside domination this drops the domination material reference, and
        // DeactivateDominationTriggers then turns off the ramp triggers.
        SetDominationMaterials(isDomination);

        if (!isDomination)
        {
            DeactivateDominationTriggers();
        }

        usesExtraTime = false;
        // In multiplayer, one extra-time item is used if any remain. Only on success are time and
        // gameTime extended and the opponent told, and the error callback leaves time as it was.
        if (GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer() && itemExtraTime.RemainingUses() > 0)
        {
            GameEngineSingleton<PlayerAccount>.Instance.ConsumeItem(itemExtraTime.instances[0],
                () =>
                    {
                        time += Defs.kExtraTime;
                        gameTime += Defs.kExtraTime;

                        gameSynchronizer.SendExtraTime();
                        usesExtraTime = true;
                    },
                (GameEnginePlayerAccountError error) =>
                    {
                    });
        }
    }

    public GameEngineItemDefinition itemExtraTime;
    public bool usesExtraTime;

    /// <summary>
    /// Disables every trigger MeshCollider whose shared material name starts with Domination, so
    /// those zones do nothing outside domination.
    /// </summary>
    private void DeactivateDominationTriggers()
    {
        MeshCollider[] mcs = FindObjectsOfType<MeshCollider>();
        foreach (MeshCollider mc in mcs)
        {
            if (mc.isTrigger && mc.sharedMaterial.name.StartsWith("Domination"))
            {
                mc.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// In domination, every renderer using the placeholder material switches to the domination
    /// material, and two tinted copies are made for local and opponent ownership. Then the
    /// reference not needed in this mode is cleared, and unused assets are unloaded and collected.
    /// </summary>
    private void SetDominationMaterials(bool isDomination)
    {
        GameObject go = GameObject.Find("DominationMaterialReplace");
        if (go != null)
        {
            DominationMaterialReplace dmr = go.GetComponent<DominationMaterialReplace>();
            if (dmr != null)
            {
                if (dmr.materialDomination != null && isDomination)
                {
                    if (dmr.materialDominationReplace != null)
                    {
                        Renderer[] renderers = (Renderer[])FindObjectsOfType(typeof(Renderer));
                        foreach (Renderer sceneRenderer in renderers)
                        {
                            if (sceneRenderer.sharedMaterial == dmr.materialDominationReplace)
                                sceneRenderer.sharedMaterial = dmr.materialDomination;
                        }
                    }

                    // new Material makes copies, so setting their colour leaves the shared asset
                    // unchanged.
                    dominationMaterial = new Material(dmr.materialDomination);
                    dominationMaterial.color = new Color32(103, 215, 255, 255);

                    dominationMaterialOpponent = new Material(dmr.materialDomination);
                    dominationMaterialOpponent.color = new Color32(251, 131, 131, 255);
                }

                if (isDomination)
                {
                    dmr.materialDominationReplace = null;
                }
                else
                {
                    dmr.materialDomination = null;
                }

                Resources.UnloadUnusedAssets();
                System.GC.Collect();
            }
        }
    }

    /// <summary>
    /// Spawns the local skater at the origin. InitSkaterAndBoard then moves it to
    /// startPositionPlayer1, which also serves as camera centre in single player.
    /// </summary>
    public void StartSingleplayer()
    {
        PlayerSkater playerSkater = Instantiate(prefabPlayer.gameObject, Vector3.zero, Quaternion.identity).GetComponent<PlayerSkater>();
        playerSkater.gameObject.name = "Skater";

        playerSkater.startPosition = startPositionPlayer1;

        InitSkaterAndBoard(playerSkater);

        startPositionCenter = new GameObject("StartPositionCenter");
        startPositionCenter.transform.position = startPositionPlayer1.position;
    }

    /// <summary>
    /// Returns false and spawns nothing while the network is not ready. The master client takes
    /// startPositionPlayer1 and the other client startPositionPlayer2. The stored character and
    /// board indexes go along as instantiation data, and the camera centre is the midpoint of both
    /// starts.
    /// </summary>
    public bool StartMultiplayer()
    {
        if (GameEngineSingleton<NetworkManager>.Instance.IsConnectedAndReady())
        {
            // get start position
            StartPosition startPosition;
            if (GameEngineSingleton<NetworkManager>.Instance.localPlayer.photonPlayer.IsMasterClient)
                startPosition = startPositionPlayer1;
            else
                startPosition = startPositionPlayer2;

            int animSkater = GameEngineSingleton<GameEngineStorage>.Instance.plist.getInt("SelectedAnimatedCharacter", 0);
            int animBoard = GameEngineSingleton<GameEngineStorage>.Instance.plist.getInt("SelectedSkateboard", 0);
            PlayerSkater playerSkater = PhotonNetwork.Instantiate(prefabPlayer.gameObject.name, startPosition.position, Quaternion.identity, 0, new object[] { animSkater, animBoard }).GetComponent<PlayerSkater>();
            playerSkater.gameObject.name = "Skater_" + PhotonNetwork.playerName;
            playerSkater.startPosition = startPosition;

            InitSkaterAndBoard(playerSkater);

            cameraMove = mainCamera.GetComponent<CameraMove>();
            cameraMove.transform.position = new Vector3(0, cameraMove.basePos.y * 1.4f, cameraMove.basePos.z * 1.4f);

            startPositionCenter = new GameObject("StartPositionCenter");
            startPositionCenter.transform.position = (startPositionPlayer1.position + startPositionPlayer2.position) * 0.5f;

            return true;
        }
        return false;
    }

    /// <summary>
    /// Makes the given spawned skater the one this Game drives. It links skater and board both
    /// ways, resets both at the skater's start position, and picks the skating or standing pose
    /// from isSkating.
    /// </summary>
    public void InitSkaterAndBoard(PlayerSkater playerSkater)
    {
        skater = playerSkater.skater;
        skateboard = playerSkater.skateboard;

        skater.rot3d = 90;
        skater.speed = 1f;
        skater.active = true;
        skater.doStand();

        skateboard.skater = skater;
        skater.skateboard = skateboard;
        skater.UpdateWatchState(false);

        skateboard.Reset(playerSkater.startPosition.position, playerSkater.startPosition.rotation, true);
        skater.pos3d = playerSkater.startPosition.position;
        skater.Reset(false);

        if (skater.isSkating)
            skater.doSkating();
        else
            skater.doSkateStand(false);
    }

    /// <summary>
    /// While spectating the opponent's multiplayer turn, the sound follows the opponent's board.
    /// With no such board, the sound stops.
    /// </summary>
    private void UpdateAirSound()
    {
        Skateboard targetSkateboard = skateboard;
        if (GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer(true) && skater.isWatching)
        {
            targetSkateboard = null;

            if (opponentPlayerSkater != null)
            {
                Stick opponentSkater = opponentPlayerSkater.skater;
                if (opponentSkater != null && opponentSkater.skateboard != null)
                {
                    targetSkateboard = opponentSkater.skateboard;
                }
            }
        }

        if (targetSkateboard != null && skater != null)
        {
            // The target volume is 0.45 only when the board is airborne and the local skater
            // skates without fainting, and speed over 0 to 10 scales it into 0 to 1. The volume
            // then moves 5 percent toward the target per frame. At velocity 5 the target is 0.225,
            // and the first frame from silence gives about 0.011.
            float targetAirVolume = targetSkateboard.inAir && skater.isSkating && skater.faint == 0 ? 0.45f : 0;
            float velocity = targetSkateboard.rigid.velocity.magnitude;
            float speedFactor = GameEngineMath.ScaleValueWithSourceClamped(velocity, 0f, 10f, 0f, 1f);
            targetAirVolume *= speedFactor;

            float lerpedAirVolume = audioSourceAir.volume * 0.95f + targetAirVolume * 0.05f;
            audioSourceAir.volume = lerpedAirVolume;

            // Pitch rises with speed from 1 at rest to 1.75 at 15.
            audioSourceAir.pitch = GameEngineMath.ScaleValueWithSourceClamped(velocity, 0f, 15f, 1f, 1.75f);

            if (lerpedAirVolume > 0 && !audioSourceAir.isPlaying)
            {
                audioSourceAir.Play();
            }
        }
        else
        {
            audioSourceAir.Stop();
        }
    }

    /// <summary>
    /// True from round start until the end sequence sets end.
    /// </summary>
    public bool isGameRunning
    {
        get { return start != 0 && end == 0; }
    }

    /// <summary>
    /// Input is dropped during the end sequence, before players are ready, while watching the
    /// opponent, and while any menu or the chat panel is open.
    /// </summary>
    public bool ignoreControls
    {
        get
        {
            return endRun > 0 ||
                   !global.playersReady ||
                   skater.isWatching ||
                   (global.menuManager.CurrentMenu != null && global.menuManager.CurrentMenu.isActiveAndEnabled) ||
                   global.hud.panelChat.gameObject.GetActive();
        }
    }

    /// <summary>
    /// Timers come first, then round start, countdown and end sequence, then joypad handling that
    /// reads state set above. In the tutorial the countdown and end run only once tutorStep reaches
    /// 99.
    /// </summary>
    private void Update()
    {
        if (skateboard == null) return;

        // timers
        UpdateAirSound();

        timer += deltaTime;
        timerSound += deltaTime;
        life += deltaTime;

        // Because timerReset only grows above speed 6, slow riding never meets the crash tests
        // that require it above 1.
        if (skateboard.currentSpeedXZ > 6)
            timerReset += deltaTime;

        // During playback the round is neither started, counted down nor ended.
        if (!playbackModeActive)
        {
            gameStarters();

            if (!isTutor || tutorStep == 99)
            {
                updateTime();
                endPeriodAndGame();
            }
        }

        updateJoypad();

        // The M key plays the first taunt animation directly.
        if (Input.GetKeyDown(KeyCode.M))
        {
            skater.animator.SetInteger("TauntAnimation", 1);
            skater.animator.SetTrigger("Taunt");
        }
    }

    public void FixedUpdate()
    {
        if (playbackModeActive) return;
        if (skater == null) return;

        // While the score sound plays, its pitch climbs 0.085 per second. TrickTextUpdate sets it
        // back to 1 for each new message.
        if (audioSourceScore.isPlaying)
        {
            audioSourceScore.pitch += 0.085f * Time.deltaTime;
        }

        // In tutorial step 1 the right stick and ollie button are cleared every physics step, so
        // only riding is possible.
        if (tutorStep == 1)
        {
            joypad.joyR = Vector2.zero;
            joypad.ButtonReset(3, false);
        }

        updateSkater();

        if (isTutor)
        {
            updateTutor();
        }
    }

    public void LateUpdate()
    {
        if (playbackModeActive) return;

        // moveCamera sets the follow target and offsets, and LateUpdateCamera then applies them.
        if (cameraMove != null)
        {
            moveCamera();

            //apply the camera movement after all objects in the scene have been moved
            cameraMove.LateUpdateCamera();
        }
    }

    /// <summary>
    /// The taunt animation plays only when the local player is not in the middle of its own running
    /// turn. A clip lowers the background music before playing. Its index in pp.chatDefinitions, or
    /// -1 without a clip, goes to the opponent with the text.
    /// </summary>
    public void PerformChatMessage(Chat chat)
    {
        bool isLocalPlayerInMatch = gameSynchronizer.isMatchRunning &&
            GameEngineSingleton<NetworkManager>.Instance.localPlayer != null &&
            GameEngineSingleton<NetworkManager>.Instance.localPlayer.hasTurn &&
            !GameEngineSingleton<NetworkManager>.Instance.localPlayer.hasFinished;

        if (chat.animationIndex != 0 && !isLocalPlayerInMatch)
        {
            localPlayerSkater.skater.animator.SetInteger("TauntAnimation", chat.animationIndex);
            localPlayerSkater.skater.animator.SetTrigger("Taunt");
        }

        int indexData = -1;
        if (chat.audioClip != null)
        {
            GameEngineSingleton<GameEngineAudio>.Instance.SetBackGroundMusicVolume(Defs.kBackgroundTauntVolume);
            GameEngineSingleton<GameEngineAudio>.Instance.PlayOneShot(chat.audioClip);

            indexData = pp.chatDefinitions.IndexOf(chat);
        }

        hud.playerInfoLocal.speechBubble.Show(chat.text, 3f);

        gameSynchronizer.SendChatMessage(chat.text, indexData, chat.audioClip);
    }

    private void Tests()
    {
    }

    /// <summary>
    /// A frame is recorded only when recording is supported, the game is not paused and the round
    /// has run for more than half a second.
    /// </summary>
    public void recording()
    {
        if (isRecordingSupported && !IsPause() && life > 0.5f)
        {
			recorder.Record(time, deltaTime);
			recorder.RecordNextFrame();
        }
    }

    /// <summary>
    /// Entering playback saves the live object states and stops the dance music, and leaving
    /// restores them. The static flag is set last, after the skater has switched.
    /// </summary>
    public void OnPlayback(bool playbackMode)
    {
        //restore objects for playback
        if (playbackMode)
        {
            recorder.SaveObjects();
            audioSourceDance.Stop();
        }
        else
            recorder.RestoreObjects();

        skater.OnPlayback(playbackMode);

        playbackModeActive = playbackMode;
    }

    /// <summary>
    /// Moves a step counter on and restarts timer for the new step.
    /// </summary>
    void nextStep(ref int state)
    {
        state++;
        timer = 0;
    }

    /// <summary>
    /// Four views: the orbit while intro is 0, the start view before the round, the podium view
    /// from endRun 3, and otherwise the board-following view. While intro is neither 0 nor -1, the
    /// camera is left as it is.
    /// </summary>
    private void moveCamera()
    {
        if (intro != -1)
        {
            if (intro == 0)
            {
                if (rotateCameraLookAt == null ||
                   rotateCamera1 == null ||
                   rotateCamera2 == null)
                    return;

                // The orbit radius blends from the first rig camera's depth offset to the second's
                // over 5 s, and the height over 10 s. timer is the angle in radians, so one turn
                // takes about 6.3 s.
                float dist = Mathf.Lerp(rotateCamera1.transform.position.z - rotateCameraLookAt.position.z,
                    rotateCamera2.transform.position.z - rotateCameraLookAt.position.z,
                    timer * 0.2f);

                float height = Mathf.Lerp(rotateCamera1.transform.position.y,
                    rotateCamera2.transform.position.y,
                    timer * 0.1f);

                cameraMove.transform.position = new Vector3(rotateCameraLookAt.transform.position.x + (Mathf.Sin(timer * 1) * dist),
                    height,
                    rotateCameraLookAt.transform.position.z + (Mathf.Cos(timer * 1) * dist));

                // During the first 10 s the look-at point sinks 2 units per second.
                if (timer * 0.1f < 1.0f) rotateCameraLookAt.transform.Translate(new Vector3(0, -deltaTime * 2, 0));

                cameraMove.transform.LookAt(rotateCameraLookAt.transform);
            }

            return;
        }

        if (!global.playersReady || start == 0)
        {
            // Before the round, the camera hovers over startPositionCenter with zoom 14, raised
            // 1.3 and pulled back 3.5.
            cameraMove.Follow(startPositionCenter, 14, 0, 0, cameraMove.basePos.y + 1.3f, cameraMove.basePos.z + 3.5f);
            cameraMove.hover = true;
        }
        else
        {
            // When only the local player taunts, the sideways offset eases to 0. When only the
            // opponent taunts, it eases toward 1.5 or -1.5, picked by master-client status, which
            // fixes the local start position. Each frame closes 10 percent of the gap.
            if (endRun >= 3)
            {
                cameraMove.moveUp = false;
                cameraMove.maxX = 0;

                bool localPlayerTauntRunning = localPlayerSkater != null && localPlayerSkater.skater.IsTauntRunning();
                bool opponentPlayerTauntRunning = opponentPlayerSkater != null && opponentPlayerSkater.skater.IsTauntRunning();
				if (localPlayerTauntRunning && !opponentPlayerTauntRunning)
                {
                    float newMoveX = Mathf.Lerp(cameraMove.getMoveX(), 0, 0.1f);
                    cameraMove.Follow(localPlayerSkater.startPosition.gameObject, 10, newMoveX, 0, cameraMove.basePos.y + 1.15f, cameraMove.basePos.z + 8f);
                    cameraMove.hover = false;
                }
				else if (opponentPlayerTauntRunning && !localPlayerTauntRunning)
                {
                    float newMoveX = Mathf.Lerp(cameraMove.getMoveX(), GameEngineSingleton<NetworkManager>.Instance.localPlayer.photonPlayer.IsMasterClient ? 1.5f : -1.5f, 0.1f);
                    cameraMove.Follow(localPlayerSkater.startPosition.gameObject, 10, newMoveX, 0, cameraMove.basePos.y + 1.15f, cameraMove.basePos.z + 8f);
                    cameraMove.hover = false;
                }
                // no taunt or both are taunting
				else
				{
                    float newMoveX = Mathf.Lerp(cameraMove.getMoveX(), 0, 0.1f);
                    cameraMove.Follow(localPlayerSkater.startPosition.gameObject, 10, newMoveX, 0, cameraMove.basePos.y + 1.3f, cameraMove.basePos.z + 3.5f);
                    cameraMove.hover = true;
				}

				// release trophy from the winner's hand when taunting
				if (localPlayerTauntRunning && pokal != null && pokal.parent == localPlayerSkater.skater.animatedCharacter.transformRightHand)
				{
					// Once the trophy holder taunts, the trophy is unparented and given physics so
					// it drops from the hand.
					pokal.parent = null;
					pokal.GetComponent<Rigidbody>().isKinematic = false;
				}
				else if (opponentPlayerTauntRunning && pokal != null && pokal.parent == opponentPlayerSkater.skater.animatedCharacter.transformRightHand)
				{
					pokal.parent = null;
					pokal.GetComponent<Rigidbody>().isKinematic = false;
				}
            }
            else
            {
                Skateboard targetSkateboard = skateboard;
                // Like UpdateAirSound, this view follows the opponent's board while spectating a
                // multiplayer turn.
                if (GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer(true) && skater.isWatching)
                {
                    targetSkateboard = null;

                    if (opponentPlayerSkater != null)
                    {
                        Stick opponentSkater = opponentPlayerSkater.skater;
                        if (opponentSkater != null && opponentSkater.skateboard != null)
                        {
                            targetSkateboard = opponentSkater.skateboard;
                        }
                    }
                }

                if (targetSkateboard != null)
                {
                    //ZOOM IN && OUT

                    if (targetSkateboard.stabalizeTrigger > 0 && !targetSkateboard.horizontal)
                    {
                        // Inside a stabilise zone with the board not horizontal, zoom eases toward
                        // 4 while rising or more than 3.5 above the entry point. Otherwise it
                        // eases toward 0. Each frame moves it 5 percent, so from 0 it goes 0.2,
                        // 0.39, 0.57.
                        if (targetSkateboard.currentVelocity.y > 0 || targetSkateboard.transform.position.y > targetSkateboard.stabalizeEntryPoint.y + 3.5f)
                        {
                            zoomIn = (zoomIn * 19 + 4) / 20;
                        }
                        else
                        {
                            zoomIn = zoomIn * 19 / 20;
                        }
                    }
                    else
                    {
                        zoomIn = zoomIn * 19 / 20;
                    }

                    //MOVE X
                    if (targetSkateboard.rampUpCollide == 0)
                        moveX = Mathf.Lerp(moveX, Mathf.Clamp(targetSkateboard.currentVelocity.x * 0.3f, -5, 5), 0.02f);
                    else moveX = Mathf.Lerp(moveX, 0, 0.05f);

                    //MOVE Z
                    if (targetSkateboard.currentVelocity.z < -4)
                    {
                        // Only fast travel toward negative z (below -4) shifts the camera, by 0.3
                        // of the velocity clamped to -6..0. Otherwise the shift eases back to 0.
                        moveZ = Mathf.Lerp(moveZ, Mathf.Clamp(targetSkateboard.currentVelocity.z * 0.3f, -6, 0), 0.05f);
                    }
                    else
                        moveZ = Mathf.Lerp(moveZ, 0, 0.05f);

                    //FOLLOW
                    cameraMove.Follow(targetSkateboard.gameObject, zoomIn, moveX, moveZ, cameraMove.basePos.y, cameraMove.basePos.z);

                    //MOVE UP
                    cameraMove.moveUp = targetSkateboard.cameraMoveUpTrigger > 0;

                    //MAX X
                    if (targetSkateboard.cameraMaxXTrigger > 0)
                    {
                        // The first frame inside a max-X trigger stores the board's x as the
                        // camera limit, and leaving the trigger clears it.
                        if (cameraMove.maxX == 0)
                        {
                            cameraMove.maxX = targetSkateboard.currentPosition.x;
                        }
                    }
                    else
                    {
                        cameraMove.maxX = 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ends the intro orbit, so gameStarters can start the round.
    /// </summary>
    public void SkipIntro()
    {
        intro = -1;
        timer = 0;
    }

    /// <summary>
    /// A call with the current setting does nothing. Each setting reads four table values: base x,
    /// y, z and the pitch in degrees. Setting 1, for example, gives base (0, 6, -11) and 20
    /// degrees. Valid settings are 0 to 3, and since cameraSetting starts at 0, a first call with 0
    /// applies nothing.
    /// </summary>
    public void ActivateCameraSetting(int setting)
    {
        if (cameraSetting == setting)
            return;

        cameraSetting = setting;

        float[] pos = { 0, 4, -11, 10,
                        0, 6, -11, 20,
                        0, 8.7f, -11, 35,
                        0, 11, -9, 45 };

        cameraMove.basePos.x = pos[setting * 4 + 0];
        cameraMove.basePos.y = pos[setting * 4 + 1];
        cameraMove.basePos.z = pos[setting * 4 + 2];

        Vector3 rot = Vector3.zero;
        rot.x = pos[setting * 4 + 3];

        cameraMove.orgRotation = Quaternion.Euler(rot);
    }

    /// <summary>
    /// Adds the real time since the last SetRoundStartTime to the offset that updateTime subtracts.
    /// It does nothing before a start time was ever set.
    /// </summary>
    public void UpdateRoundOffsetTime()
    {
        if (roundStartTime != 0)
            roundStartTimeOffset += Time.realtimeSinceStartup - roundStartTime;
    }

    public void SetRoundStartTime()
    {
        roundStartTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Fires once, when players are ready and the intro has ended. It switches the camera, applies
    /// board and character definitions, clears early trick presses, and in single player registers
    /// skater, ragdoll parts, board and camera with the recorder.
    /// </summary>
    private void gameStarters()
    {
        // start the game when we see the start wall
        if (start == 0 && global.playersReady && intro == -1)
        {
            start = 1;

            // Only the player whose turn it is starts the real-time clock that updateTime reads.
            if (GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer() && GameEngineSingleton<NetworkManager>.Instance.localPlayer.hasTurn)
                SetRoundStartTime();

            life = 0;

            ActivateCameraSetting(1);

            localPlayerSkater.HideChatMessage();

            if (opponentPlayerSkater != null)
                opponentPlayerSkater.HideChatMessage();

            skateboard.SetAttributes(skateboard.GetSkateboardDefinition(-1), skater.GetCharacterDefinition(-1));
			// Ride audio is adjusted only for the local player's own network board during its own
			// turn.
			if ((gameSynchronizer.GetPlayerState(skateboard.photonView) == PlayerState.MultiplayerMine) && GameEngineSingleton<NetworkManager>.Instance.localPlayer.hasTurn)
			{
				skateboard.EnsureCorrectRideAudio();
			}

            GameEngineSingleton<GameEngineAudio>.Instance.SetBackGroundMusicVolume(Defs.kBackgroundVolume);

            //gets rid of trick presses while the character animation is not ready yet
            joypad.ButtonReset(0, true);

            // recording
            if (!GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer())
            {
                for (int i = 0; i < sticks; ++i)
                {
                    recorder.AddObject(skater.transform, RecordObject.RecordFlags.RecordDefaults);
                    recorder.AddObject(skater.animatedCharacter.transform, RecordObject.RecordFlags.RecordDefaults);
                    recorder.AddObject(skater.visualParts, RecordObject.RecordFlags.RecordDefaults);
                    recorder.AddObject(skater.arrow, RecordObject.RecordFlags.ActiveState | RecordObject.RecordFlags.RecordTransform | RecordObject.RecordFlags.LocalTransform);
                    foreach (Rigidbody rb in skater.animatedCharacter.ragdollBodyParts)
                        recorder.AddObject(rb.transform, RecordObject.RecordFlags.RecordDefaults);
                }

                recorder.AddObject(skateboard.transform, RecordObject.RecordFlags.RecordDefaults);
                recorder.AddObject(skateboard.mesh.transform, RecordObject.RecordFlags.RecordDefaults);
                recorder.AddObject(skateboard.shadow.transform, RecordObject.RecordFlags.RecordDefaults);

                recorder.AddObject(mainCamera.transform, RecordObject.RecordFlags.RecordDefaults);
            }
        }
    }

    public void ResetSkater()
    {
        ResetSkater(Vector3.zero);
    }

    /// <summary>
    /// Respawns at a position: board and skater are reset and set skating, and the push cooldown
    /// and crash timer are cleared.
    /// </summary>
    public void ResetSkater(Vector3 position)
    {
        skateboard.Reset(position, 0f);

        skater.Reset(true);
        skater.doSkating();

        nextPush = 0;
        timerReset = 0;
    }

    /// <summary>
    /// Pins a player at its start while standing before or after a run. A faint, or after the end a
    /// ragdoll of a finished player, is ended first. Before the end the board sits kinematic 0.1
    /// above the start, and after it the board is hidden. The skater stands 2 units further along z
    /// and 0.05 lower, facing 90 degrees.
    /// </summary>
    private void SetStartEndPosition(PlayerSkater playerSkater, bool hasFinished = false)
    {
        if (playerSkater != null && playerSkater.skateboard != null && playerSkater.skater != null)
        {
            if ((playerSkater.skater.faint != 0) ||
                ((end >= 1) && hasFinished && playerSkater.skater.animatedCharacter != null && playerSkater.skater.animatedCharacter.isRagdoll))
            {
                playerSkater.skater.EndFaint();
            }

            //start
            if (end == 0)
            {
                playerSkater.skateboard.transform.rotation = Quaternion.Euler(-90, 180, 0);
                playerSkater.skateboard.transform.position = playerSkater.startPosition.position + new Vector3(0, 0.1f, 0);
                playerSkater.skateboard.rigid.isKinematic = true;
            }
            else
            {
                playerSkater.skateboard.gameObject.SetActive(false);
            }

            playerSkater.skater.rot3d = playerSkater.skater.rot3dnow = 90;
            playerSkater.skater.rotationFixed = true;
            playerSkater.skater.pos3d = playerSkater.skater.runTo = playerSkater.startPosition.position + new Vector3(0, -0.05f, 2f);
        }
    }

    /// <summary>
    /// Resets the opponent's board at the origin and the opponent skater to skating, alongside the
    /// local respawn.
    /// </summary>
    private void UprightOpponent()
    {
        if (opponentPlayerSkater != null)
        {
            if (opponentPlayerSkater.skateboard != null)
                opponentPlayerSkater.skateboard.Reset(Vector3.zero, 0);

            if (opponentPlayerSkater.skater != null)
            {
                opponentPlayerSkater.skater.Reset(true);
                opponentPlayerSkater.skater.doSkating();
            }
        }
    }

    /// <summary>
    /// Runs once per physics step. While spectating it mirrors the opponent's trick text, and when
    /// not skating it handles start/end placement and respawn. Otherwise it reads both sticks, runs
    /// the grind, air or ground logic, then the crash checks.
    /// </summary>
    private void updateSkater()
    {
        if (showOpponentMessages)
        {
            NetworkPlayer opponent = GameEngineSingleton<NetworkManager>.Instance.opponentPlayer;
            if (opponent != null
                && opponent.playerSkater != null 
                && opponent.playerSkater.skater != null
                && opponent.playerSkater.skater.trick != 0)
            {
                TrickTextUpdate();
            }
        }

        if (skater == null) return;

        if (!skater.isSkating)
        {
            // Before the round or on the podium, both players are held at their start positions.
            // The finished flags decide whether a ragdoll is ended.
            if (!global.playersReady || start == 0 || endRun >= 3)
            {
                bool isMultiplayer = GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer();
                SetStartEndPosition(localPlayerSkater, isMultiplayer && GameEngineSingleton<NetworkManager>.Instance.localPlayer.hasFinished);
                SetStartEndPosition(opponentPlayerSkater, isMultiplayer && GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.hasFinished);
            }
            else
            {
                // respawn:
                if (skater.faint == 0)
                {
                    // Respawn waits until the faint has ended (faint 0), and both boards leave
                    // kinematic mode first.
                    localPlayerSkater.skateboard.rigid.isKinematic = false;

                    if ((bool) opponentPlayerSkater)
                    {
                        opponentPlayerSkater.skateboard.rigid.isKinematic = false;
                        UprightOpponent();
                    }

                    ResetSkater();
                }
                else
                {
                    if (skateboard.fallOffCubeTrigger > 0)
                    {
                        // wait for SkaterPainPlay
                        if (skater.faint != 2 || skater.timer < 1.8f)
                        {
                            // After falling off, the faint is held at state 2 with the timer at
                            // least 1.8, so the pain animation can play out.
                            skater.faint = 2;
                            skater.timer = 1.8f;
                        }
                    }
                }
            }
            return;
        }

        if (skateboard.floorCollide != 0 || skateboard.rampUpCollide != 0)
        {
            // Refreshed only while touching floor or ramp, so in the air it keeps the value from
            // take-off.
            exitRamp = joypad.joyL == Vector2.zero && joypad.joyR == Vector2.zero;
        }

        // character rotation
        float stickMagnitude = joypad.joyL.magnitude;
        // Above 0.1 the left stick steers. Its angle is negated atan2 in degrees and snaps to 0,
        // 90, -90 or 180 within 20 degrees. An angle of 15 becomes 0, 100 becomes 90, and 45 stays
        // 45.
        if (stickMagnitude > 0.1f)
        {
            float newRot = -Mathf.Rad2Deg * Mathf.Atan2(joypad.joyL.y, joypad.joyL.x);

            if (newRot > -20 && newRot < 20) newRot = 0;
            else if (newRot > 70 && newRot < 110) newRot = 90;
            else if (newRot < -70 && newRot > -110) newRot = -90;
            else if (newRot > 160 || newRot < -160) newRot = 180;

            float inAirRotationDiff = skateboard.rot3dnow - skateboard.inAirStartRot3d;
            // After more than 45 degrees of turning in the air, steering is limited to rot3dspeed
            // per step, always in the direction already turned.
            if (skateboard.inAir && Mathf.Abs(inAirRotationDiff) > 45)
            {
                //attempt to limit the air rotation
                float diffAngle = Mathf.DeltaAngle(skateboard.rot3d, newRot);

                if (Mathf.Abs(diffAngle) > skateboard.rot3dspeed)
                {
                    skateboard.rot3d += inAirRotationDiff > 0 ? skateboard.rot3dspeed : -skateboard.rot3dspeed;
                }
            }
            else
            {
                skateboard.rot3d += Mathf.DeltaAngle(skateboard.rot3d, newRot);
            }
        }

        // In a stabilise zone while falling below height 2 with no trick, the board turns toward
        // its take-off heading or that heading plus 180, whichever is nearer, by at most twice
        // rot3dspeed per step.
        if (skateboard.inAir && skateboard.stabalizeTrigger > 0 && !exitRamp)
        {
            if (skateboard.rigid.velocity.y < 0 && skateboard.height < 2 && skater.trick == 0)
            {
                float rotDiffFromZero = Mathf.DeltaAngle(skateboard.rot3dnow, skateboard.inAirStartRot3d);

                float rotDiffFrom180 = Mathf.DeltaAngle(skateboard.rot3dnow, skateboard.inAirStartRot3d + 180);

                // won't work upside down... but the stabalizing in air or in ramps don't work upside down anyway
                float rotDiff = rotDiffFromZero;
                if (Mathf.Abs(rotDiffFrom180) < Mathf.Abs(rotDiffFromZero))
                    rotDiff = rotDiffFrom180;

                float boardRotSpeed = skateboard.rot3dspeed * 2;
                skateboard.rot3d = skateboard.rot3dnow;

                if (rotDiff > boardRotSpeed)
                    skateboard.rot3d += boardRotSpeed;
                else if (rotDiff < -boardRotSpeed)
                    skateboard.rot3d -= boardRotSpeed;
                else
                    skateboard.rot3d += rotDiff;
            }
        }
        // On the ground the direction history starts over, so a two-step trick needs both moves
        // within one air time.
        if (!skateboard.inAir)
        {
            joyRsequence.Clear();
        }

        // trickselect handling
        stickMagnitude = joypad.joyR.magnitude;
        // The angle is shifted so each 45-degree sector maps to one JoyDirection. Down gives 22.5
        // and index 0, left 112.5 and 2 (Left), up 202.5 and 4 (Up), and right 292.5 and 6
        // (Right).
        if (stickMagnitude > joypadPushOffsetR)
        {
            float joyRangle = -Mathf.Rad2Deg * Mathf.Atan2(joypad.joyR.y, joypad.joyR.x);
            joyRangle -= 90.0f;
            joyRangle += 22.5f;

            if (joyRangle > 360)
                joyRangle -= 360;
            if (joyRangle < 0)
                joyRangle += 360;

            joyRdirection = (JoyDirection)(int)(joyRangle / 45);

            // In the air, a locked direction is redirected to a nearby unlocked one.
            if (skateboard.inAir)
            {
                joyRdirection = SelectNextTrickIfNoTrickSelected(joyRangle, joyRdirection);
            }

            // Only changes are appended, so holding a direction adds it once.
            if (joyRsequence.Count == 0 || joyRdirection != joyRsequence[joyRsequence.Count - 1])
            {
                joyRsequence.Add(joyRdirection);
            }
        }
        else
        {
            // A released stick leaves a single Center entry, so the next push starts a fresh
            // sequence.
            joyRsequence.Clear();

            joyRdirection = JoyDirection.Center;
            joyRsequence.Add(joyRdirection);
        }

        // While the opponent's messages are shown, the local grind, air and ground logic is
        // skipped.
        if (!showOpponentMessages)
        {
            if (skateboard.isGrinding)
            {
                updateGrinding();
            }
            else
            {
                if (skateboard.inAir)
                {
                    updateInAir();
                }
                else
                {
                    updateOnGround();
                }
            }
        }

        // failure conditions
        bool failTests = skater.colliding > 0 && timerReset > 1.0f && (skateboard.currentSpeed > 1 || skater.lastCollision.StartsWith("Rail"));
        // Three crash tests. The first is a collision after more than 1 s of fast riding while
        // still moving or after hitting something named Rail. The second is any collision while
        // the board is not horizontal. The third, outside the tutorial, is stopping dead with no
        // edge after riding faster than 6, off-rail and outside a no-crash zone.
        bool failJoyL = (skater.colliding > 0 && !skateboard.horizontal);
        bool failTriggers = (skateboard.horizontal && timerReset > 1.0f && skateboard.StoppedNoEdge() && skateboard.lastSpeedsXZ[3] > 6f && !skateboard.isGrinding && skateboard.noCrashTrigger == 0 && !isTutor);

        // A crash zeroes the trick text, plays dust and pain, and clears the messages.
        if (failTests || failJoyL || failTriggers)
        {
            skateboard.PlayDust();
            skater.doFaint(failJoyL);
            TrickTextAllTricksFailed();
            // Only the local network skater reports the failure. -1 means no sub message.
            if (gameSynchronizer.GetPlayerState(skater.photonView) == PlayerState.MultiplayerMine)
            {
                gameSynchronizer.SendTrickTextAllTricksFailed(true, currentSubMessage == null ? -1 : currentSubMessage.points, true);
            }
            skater.PlayPainSound();
            SetMessagesNull();
        }

        // Falling off respawns at the spawn point nearest the board.
        if (skateboard.fallOffCubeTrigger > 0)
        {
            TrickTextAllTricksFailed();
            if (gameSynchronizer.GetPlayerState(skater.photonView) == PlayerState.MultiplayerMine)
            {
                gameSynchronizer.SendTrickTextAllTricksFailed(true, currentSubMessage == null ? -1 : currentSubMessage.points, true);
            }
            skater.PlayPainSound();
            SetMessagesNull();
            ResetSkater(spawnPointController.GetClosestSpawnPoint(skateboard.currentPosition));

			// make sure that the turn isn't blocked
			gameSynchronizer.RequestTurnChange();
		}
    }

    /// <summary>
    /// Wraps the enum within its eight sectors: -1 becomes DownRight and 8 becomes Down.
    /// </summary>
    private JoyDirection FixJoyDirectionOverrun(JoyDirection joyRdirection)
    {
        if ((int)joyRdirection < 0)
        {
            return JoyDirection.DownRight;
        }

        if ((int)joyRdirection > 7)
        {
            return JoyDirection.Down;
        }

        return joyRdirection;
    }

    /// <summary>
    /// Keeps Up or Down when one of their two-step tricks is unlocked, and any direction whose
    /// combination-table trick is unlocked after a recent Up or Down. Otherwise a locked direction
    /// first moves one sector toward where the stick points, then to sectors one and two away. The
    /// first unlocked one wins; if none is unlocked, the last direction tried is returned.
    /// </summary>
    private JoyDirection SelectNextTrickIfNoTrickSelected(float joyRangle, JoyDirection joyRdirection)
    {
        JoyDirection joyRstart = joyRdirection;

        TrickDefinition[] trickDefinitions = new TrickDefinition[]
        {pp.trickDown, pp.trickDownLeft, pp.trickLeft, pp.trickUpLeft, pp.trickUp, pp.trickUpRight, pp.trickRight, pp.trickDownRight};

        // special for up or down combination
        if (joyRdirection == JoyDirection.Up)
        {
            if (pp.trickUpThenUpLeft.unlocked || pp.trickUpThenUpRight.unlocked)
            {
                return joyRdirection;
            }
        }
        if (joyRdirection == JoyDirection.Down)
        {
            if (pp.trickDownThenDownLeft.unlocked || pp.trickDownThenDownRight.unlocked)
            {
                return joyRdirection;
            }
        }

        bool firstUp = false;
        bool firstDown = false;

        if (joyRsequence.Count == 1)
        {
            firstUp = joyRsequence[joyRsequence.Count - 1] == JoyDirection.Up;
            firstDown = joyRsequence[joyRsequence.Count - 1] == JoyDirection.Down;
        }
        else
        {
            if (joyRsequence.Count >= 2)
            {
                firstUp = joyRsequence[joyRsequence.Count - 2] == JoyDirection.Up || joyRsequence[joyRsequence.Count - 1] == JoyDirection.Up;
                firstDown = joyRsequence[joyRsequence.Count - 2] == JoyDirection.Down || joyRsequence[joyRsequence.Count - 1] == JoyDirection.Down;
            }
        }

        if (firstUp || firstDown)
        {
            // Same layout as trickDefinitions, but the diagonals are two-step tricks; for example,
            // UpLeft after Up maps to trickUpThenUpLeft.
            TrickDefinition[] trickDefinitionsCombi = new TrickDefinition[]
            {pp.trickDown, pp.trickDownThenDownLeft, pp.trickLeft, pp.trickUpThenUpLeft, pp.trickUp, pp.trickUpThenUpRight, pp.trickRight, pp.trickDownThenDownRight};

            if (trickDefinitionsCombi[(int)joyRdirection].unlocked)
            {
                return joyRdirection;
            }
        }

        if (!trickDefinitions[(int)joyRdirection].unlocked)
        {
            // find closest unlocked trick by first checking in the angle direction
            float positionAngle = (int)joyRdirection * 45 + 22.5f;

            // positionAngle is the sector centre in the shifted angle space. For Left (2) it is
            // 112.5, so a stick at 120 tries UpLeft first and one at 100 tries DownLeft.
            float angleDiff = Mathf.DeltaAngle(positionAngle, joyRangle);
            if (angleDiff >= 0)
            {
                joyRdirection = FixJoyDirectionOverrun(joyRdirection + 1);
            }
            else
            {
                joyRdirection = FixJoyDirectionOverrun(joyRdirection - 1);
            }

            if (trickDefinitions[(int)joyRdirection].unlocked)
            {
                return joyRdirection;
            }

            // that wasn't succesfull -> now check the neighbours
            JoyDirection joyRdirectionPlus1 = FixJoyDirectionOverrun(joyRstart + 1);
            JoyDirection joyRdirectionMinus1 = FixJoyDirectionOverrun(joyRstart - 1);

            // Two rings, one and then two sectors from the original direction. In each ring Up or
            // Down wins over the others, and the +1 side is checked before the -1 side.
            for (int i = 1; i <= 2; i++)
            {
                if (joyRdirectionPlus1 == JoyDirection.Up || joyRdirectionPlus1 == JoyDirection.Down)
                {
                    if (trickDefinitions[(int)joyRdirectionPlus1].unlocked)
                    {
                        return joyRdirectionPlus1;
                    }
                }

                if (joyRdirectionMinus1 == JoyDirection.Up || joyRdirectionMinus1 == JoyDirection.Down)
                {
                    if (trickDefinitions[(int)joyRdirectionMinus1].unlocked)
                    {
                        return joyRdirectionMinus1;
                    }
                }

                if (trickDefinitions[(int)joyRdirectionPlus1].unlocked)
                {
                    return joyRdirectionPlus1;
                }

                if (trickDefinitions[(int)joyRdirectionMinus1].unlocked)
                {
                    return joyRdirectionMinus1;
                }

                joyRdirectionPlus1 = FixJoyDirectionOverrun(joyRdirectionPlus1 + 1);
                joyRdirectionMinus1 = FixJoyDirectionOverrun(joyRdirectionMinus1 - 1);
            }
        }

        return joyRdirection;
    }

    /// <summary>
    /// Drops both trick messages and stops the score sound; the multiplier message stays.
    /// </summary>
    public void SetMessagesNull()
    {
        currentMessage = null;
        currentSubMessage = null;
        audioSourceScore.Stop();
    }

    /// <summary>
    /// Scores the running trick as points times combo count times multiplier, e.g. 200 x 2 x 3 =
    /// 1200. TrickTextAllTricksEnd resets the multiplier only after this product is taken. The
    /// variation bonus is computed on it and added on top. In domination nothing is added to score,
    /// and the total decides ramp ownership instead.
    /// </summary>
    private void TricksEndSuccess()
    {
        if (currentMessage != null && end == 0)
        {
            // add rotation for current trick
            int score = currentMessage.points * comboCount * multiplier;
            if (!isDomination) this.score.Value += score;
            TrickTextAllTricksEnd();

            int variationCount;
            int bonusScore = CalcVariationBonus(score, out variationCount);

            // The opponent gets base points, sub points, the new total and the bonus so its
            // display matches.
            if (gameSynchronizer.GetPlayerState(skater.photonView) == PlayerState.MultiplayerMine)
            {
                gameSynchronizer.SendTrickTextAllTricksEnd(currentMessage.points, currentSubMessage == null ? -1 : currentSubMessage.points, this.score.Value, true, variationCount, bonusScore);
            }

            if (bonusScore != 0)
            {
                if (!isDomination) this.score.Value += bonusScore;
                VariationBonusText(variationCount, bonusScore);
                score += bonusScore;
            }

            // No score effect in the tutorial. The effect is judged on the trick score including
            // the bonus.
            if (!isTutor)
                PlayScoreEffect(score);
			
            if (isDomination)
                CheckDomination(score);
            else
            {
                AudioSource.PlayClipAtPoint(audioClipScoreAdded, Vector3.zero);
                hud.ScoreChanged();
            }

            addGrindScore = false;
        }

        SetMessagesNull();
    }
	
    /// <summary>
    /// Ground physics step. It judges the landing after air or a finished grind, then handles ollie
    /// and push input, the landing animation, stance switching and braking.
    /// </summary>
    private void updateOnGround()
    {
        float currentVelocityDotRight = Vector3.Dot(skateboard.rigid.velocity.normalized, skateboard.transform.right);
        if (skateboard.inAirPrev || addGrindScore)
        {
            // A landing fails when the board is fast, its velocity is nearly perpendicular to its
            // right axis and timerGrinding is at least -0.5. It also fails when a trick is still
            // running more than 0.2 into its timer.
            if ((skateboard.currentSpeed > skateboard.crashSpeed
                    && Mathf.Abs(currentVelocityDotRight) < 0.25f
                    && skateboard.timerGrinding >= -0.5f)
                    || (skater.trick != 0 && skater.timerTrick > 0.2f))
            {
                skateboard.PlayDust();
                skater.doFaint(false);
                TrickTextAllTricksFailed();
                if (gameSynchronizer.GetPlayerState(skater.photonView) == PlayerState.MultiplayerMine)
                {
                    gameSynchronizer.SendTrickTextAllTricksFailed(true, currentSubMessage == null ? -1 : currentSubMessage.points, false);
                }
            }
            else
            {
                TricksEndSuccess();
            }

            SetMessagesNull();
        }

        if (skateboard.hasGroundContact())
        {
            if (skateboard.lastTouchedRamp != null)
            {
                skateboard.lastTouchedRamp = null;
            }
        }

        // On a ramp while not horizontal, a push or pending ollie is cancelled.
        bool isHalfParkSpeed = skateboard.rampUpCollide != 0 && !skateboard.horizontal;
        if (isHalfParkSpeed && skater.push != 0)
        {
            skater.doSkateStand(false);
        }
        if (isHalfParkSpeed && skater.ollie != 0)
        {
            skater.doSkateStand(false);
        }

        if (skateboard.hasGroundContact())
        {
            bool push = false, ollieUp = false, ollieDown = false;

            // Besides releasing button 3 there are two ways to ollie. With joypad.trickWithJoypad
            // false, a prepared ollie (ollie 1) fires when the right stick leaves centre. With it
            // true, pushing the stick up fires one once skateboard.timerOllie is above 0.5.
            bool ollieUpPrepare = !joypad.trickWithJoypad
                                    && skater.ollie == 1
                                    && !(joyRdirection == JoyDirection.Center);
            bool ollieDownPrepare = joypad.trickWithJoypad
                                    && skater.ollie == 0
                                    && (skateboard.timerOllie > 0.5f)
                                    && joyRdirection == JoyDirection.Up;

            if (joypad.ButtonPushEnd(3) || ollieUpPrepare || ollieDownPrepare)
            {
                // A tap shorter than 0.2 s, or the stick-up route, gives ollieUp. A longer hold
                // gives the other variant, passed to doOllie as false.
                ollieUp = joypad.buttonPressTime < 0.2f || ollieDownPrepare;
                ollieDown = !ollieUp;
                joypad.ButtonReset(3, false);
            }
            else
            {
                if (joypad.ButtonPush(3))
                    push = true;
            }

            // Holding button 3 off a ramp crouches with doOllieDown and keeps speed.
            if ((push && !isHalfParkSpeed))
            {
                skater.doOllieDown();
                skateboard.doKeepSpeed();
            }
            if (ollieUp || ollieDown)
            {
                // Going up a halfpipe, the ollie becomes a ramp ollie.
                if (skateboard.IsGoingUpHalfpipe())
                {
                    skater.doSkateStand(false);
                    skateboard.doOllieRampUp();
                    skateboard.PlayDust();
                }
                else
                {
                    skater.doOllieUp();
                    skateboard.doOllie(ollieUp);
                    skateboard.PlayDust();
                }
            }
            if (skater.ollie == 1 && !ollieUp && !ollieDown && !push)
            {
                skater.doSkateStand(false);
            }
        }

        // Landing animation after air or from ollie state 3. A hard landing shakes the camera and
        // plays the pain sound.
        if (skateboard.inAirPrev || (skater.ollie == 3 && !skateboard.inAirPrev))
        {
            bool hardLanding = skateboard.timerHardLanding > 0;

            skater.doOllieLand(hardLanding);

            if (hardLanding)
            {
                cameraMove.Shake(0.5f);
                skater.PlayPainSound();
            }
        }

        // switch stance
        if (skateboard.currentSpeed > 1 && skateboard.currentSpeedXZ > 1 && currentVelocityDotRight < -0.5f)
        {
            // Riding backwards flips stance for skater and board together. That means speed above
            // 1 with velocity more than half along the negative right axis.
            skater.SwitchGoofy();
            skateboard.SwitchGoofy();
        }

        float push_currentLen = joypad.joyL.magnitude;
        bool push_bigger_than_offset = push_currentLen > joypadPushOffsetL;

        float push_max_rot_diff = 45;

        bool push_rot_diff_is_max = false;
        // Pushing stops when the wanted heading is more than 45 degrees off the actual one above
        // half max speed. Beyond 90 degrees the board brakes.
        if (Mathf.Abs(skateboard.rot3dnow - skateboard.rot3d) > push_max_rot_diff && skateboard.currentSpeed > skateboard.maxSpeed * 0.5f)
        {
            push_rot_diff_is_max = true;
        }
        bool push_rot_diff_is_critical = false;
        if (Mathf.Abs(skateboard.rot3dnow - skateboard.rot3d) > push_max_rot_diff * 2 && skateboard.currentSpeed > skateboard.maxSpeed * 0.5f)
        {
            push_rot_diff_is_critical = true;
        }
        bool push_rot_greater_then_90 = false;
        // A lean above 10 also blocks pushing.
        if (Mathf.Abs(skateboard.leanover) > 10)
        {
            push_rot_greater_then_90 = true;
        }

        nextPush -= deltaTime;
        if (push_bigger_than_offset
            && skater.ollie == 0
            && skater.land == 0
            && !push_rot_diff_is_max
            && !push_rot_diff_is_critical
            && !push_rot_greater_then_90
            && skateboard.horizontal
            && skateboard.currentSpeed < skateboard.maxSpeed)
        {
            // A new push starts when the cooldown is over. The cooldown is 1 s near max speed and
            // 0.5 s otherwise, times timeScale.
            if (nextPush < 0 && skater.push == 0)
            {
                float skateboardPushFactor = GetSkateboardPushFactor(push_currentLen);

                nextPush = skateboard.NearMaxSpeed() ? 1 : 0.5f;
                nextPush *= Time.timeScale;

                skater.doSkatePush();

                skateboard.pushFactor = skateboardPushFactor;
                lastSkateboardPushFactor = skateboardPushFactor;
            }
            else if (skater.push > 0)
            {
                // While the push animation runs, pushing the stick further adds only the rise over
                // the first push factor. A push that started at 0.4 and reaches 0.7 applies 0.3.
                float skateboardPushFactor = GetSkateboardPushFactor(push_currentLen);

                float newSkateboardPushFactor = skateboardPushFactor - lastSkateboardPushFactor;

                if (newSkateboardPushFactor > 0)
                {
                    skateboard.pushFactor = newSkateboardPushFactor;

                    // The extra factor is scaled from the 0–1 range onto a strength of 1–1.5.
                    float pushFactor = GameEngineMath.ScaleValueWithSourceClamped(newSkateboardPushFactor, 0f, 1f, 1f, 1.5f);

                    // Adapt for slomo tutorial
                    if (isTutor)
                    {
                        float slomoFactor = GameEngineMath.ScaleValueInvertedWithSource(Time.timeScale, 0.5f, 1.0f, 2.0f, 1.0f);
                        pushFactor *= slomoFactor;
                    }

                    skateboard.doPush(pushFactor);
                }
            }
        }

        // A critical heading error brakes. Otherwise the board keeps a normal push while the
        // cooldown runs.
        if (push_rot_diff_is_critical)
        {
            skateboard.doBrake();
        }
        else
        {
            if (nextPush > 0)
            {
                skateboard.doPush(1);
            }
        }

        joyRdirectionSelectedTrick = JoyDirection.Center;
    }

    /// <summary>
    /// Scales stick length from the joypadPushOffsetL..joypadPushMaxL range onto 0.15..1. It then
    /// multiplies by a factor taken from Time.timeScale on the 0.5–1 range with end values 2 and 1.
    /// </summary>
    private float GetSkateboardPushFactor(float joyMagnitude)
    {
        float skateboardPushFactor = GameEngineMath.ScaleValueWithSourceClamped(joyMagnitude, joypadPushOffsetL, joypadPushMaxL, 0.15f, 1);

        // Adapt for slomo tutorial
        float slomoFactor = GameEngineMath.ScaleValueInvertedWithSource(Time.timeScale, 0.5f, 1.0f, 2.0f, 1.0f);
        float slomoCompensatedSkateboardPushFactor = skateboardPushFactor * slomoFactor;
        return slomoCompensatedSkateboardPushFactor;
    }

    /// <summary>
    /// Grind physics step. The skater falls when too slow, follows onto a connecting rail at a
    /// rail's end, and jumps off on input. Otherwise grind points build up.
    /// </summary>
    private void updateGrinding()
    {
        // Falls only if both the current and the stored earlier XZ speed are below grinding speed,
        // so one slow frame is not enough.
        if (skateboard.railCollide > 0
            && skateboard.currentSpeedXZ < skateboard.grindingSpeed
            && skateboard.lastSpeedsXZ[1] < skateboard.grindingSpeed)
        {
            skateboard.DetachRail(true);
            skater.doFaint(false);
            TrickTextAllTricksFailed();
            if (gameSynchronizer.GetPlayerState(skater.photonView) == PlayerState.MultiplayerMine)
            {
                gameSynchronizer.SendTrickTextAllTricksFailed(true, currentSubMessage == null ? -1 : currentSubMessage.points, false);
            }
            SetMessagesNull();
            return;
        }

        // Past the end of the attached rail, any other rail nearby in position and direction and
        // at the same height is attached; if several match, the last one wins. With none, the
        // board leaves the rail and the grind is judged on the next ground step.
        if (skateboard.railingStep > 1 && !skateboard.attachedRail.isOverRail(skateboard.transform.position))
        {
            bool noOtherRailsInReach = true;

            // search for other rails to attach at switch
            foreach (RailController rc in railControllers)
            {
                if (rc != skateboard.attachedRail && rc.isNearRail(skateboard.transform.position, skateboard.currentVelocity) && rc.isSameHeightAsRail(skateboard.transform.position))
                {
                    noOtherRailsInReach = false;
                    skateboard.AttachRail(rc);
                }
            }

            if (noOtherRailsInReach)
            {
                skateboard.DetachRail(false);
                addGrindScore = true;
            }
        }

        if (skateboard.railCollide > 0)
        {
            // Any right-stick direction or pressing button 3 jumps off the rail.
            if (joyRdirection != JoyDirection.Center || joypad.ButtonPush(3, false))
            {
                skateboard.DetachRail(true);
            }
        }

        if (skateboard.railCollide > 0)
        {
            // GrindTextUpdate creates currentMessage when needed, so its points are there to send.
            GrindTextUpdate();
            if (gameSynchronizer.GetPlayerState(skater.photonView) == PlayerState.MultiplayerMine)
            {
                gameSynchronizer.SendGrindTextUpdate(currentMessage.points);
            }
        }
    }
    
    public void SetOpponentScore(int score)
    {
        this.hud.SetOpponentScore (score);
    }

    /// <summary>
    /// Air physics step. It cancels the push cooldown, sets the stall pose, tries rails, fires a
    /// delayed ollie, reads the trick selection, and updates or ends the trick text.
    /// </summary>
    private void updateInAir()
    {
        nextPush = 0;

        Vector3 cv = skateboard.rigid.velocity;
        Vector3 r = skateboard.transform.right;
        cv.y = 0;
        r.y = 0;
        // Velocity and right axis are flattened to XZ before the dot product, so vertical motion
        // does not count.
        float currentVelocityDotRight = Vector3.Dot(cv.normalized, r.normalized);

        // stall edge?
        if (skateboard.currentSpeedXZ > 1
            && currentVelocityDotRight < 0.5f
            && skater.trick == 0)
        {
            skater.doSkateAir();
        }

        if (!skateboard.isGrinding && skater.trick == 0 && skateboard.currentSpeedXZ > skateboard.grindingSpeed)
        {
            foreach (RailController rc in railControllers)
            {
                // The last rail is skipped while timerGrinding is negative. Attaching first books
                // any running trick as a success.
                if ((skateboard.timerGrinding >= 0 || rc != skateboard.lastAttachedRail ) // don't attach to last rail if its too soon
                    && rc.isNearRail(skateboard.transform.position, skateboard.currentVelocity) 
                    && rc.isHigherThanRail(skateboard.transform.position))
                {
                    TricksEndSuccess();
                    skater.doSkateStand(false);
                    skateboard.AttachRail(rc);

                    return;
                }
            }
        }

        // An ollie prepared on the ground (ollie 1) fires in the air only while still rising,
        // horizontal and with timerGrinding not negative; otherwise the skater just stands.
        if (skater.ollie == 1 && skateboard.inAirPrev && skateboard.height > 0.3f)
        {
            if (skateboard.currentVelocity.y > 0.1f && skateboard.horizontal && skateboard.timerGrinding >= 0)
            {
                skater.doOllieUp();
                skateboard.doOllie(true);
                skateboard.PlayDust();

                PlayRecordableAudioClip(audioClipJump, Vector3.zero);
            }
            else
            {
                skater.doSkateStand(false);
            }
        }

        // The selection window restarts on each take-off.
        if (!skateboard.inAirPrev)
        {
            timerTrickSelect = 0;
        }

        TrickDefinition select = null;

        // A trick can be chosen inside the window once air time passes 0.1 s. Two-step
        // combinations are checked on the last two entries first, then the last direction alone.
        if (timerTrickSelect < TIMETOSELECTTRICK * Time.timeScale && skateboard.timerInAir > 0.1f && joyRsequence.Count > 0)
        {
            //special varstions for up and up left etc...
            if (joyRsequence.Count >= 2)
            {
                if (joyRsequence[joyRsequence.Count - 2] == JoyDirection.Up && joyRsequence[joyRsequence.Count - 1] == JoyDirection.UpLeft)
                {
                    select = pp.trickUpThenUpLeft;
                }
                else if (joyRsequence[joyRsequence.Count - 2] == JoyDirection.Up && joyRsequence[joyRsequence.Count - 1] == JoyDirection.UpRight)
                {
                    select = pp.trickUpThenUpRight;
                }
                else if (joyRsequence[joyRsequence.Count - 2] == JoyDirection.Down && joyRsequence[joyRsequence.Count - 1] == JoyDirection.DownLeft)
                {
                    select = pp.trickDownThenDownLeft;
                }
                else if (joyRsequence[joyRsequence.Count - 2] == JoyDirection.Down && joyRsequence[joyRsequence.Count - 1] == JoyDirection.DownRight)
                {
                    select = pp.trickDownThenDownRight;
                }
            }
            if (select == null)
            {
                if (joyRsequence[joyRsequence.Count - 1] == JoyDirection.Up)
                {
                    select = pp.trickUp;
                }
                else if (joyRsequence[joyRsequence.Count - 1] == JoyDirection.Down &&
                    (skateboard.height > 2 || skateboard.currentVelocity.y > 0.1f)) // otherwise down+left or down+right will work as well when in air shortly
                {
                    select = pp.trickDown;
                }
                else if (joyRsequence[joyRsequence.Count - 1] == JoyDirection.Left)
                {
                    select = pp.trickLeft;
                }
                else if (joyRsequence[joyRsequence.Count - 1] == JoyDirection.Right)
                {
                    select = pp.trickRight;
                }
                else if (joyRsequence[joyRsequence.Count - 1] == JoyDirection.UpLeft)
                {
                    select = pp.trickUpLeft;
                }
                else if (joyRsequence[joyRsequence.Count - 1] == JoyDirection.UpRight)
                {
                    select = pp.trickUpRight;
                }
                else if (joyRsequence[joyRsequence.Count - 1] == JoyDirection.DownLeft)
                {
                    select = pp.trickDownLeft;
                }
                else if (joyRsequence[joyRsequence.Count - 1] == JoyDirection.DownRight)
                {
                    select = pp.trickDownRight;
                }
            }
        }

        // Locked tricks are ignored. The chosen direction is kept for the joypad icons.
        if (select != null && select.unlocked)
        {
            skater.doTrick(select);
            joyRdirectionSelectedTrick = joyRsequence[joyRsequence.Count - 1];
        }

        PlayerState ps = gameSynchronizer.GetPlayerState(skater.photonView);
        // Once the window has closed, the trick is fixed. For the local network skater, take-off
        // and current rotation are sent, and the trick text grows every step.
        if (skater.trick != 0)
        {
            timerTrickSelect += deltaTime;

            if (timerTrickSelect > TIMETOSELECTTRICK * Time.timeScale)
            {
                if (ps == PlayerState.MultiplayerMine)
                {
                    gameSynchronizer.SendStartOpponentLog(skateboard.inAirStartRot3d, skateboard.rot3dnow); 
                    GameEngineSingleton<NetworkManager>.Instance.localPlayer.playerSkater.lastSentRotation = skateboard.rot3dnow;
                }
                TrickTextUpdate();
            }
        }
        else
        {
            // new trick
            if (joyRdirection == JoyDirection.Center)
            {
                // A centred stick with no trick but a used window means a single trick just ended.
                // The window resets and the end is sent once per new trick.
                // TrickTextSingleTrickEnd then folds the rotation into trickRotation.
                joyRdirectionSelectedTrick = JoyDirection.Center;
                if (timerTrickSelect > 0)
                {
                    timerTrickSelect = 0;
                    sendOpponentStartLog = true;

                    if (ps == PlayerState.MultiplayerMine)
                    {
                        if (sendOpponentStartLog)
                        {
                            if (skater.sendNewTrick)
                            {
                                gameSynchronizer.SendTrickTextSingleTrickEnd((int)skateboard.GetRotationSinceAirStart(), currentMessage == null ? -1 : currentMessage.points, currentSubMessage == null ? -1 : currentSubMessage.points);

                                sendOpponentStartLog = false;
                                skater.sendNewTrick = false;
                            }
                        }
                    }
                    TrickTextSingleTrickEnd();
                }
            }
        }

        // trick shall end late because combos must be possible, this will lead to end the trick earlier in full combo, but that's likely what you want when you wanna combo
        if (skater.trick != 0 && joyRdirection == JoyDirection.Center && skater.boardRotation == Vector3.zero)
        {
            // Both conditions are needed: stick at centre and the board's trick rotation back at
            // zero.
            skater.doTrickEnd();
        }
    }

    /// <summary>
    /// Called locally with defaults or with values from the opponent. A -1 keeps a message's
    /// points, and the sentinel rotation means reading the local board. The rounded rotation
    /// becomes both trickRotation and rotationUpdate, so later rotation text counts only turns
    /// beyond it.
    /// </summary>
    public void TrickTextSingleTrickEnd(int rotationSinceJump = -66666666, int messagePoints = -1, int submessagePoints = -1)
    {
        if (messagePoints != -1)
        {
            if (currentMessage != null)
            {
                currentMessage.SetPoints(messagePoints);
            }
        }
        if (submessagePoints != -1)
        {
            if (currentSubMessage != null)
            {
                currentSubMessage.SetPoints(submessagePoints);
            }
        }

        if (rotationSinceJump == -66666666)
        {
            rotationSinceJump = (int)skateboard.GetRotationSinceAirStart();
        }

        // 180 floor: +/-135 - 225 => *180 => 180
        int roundedRotation = ((rotationSinceJump + 45) / 180) * 180;
        // Integer division gives steps of 180 with a 45 bias: 130 gives 175/180 = 0, 140 gives
        // 185/180 = 1 so 180, and 320 gives 365/180 = 2 so 360.
        rotationUpdate = roundedRotation;
        trickRotation = roundedRotation;
        currentTrick = null;
        audioSourceScore.Stop();
    }

    /// <summary>
    /// The main message drops to 0 points and the sub message may take a remote value. An active
    /// multiplier is cancelled and set back to 1, and the variation list is cleared.
    /// </summary>
    public void TrickTextAllTricksFailed(int subPoints = -1)
    {
        if (currentMessage != null)
        {
            currentMessage.SetPoints(0);
        }
        if (subPoints != -1)
        {
            if (currentSubMessage != null)
            {
                currentSubMessage.SetPoints(subPoints);
            }
        }
        if (currentMultiplierMessage != null)
        {
            currentMultiplierMessage.timeToLiveLeft = 0f;
            currentMultiplierMessage = null;
            multiplier = 1;
        }

        trickSequence.Clear();
    }

    /// <summary>
    /// With a combo the headline reads COMBO. Points are computed locally (points x combo x
    /// multiplier) unless a remote value is passed, and the multiplier is then cleared.
    /// </summary>
    public void TrickTextAllTricksEnd(int points = Message.kNoPoints, int subPoints = -1)
    {
        if (currentMessage != null)
        {
            if (comboCount > 1)
            {
                currentMessage.SetText("COMBO");
                if (points == Message.kNoPoints)
                {
                    currentMessage.SetPoints(currentMessage.points * comboCount * multiplier);
                }
                else
                {
                    currentMessage.SetPoints(points);
                }
            }
            else
            {
                if (points == Message.kNoPoints)
                {
                    currentMessage.SetPoints(currentMessage.points * multiplier);
                }
                else
                {
                    currentMessage.SetPoints(points);
                }
            }
        }
        if (subPoints != -1)
        {
            if (currentSubMessage != null)
            {
                currentSubMessage.SetPoints(subPoints);
            }
        }

        ResetMultiplier();
    }

    /// <summary>
    /// Scores below half of trickDefinitions[1].pointsPerSecond get no effect. A new best gets the
    /// louder effect and a 1.5 shake. From the third call on, a score above the average (total over
    /// count) gets a quieter one; a total of 3000 after 3 scores makes the average 1000.
    /// </summary>
    private void PlayScoreEffect(int scoreTrick)
    {
        scoreAddedCount++;
        if (scoreTrick < pp.trickDefinitions[1].pointsPerSecond * 0.5f)
        {
            return;
        }

        if (scoreTrick > highestScoreTrick)
        {
            highestScoreTrick = scoreTrick;
            PlayRecordableAudioClip(audioClipScoreEffect2, Vector3.zero, 1f);
            cameraMove.Shake(1.5f);
        }
        else if (scoreAddedCount >= 3)
        {
            int lastScore = score.Value / scoreAddedCount;
            if (scoreTrick > lastScore)
            {
                PlayRecordableAudioClip(audioClipScoreEffect2, Vector3.zero, 0.5f);
                cameraMove.Shake(0.75f);
            }
        }
    }

    /// <summary>
    /// In a combo, the same trick twice in a row is recorded once. Otherwise each trick is added.
    /// </summary>
    public void AddTrickToVariationList(TrickDefinition trickDef, bool isCombo)
    {
        if (isCombo && trickSequence.Count > 0)
        {
            int lastTrick = trickSequence[trickSequence.Count - 1];
            if (trickDef.trickNo == lastTrick)
            {
                return;
            }
        }

        trickSequence.Add(trickDef.trickNo);
    }

    /// <summary>
    /// Fewer than two tricks earn nothing. Any repeated trick cancels the bonus: the list shrinks
    /// to its last entry and 0 is returned. Otherwise the factor is 0.1 plus 0.05 per trick, so
    /// three different tricks give 0.25, a score of 400 earns 100 and bonusCount is 2.
    /// </summary>
    public int CalcVariationBonus(int score, out int bonusCount)
    {
        bonusCount = 0;

        if (trickSequence.Count < 2)
        {
            return 0;
        }

        for (int index = 0; index < trickSequence.Count; index++)
        {
            int checkTrick = trickSequence[index];

            for (int searchIndex = index + 1; searchIndex < trickSequence.Count; searchIndex++)
            {
                if (trickSequence[searchIndex] == checkTrick)
                {
                    int lastTrick = trickSequence[trickSequence.Count - 1];
                    trickSequence.Clear();
                    trickSequence.Add(lastTrick);

                    return 0;
                }
            }
        }

        float bonusFactor = 0.1f + trickSequence.Count * 0.05f;

        bonusCount = trickSequence.Count - 1;
        return (int)(score * bonusFactor);
    }

    /// <summary>
    /// Acts only while a multiplier message is shown. Hiding it and setting multiplier back to 1 go
    /// together.
    /// </summary>
    public void ResetMultiplier()
    {
        if (currentMultiplierMessage != null)
        {
            currentMultiplierMessage.SetText(string.Empty);
            currentMultiplierMessage.timeToLiveLeft = 0f;
            currentMultiplierMessage = null;
            multiplier = 1;
        }
    }

    /// <summary>
    /// Tells every multiplier whether the local player's own turn is shown and lets it update its
    /// state.
    /// </summary>
    public void ApplyTurnToMultipliers(bool showSelf)
    {
        for (int i = 0; i < multipliers.Count; i++)
        {
            Multiplier mp = multipliers[i];
            mp.showSelf = showSelf;
            mp.UpdateState();
        }
    }


    /// <summary>
    /// Clears trick, messages, counters and multiplier when the turn passes, re-arms the trick-end
    /// message and stops mirroring opponent text.
    /// </summary>
    public void ResetForChangeTurn()
    {
        currentTrick = null;
        SetMessagesNull();
        ResetTrickCounters();

        showOpponentMessages = false;
        sendOpponentStartLog = true;

        ResetMultiplier();

        hud.ShowTurn();
    }

    /// <summary>
    /// Base values for a new trick message: multiplier 1, combo 1, no rotation and no grind time.
    /// </summary>
    public void ResetTrickCounters()
    {
        trickPointsMultiplier = 1;
        comboCount = 1;
        rotationUpdate = 0;
        trickRotation = 0;
        railDuration = 0;
    }

    /// <summary>
    /// Grind points grow at twice pointsPerSecond of trickDefinitions[0]. After 0.75 s the rate is
    /// scaled by a factor computed over 0.75–1.215 s between 1 and 0.215. A points value passed in,
    /// such as one from the opponent, replaces this.
    /// </summary>
    public void GrindTextUpdate(int points = Message.kNoPoints)
    {
        TrickDefinition td = pp.trickDefinitions[0];
        currentTrick = td;
        if (points == Message.kNoPoints)
        {
            if (currentMessage == null)
            {
                railDuration = 0;
            }
            else
            {
                railDuration += deltaTime;
            }

            points = currentMessage != null ? currentMessage.points : 0;

            float factor = 1;
            if (railDuration > 0.75f)
            {
                factor = GameEngineMath.ScaleValueInvertedWithSourceClamped(railDuration, 0.75f, 0.75f + 0.465f, 1f, 0.215f);
            }

            points += (int)(td.pointsPerSecond * 2 * deltaTime * factor);
        }

        // A new grind message resets the counters, plays the select sound and starts the score
        // sound if it is idle.
        if (currentMessage == null)
        {
            ResetTrickCounters();

            currentMessage = messages.NewMessage(currentMultiplierMessage != null ? 1 : 0, td.trickName.ToUpper(), points);
            PlayRecordableAudioClip(audioClipTrickSelected, Vector3.zero, 1f);
            AddTrickToVariationList(td, false);

            if (!audioSourceScore.isPlaying)
            {
                audioSourceScore.Play();
            }
        }
        else
        {
            currentMessage.SetText(td.trickName.ToUpper());
            currentMessage.SetPoints(points);
        }
    }

    /// <summary>
    /// Adds the bonus to the main message and shows it as a sub line after the combo entries.
    /// </summary>
    public void VariationBonusText(int bonusCount, int points)
    {
        if (currentMessage != null)
        {
            currentMessage.AddPoints(points);
            messages.NewSubMessage(currentMessage, comboCount + 1, "TRICK VARIATION BONUS ", points);
        }
    }

    public int GetActiveMessagePoints()
    {
        Message activeMessage = currentSubMessage != null ? currentSubMessage : currentMessage;
        if (activeMessage != null)
        {
            return activeMessage.points;
        }
        // kNoPoints tells the caller there is no active message.
        return Message.kNoPoints;
    }

    /// <summary>
    /// Writes to the sub message when there is one, else to the main message, as
    /// GetActiveMessagePoints reads.
    /// </summary>
    public void SetActiveMessagePoints(int points)
    {
        Message activeMessage = currentSubMessage != null ? currentSubMessage : currentMessage;
        if (activeMessage != null)
        {
            activeMessage.SetPoints(points);
        }
    }

    /// <summary>
    /// Builds trick text for the local skater, or for the opponent while showOpponentMessages is
    /// set. Each new half turn past rotationUpdate raises trickPointsMultiplier by 0.5 and puts the
    /// turn count before the name; a 190-degree spin rounds to 180. Points per step are
    /// pointsPerSecond x deltaTime x that multiplier.
    /// </summary>
    public void TrickTextUpdate()
    {
        if (currentMessage == null)
        {
            ResetTrickCounters();
        }

        TrickDefinition td = showOpponentMessages ? GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.playerSkater.skater.trickDef : skater.trickDef;
        Skateboard theSkateboard = showOpponentMessages ? GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.playerSkater.skateboard : skateboard;

        float rot3d = theSkateboard.GetRotationSinceAirStart();
        // Float form of the rounding in TrickTextSingleTrickEnd, truncated toward zero by the
        // cast.
        int roundedRotation = ((int)((rot3d + 45f) / 180f)) * 180;

        // only show rotation when it's greater then 0
        string rotationDifferenceText = string.Empty;
        if (roundedRotation > trickRotation)
            rotationDifferenceText = Mathf.Abs(roundedRotation - trickRotation).ToString() + "  ";

        rotationDifferenceText += td.trickName.ToUpper();

        int points = (int)(td.pointsPerSecond * deltaTime * trickPointsMultiplier);

        // Rotation counts only for a trick that does not ignore rotation. In a combo the new text
        // goes to the sub message.
        if (roundedRotation > rotationUpdate && currentTrick != null && !currentTrick.ignoreRotationForScore)
        {
            Message activeMessage = currentSubMessage != null ? currentSubMessage : currentMessage;
            if (activeMessage != null)
            {
                trickPointsMultiplier += 0.5f;
                activeMessage.SetText(rotationDifferenceText);
            }

            rotationUpdate = roundedRotation;
        }

        // The first trick opens a message, and the same trick keeps adding points. A different
        // trick either opens a fresh message when the previous one restricts combos, or extends
        // the combo.
        if (currentMessage == null)
        {
            currentTrick = td;
            currentMessage = messages.NewMessage(currentMultiplierMessage != null ? 1 : 0, rotationDifferenceText, points);
            PlayRecordableAudioClip(audioClipTrickSelected, Vector3.zero, 1f);
            AddTrickToVariationList(td, false);

			// make sure pitch is reset
			audioSourceScore.pitch = 1f;
            audioSourceScore.Play();
        }
        else if (td == currentTrick)
        {
            currentMessage.AddPoints(points);
            if (currentSubMessage != null)
                currentSubMessage.AddPoints(points);
        }
        else
        {
            if (currentTrick != null && currentTrick.restrictCombo)
            {
                currentTrick = td;
                currentMessage = messages.NewMessage(currentMultiplierMessage != null ? 1 : 0, rotationDifferenceText, points);
                PlayRecordableAudioClip(audioClipTrickSelected, Vector3.zero, 1f);
                AddTrickToVariationList(td, false);

                // make sure pitch is reset
                audioSourceScore.pitch = 1f;
                audioSourceScore.Play();
            }
            else
            {
                currentTrick = td;
                comboCount++;

                // ascending pitch for a chain of combos
                if (comboCount > 1)
                {
                    // Combo sound pitch rises 0.1 per step, so combo 3 gives 1.3.
                    audioSourceMisc.pitch = 1 + comboCount * 0.1f;
                }

                if (comboCount == 2)
                {
                    // On the second trick, the first one is copied into a sub line before the
                    // headline turns into COMBO.
                    messages.NewSubMessage(currentMessage, 1, currentMessage.text, currentMessage.points);
                }

                currentMessage.SetText("COMBO  " + comboCount.ToString() + " x");
                currentMessage.AddPoints(points);
                currentSubMessage = messages.NewSubMessage(currentMessage, comboCount, rotationDifferenceText, points);
                PlayRecordableAudioClip(audioClipTrickSelected, Vector3.zero, 1f);
                AddTrickToVariationList(td, true);
                if (!audioSourceScore.isPlaying)
                {
                    audioSourceScore.Play();
                }
            }
        }
    }

    /// <summary>
    /// Random pitch between 0.875 and 1.15 per push. This also replaces any combo pitch on the
    /// shared source.
    /// </summary>
    public void PlayPushSound(AudioClip clipPush)
    {
        audioSourceMisc.volume = 0.825f;
        audioSourceMisc.pitch = UnityEngine.Random.Range(0.875f, 1.15f);
        audioSourceMisc.PlayOneShot(clipPush);
    }

    /// <summary>
    /// Stops while the game is not running, is paused, is spectating or has the timer off.
    /// Multiplayer time comes from real time: gameTime 90, a round started 30 s ago and offset 0
    /// give 60. Single player subtracts deltaTime. The local network skater sends each whole second
    /// once.
    /// </summary>
    private void updateTime()
    {
        if (!isGameRunning || IsPause() || skater.isWatching || !timerActive)
            return;

        if (GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer())
        {
            if (GameEngineSingleton<NetworkManager>.Instance.localPlayer.hasTurn)
            {
                time = gameTime - ((Time.realtimeSinceStartup - roundStartTime) + roundStartTimeOffset);
            }
        }
        else
        {
            time -= deltaTime;
        }

        if (time < 0)
        {
            time = 0;
        }

        if ((int)time < lastSentTime)
        {
            if (gameSynchronizer.GetPlayerState(skater.photonView) == PlayerState.MultiplayerMine)
            {
                gameSynchronizer.SendPlayTime((int)time);
                lastSentTime = (int)time;
            }
        }
    }

    private void updateJoypad()
    {
        // Taunt is usable only when not paused and after the intro.
        hud.buttonTaunt.interactable = !global.isPaused && intro < 0;

        // Ignored controls hide the joypad, except in the tutorial after start. They also clear
        // both sticks and buttons 1 to 3.
        if (ignoreControls)
        {
            joypad.showControls = false;
            if (isTutor)
            {
                joypad.showControls = start > 0;
            }

            joypad.joyL = Vector2.zero;
            joypad.joyR = Vector2.zero;

            joypad.ButtonReset(1, false);
            joypad.ButtonReset(2, false);
            joypad.ButtonReset(3, false);
        }
        else
        {
            joypad.showControls = true;
        }

        if (GameEngineSingleton<GameEngineDebug>.Instance.presentationMode)
        {
            joypad.showControls = false;
        }

        if (isTutor)
        {
            hud.buttonPause.interactable = !tutorVisible;
            hud.buttonTaunt.interactable = false;
        }

        // The on-screen ollie button shows only on touch without a controller. It also needs the
        // board on the ground, the button not held, the right stick centred and no ollie in
        // progress.
        if (joypad.hasTouch && !GameEngineSingleton<GameEngineInput>.Instance.IsControllerConnected())
            joypad.showButton3 = skateboard.timerInAir < 0.1f && !joypad.ButtonPush(3, false) && joyRdirection == JoyDirection.Center && skater.ollie == 0;
        else
            joypad.showButton3 = false;

        // Same Up/Down detection as in SelectNextTrickIfNoTrickSelected, used here to switch icons
        // to the two-step tricks.
        bool firstUp = false;
        bool firstDown = false;

        if (joyRsequence.Count == 1)
        {
            firstUp = joyRsequence[joyRsequence.Count - 1] == JoyDirection.Up;
            firstDown = joyRsequence[joyRsequence.Count - 1] == JoyDirection.Down;
        }
        else
        {
            if (joyRsequence.Count >= 2)
            {
                firstUp = joyRsequence[joyRsequence.Count - 2] == JoyDirection.Up || joyRsequence[joyRsequence.Count - 1] == JoyDirection.Up;
                firstDown = joyRsequence[joyRsequence.Count - 2] == JoyDirection.Down || joyRsequence[joyRsequence.Count - 1] == JoyDirection.Down;
            }
        }

        SetJoypadImage(joypad.imageUp, pp.trickUp, pp.trickUp, JoyDirection.Up, firstUp, firstDown);
        SetJoypadImage(joypad.imageUpRight, pp.trickUpRight, pp.trickUpThenUpRight, JoyDirection.UpRight, firstUp, firstDown);
        SetJoypadImage(joypad.imageRight, pp.trickRight, pp.trickRight, JoyDirection.Right, firstUp, firstDown);
        SetJoypadImage(joypad.imageDownRight, pp.trickDownRight, pp.trickDownThenDownRight, JoyDirection.DownRight, firstUp, firstDown);
        SetJoypadImage(joypad.imageDown, pp.trickDown, pp.trickDown, JoyDirection.Down, firstUp, firstDown);
        SetJoypadImage(joypad.imageDownLeft, pp.trickDownLeft, pp.trickDownThenDownLeft, JoyDirection.DownLeft, firstUp, firstDown);
        SetJoypadImage(joypad.imageLeft, pp.trickLeft, pp.trickLeft, JoyDirection.Left, firstUp, firstDown);
        SetJoypadImage(joypad.imageUpLeft, pp.trickUpLeft, pp.trickUpThenUpLeft, JoyDirection.UpLeft, firstUp, firstDown);

        // autoplay
        if (pp.autoPlay)
        {
            // Autoplay drives the sticks in single player, or in multiplayer during the local
            // player's own turn while time is left.
            bool isMP = GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer();
            if (!isMP || (isMP && GameEngineSingleton<NetworkManager>.Instance.localPlayer.hasTurn && time > 0))
            {
                // left joystick
                autoPlayTimerL -= deltaTime;
                if (autoPlayTimerL < 0)
                {
                    // A new random left-stick vector every second.
                    autoPlayL = new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
                    autoPlayTimerL = 1;
                }
                joypad.joyL = autoPlayL;

                // right joystick
                autoPlayTimerR -= deltaTime;
                if (autoPlayTimerR < 0)
                {
                    autoPlayR = Vector2.zero;

                    // Twelve outcomes: 0 to 3 press the ollie button, 4 to 7 point the right stick
                    // up, right, down or left, and 8 to 11 leave it centred. A new choice comes
                    // every 0.5 to 0.7 s.
                    int trick = UnityEngine.Random.Range(0, 12);
                    if (trick <= 3)
                        joypad.button3 = 1;
                    else if (trick == 4)
                        autoPlayR = new Vector2(0, 1);
                    else if (trick == 5)
                        autoPlayR = new Vector2(1, 0);
                    else if (trick == 6)
                        autoPlayR = new Vector2(0, -1);
                    else if (trick == 7)
                        autoPlayR = new Vector2(-1, 0);

                    autoPlayTimerR = UnityEngine.Random.Range(0.5f, 0.7f);
                }
                joypad.joyR = autoPlayR;
            }
        }
    }

    /// <summary>
    /// Fades each direction icon toward white or clear by 30 percent per 60 Hz frame. An icon goes
    /// clear when another direction's trick was already chosen or its trick is locked. After a
    /// first Up or Down, left, right and the opposite half also go clear, and the two-step trick's
    /// icon and unlock state are used.
    /// </summary>
    void SetJoypadImage(Image image, TrickDefinition trick, TrickDefinition trickAdvanced, JoyDirection imagePosition, bool firstUp, bool firstDown)
    {
        bool disableSymbol = false;
        if (timerTrickSelect > TIMETOSELECTTRICK && joyRdirectionSelectedTrick != imagePosition)
        {
            disableSymbol = true;
        }

        bool up_or_down = firstUp || firstDown;

        if (!up_or_down)
        {
            if (!trick.unlocked)
            {
                disableSymbol = true;
            }

            image.color = Color.Lerp(image.color, disableSymbol ? Color.clear : Color.white, 0.3f * deltaTimeFactor);
            image.sprite = trick.joypadIcon;
            return;
        }
        else
        {
            if (imagePosition == JoyDirection.Left || imagePosition == JoyDirection.Right)
            {
                disableSymbol = true;
            }
            
            if (firstUp)
            {
                if (imagePosition == JoyDirection.Down || imagePosition == JoyDirection.DownLeft || imagePosition == JoyDirection.DownRight)
                {
                    disableSymbol = true;
                }
            }

            if (firstDown)
            {
                if (imagePosition == JoyDirection.Up || imagePosition == JoyDirection.UpLeft || imagePosition == JoyDirection.UpRight)
                {
                    disableSymbol = true;
                }
            }

            if (!trickAdvanced.unlocked)
            {
                disableSymbol = true;
            }

            image.color = Color.Lerp(image.color, disableSymbol ? Color.clear : Color.white, 0.3f * deltaTimeFactor);
            image.sprite = trickAdvanced.joypadIcon;
        }
    }

    /// <summary>
    /// A step machine on endRun and timer. Step 1 comes on time out with the horn, step 2 a second
    /// later (final score or summary), and step 3 once both players have finished. The winner is
    /// set at 3, music starts at 4 and glitter at 5, and at 6 the winner cheer-jumps for 2 s.
    /// </summary>
    private void endPeriodAndGame()
    {
        if (time <= 0 && end == 0)
        {
            time = 0;
            end = 1;
            endRun = 1;
            timer = 0;

            PlayRecordableAudioClip(audioClipHorn, Vector3.zero, 1f);

            timer = 0;
            timerSound = 0;
        }

		// The opponent's horn plays once when the HUD shows the opponent's turn with no time left.
		if (GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer())
			if(!opponentHornPlayed && hud.isOpponentTurn && hud.opponentTime <= 0)
				{
					PlayRecordableAudioClip(audioClipHorn, Vector3.zero, 1f);
					opponentHornPlayed = true;
				}
            
        if (endRun == 1 && timer > 1f)
        {
            endRun++;
            timer = 0;
            ResetMultiplier();

            // Final score and turn change are sent only while the synchronizer reports a running
            // match. Single player shows the summary instead.
            if (GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer())
            {
                if (gameSynchronizer.isMatchRunning)
                {
                    gameSynchronizer.SendFinalScore(score.Value);
                    gameSynchronizer.RequestTurnChange();
                }
            }
            else
            {
                hud.ShowPauseRecordCameraButtons(false);
                hud.ShowSummary();
            }

            if (!isTutor)
            {
                GameEngineSingleton<Items>.Instance.AccountForReward(RewardConditionType.GamesPlayed, null);
            }
        }
        else if (endRun >= 2)
        {
            // In single player step 2 moves straight to 3. Because the following checks are
            // separate ifs, the winner step runs in the same frame. Multiplayer waits until the
            // local player has finished and the opponent has finished or left.
            if (endRun == 2)
            {
                if (GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer())
                {
                    if (!GameEngineSingleton<NetworkManager>.Instance.localPlayer.hasFinished)
                    {
                        return;
                    }

                    if (!GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.hasFinished && !GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.leftGame)
                    {
                        return;
                    }

                    endRun++;
                    timer = 0;
                }
                else
                {
                    endRun++;
                }
            }

            if (endRun == 3)
            {
                ActivateCameraSetting(2);

                if (GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer())
                {
                    int ownScore = GameEngineSingleton<NetworkManager>.Instance.localPlayer.score.Value;
                    int opponentScore = GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.score.Value;

                    Stick looser = null;

                    // The match result from the profile wins over a score compare, and a draw
                    // leaves neither winner nor loser. Without a result, a tie counts as a local
                    // win.
                    if (pp.multiplayerResult != null)
                    {
                        if (pp.multiplayerResult.win)
                        {
                            winner = skater;
                            looser = opponentPlayerSkater.skater;
                        }
                        else
                        {
                            if (pp.multiplayerResult.draw)
                                winner = null;
                            else
                            {
                                winner = opponentPlayerSkater.skater;
                                looser = skater;
                            }
                        }
                    }
                    else
                    {
                        winner = ownScore >= opponentScore ? skater : opponentPlayerSkater.skater;
                        looser = ownScore < opponentScore ? skater : opponentPlayerSkater.skater;
                    }

                    // The opponent is set standing in regular stance for the podium.
                    opponentPlayerSkater.skater.animationState = Stick.AnimationState.Unknown;
                    opponentPlayerSkater.skater.doStand();
                    if (opponentPlayerSkater.skateboard != null)
                        opponentPlayerSkater.skateboard.DisableTrails();

                    if (opponentPlayerSkater.skater.goofy)
                    {
                        opponentPlayerSkater.skater.SwitchGoofy();
                        opponentPlayerSkater.skateboard.SwitchGoofy();
                    }

                    if (looser != null)
                    {
                        looser.isSad = true;
                    }

                    if (winner == skater)
                    {
                        textWinner.gameObject.SetActive(true);
                        // The result text sits 0.1 below the local start, and the trophy is
                        // attached to the winner's right hand in a fixed pose.
                        textWinner.position = localPlayerSkater.startPosition.position - new Vector3(0, 0.1f, 0);

                        pokal.gameObject.SetActive(true);
                        pokal.parent = localPlayerSkater.skater.animatedCharacter.transformRightHand;
                        pokal.localPosition = new Vector3(0.0472f, 0.2476f, -0.153f);
                        pokal.localRotation = Quaternion.Euler(-45.053f, -28.36f, 97.658f);
                    }
                    else if (winner == opponentPlayerSkater.skater)
                    {
                        textYouLost.gameObject.SetActive(true);
                        textYouLost.position = localPlayerSkater.startPosition.position - new Vector3(0, 0.1f, 0);

                        pokal.gameObject.SetActive(true);
                        pokal.parent = opponentPlayerSkater.skater.animatedCharacter.transformRightHand;
                        pokal.localPosition = new Vector3(0.0472f, 0.2476f, -0.153f);
                        pokal.localRotation = Quaternion.Euler(-45.053f, -28.36f, 97.658f);
                    }
                    else
                    {
                        textDraw.gameObject.SetActive(true);
                        textDraw.position = localPlayerSkater.startPosition.position - new Vector3(0, 0.1f, 0);
                    }

                    GameEngineSingleton<GameEngineGameCenter>.Instance.SubmitScore(ownScore, 0);
                }
                else
                {
                    // Single player always counts the local skater as winner.
                    winner = this.skater;
                }

                // The local skater stops skating and stands in regular stance, whatever the
                // result.
                if (localPlayerSkater.skater.isSkating || localPlayerSkater.skater.isPhysics())
                {
                    localPlayerSkater.skater.Reset(false);
                    localPlayerSkater.skater.doStand();

                    if (localPlayerSkater.skateboard != null)
                        localPlayerSkater.skateboard.DisableTrails();
                }

                if (localPlayerSkater.skater.goofy)
                {
                    localPlayerSkater.skater.SwitchGoofy();
                    localPlayerSkater.skateboard.SwitchGoofy();
                }

                endRun++;
                timer = 0;
            }

            // start sound
            if (endRun == 4 && timer > 0.5f)
            {
                // A local winner gets dance music instead of background music; otherwise music
                // drops to summary volume.
                if (winner != null && winner == skater)
                {
                    GameEngineSingleton<GameEngineAudio>.Instance.StopBackgroundMusic();
                    audioSourceDance.volume = 1.0f;
                    audioSourceDance.Play();
                }
                else
                {
                    GameEngineSingleton<GameEngineAudio>.Instance.SetBackGroundMusicVolume(Defs.kBackgroundSummaryVolume);
                }
                
                endRun++;
                timer = 0;
            }

            // One second later, a local winner gets glitter, a strong shake and crowd sounds. In
            // other cases the step only advances.
            if (endRun == 5 && timer > 1f)
            {
                if (winner != null && winner == skater)
                {
                    glitter.transform.position = winner.transform.position;
                    glitter.Play();
                    cameraMove.Shake(3);

                    PlayRecordableAudioClip(audioClipGlitterGun, Vector3.zero);
                    PlayRecordableAudioClip(audioClipCrowdGoal, Vector3.zero);

                }
                endRun++;
                timer = 0;
            }

            // Final step: any winner, local or opponent, cheer-jumps while timer is under 2 s.
            if (endRun == 6)
            {
                if (winner != null && timer < 2f)
                    winner.doCheerJump();
            }
        }
    }

    /// <summary>
    /// Sets run length: kBattleTime by default, 120 s in free ride and 5 s in autoplay. It picks
    /// the start positions whose index matches the level's, or index 0 without a level;
    /// secondPlayer marks player 2's position.
    /// </summary>
    private void prepareRun()
    {
        joypad.Reset();

        time = Defs.kBattleTime;
        if (isFastGame)
            time = 120;
        if (pp.autoPlay)
            time = 5;
        gameTime = time;

        StartPosition[] startPositions = FindObjectsOfType<StartPosition>();
        foreach (var pos in startPositions)
        {
            if ((pp.selectedLevelDefinition == null && pos.startPositionIndex == 0) ||
                (pp.selectedLevelDefinition != null && pos.startPositionIndex == pp.selectedLevelDefinition.levelStartPositionIndex))
            {
                if (pos.secondPlayer)
                    startPositionPlayer2 = pos;
                else
                    startPositionPlayer1 = pos;
            }
        }

        mainCamera.transform.position = startPositionPlayer1.position;

        audioSourceDance.Stop();
    }

    void OnApplicationQuit()
    {
    }


    /// <summary>
    /// Collected returns the new multiplier. Only a local pickup changes multiplier and sends its
    /// index. The multiplier HUD line is reused if already shown.
    /// </summary>
    public void ActivateMultiplier(int index, bool byOpponent = false)
    {
        AudioSource.PlayClipAtPoint(audioClipScoreEffect1, Vector3.zero);

        Multiplier mp = multipliers[index];
        int newMultiplier = mp.Collected(!byOpponent);

        if (!byOpponent)
        {
            multiplier = newMultiplier;

            if (GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer())
            {
                gameSynchronizer.SendMultiplier(mp.index);
            }
        }

        string text = "NEXT TRICK   x" + newMultiplier;

        if (currentMultiplierMessage != null)
        {
            currentMultiplierMessage.SetText(text);
        }
        else
        {
            // kNoPoints: the message shows no number.
            currentMultiplierMessage = messages.NewMultiplierMessage(text, Message.kNoPoints);
        }
    }

    public void ActivateMultiplier(Multiplier mp, bool byOpponent = false)
    {
        ActivateMultiplier(mp.index, byOpponent);
    }

    /// <summary>
    /// Only positive ramp scores count. The local player takes a ramp it does not own by beating
    /// the opponent's best there, gaining one point, and an owning opponent loses one. The ramp's
    /// local best only rises, and the result is sent. lastTouchedRamp is cleared unless the ramp or
    /// its data was missing.
    /// </summary>
    private void CheckDomination(int rampScore)
    {
        if (rampScore > 0)
        {
            GameObject ramp = skateboard.lastTouchedRamp;
            if (ramp == null)
                return;

            DominationData dd = ramp.GetComponent<DominationData>();
            if (dd == null)
                return;

            bool takenOver = false;
            if (!dd.isLocalOwner && rampScore > dd.rampScoreOpponent)
            {
                dd.isLocalOwner = true;

                score.Value++;

                GameEngineSingleton<GameEngineAudio>.Instance.PlayOneShot(audioClipRampTakeover);

                if (GameEngineSingleton<NetworkManager>.Instance.localPlayer != null)
                {
                    // set player score also for summary animation
                    GameEngineSingleton<NetworkManager>.Instance.localPlayer.score.Value = score.Value;
                }

                if (dd.isOpponentOwner)
                {
                    if (GameEngineSingleton<NetworkManager>.Instance.opponentPlayer != null)
                    {
                        GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.score.Value--;
                        SetOpponentScore(GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.score.Value);
                    }

                    dd.isOpponentOwner = false;
                }

                takenOver = true;
                ramp.GetComponent<MeshRenderer>().sharedMaterial = dominationMaterial;
            }

            if (rampScore > dd.rampScore)
            {
                dd.rampScore = rampScore;
            }

            if (gameSynchronizer.GetPlayerState(skater.photonView) == PlayerState.MultiplayerMine)
            {
                gameSynchronizer.SendDomination(ramp.name, dd.rampScore, takenOver);
            }

        }

        skateboard.lastTouchedRamp = null;
    }

    /// <summary>
    /// Mirror of CheckDomination for a message from the opponent. A takeover gives the opponent a
    /// point, takes one from the local player if it owned the ramp, and tints the ramp. The
    /// opponent's best on the ramp only rises.
    /// </summary>
    public void DominationByOpponent(string rampName, int rampScoreOpponent, bool takeOver)
    {
        GameObject ramp = GameObject.Find(rampName);
        if (ramp == null)
            return;

        DominationData dd = ramp.GetComponent<DominationData>();
        if (dd == null)
            return;

        if (takeOver)
        {
            dd.isOpponentOwner = true;
            GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.score.Value++;
            GameEngineSingleton<GameEngineAudio>.Instance.PlayOneShot(audioClipRampTakeover);

            if (dd.isLocalOwner)
            {
                score.Value--;
                GameEngineSingleton<NetworkManager>.Instance.localPlayer.score.Value = score.Value;
                dd.isLocalOwner = false;
            }

            SetOpponentScore(GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.score.Value);
            ramp.GetComponent<MeshRenderer>().sharedMaterial = dominationMaterialOpponent;
        }

        if (rampScoreOpponent > dd.rampScoreOpponent)
        {
            dd.rampScoreOpponent = rampScoreOpponent;
        }
    }

    /// <summary>
    /// Stops the grind, air and ride loops. Dance, misc and score sources keep playing.
    /// </summary>
    public void StopAllSounds()
    {
        audioSourceGrind.Stop();
        audioSourceAir.Stop();
        audioSourceRide.Stop();
    }

    /// <summary>
    /// Step objects Step1 to Step6, stored by number; index 0 stays unused.
    /// </summary>
    GameObject[] tutorStepsGO = new GameObject[7];
    GameObject finger;
    GameObject tutor;

    /// <summary>
    /// The first call moves to step 1 and shows only its object. Every call resets tutorial flags,
    /// timers, score and time scale, and takes the start position whose index equals the step. If
    /// the board already exists, it respawns there.
    /// </summary>
    private void prepareTutor()
    {
        if (tutorStep == 0)
        {
            tutorStep = tutorStep + 1;
            AdjustSigns();

            // GameObject.Find only finds active objects, so this lookup runs once, on the first
            // call, before any step is hidden.
            for (int i = 1; i <= tutorSteps; i++)
            {
                tutorStepsGO[i] = GameObject.Find("Step" + i);                
                bool isActive = (i == tutorStep);
                tutorStepsGO[i].SetActive(isActive);
            }
        }

        finger = GameObject.Find("TutorFinger");
        tutor = GameObject.Find("TutorStickman");

        joypad.Reset();

        time = 0;
        timer = 0;
        score.Value = 0;

        tutorTimerPrepare = 0;
        tutorTrigger2Hit = false;
        tutorTrigger3Hit = false;
        tutorTrickDone = false;
        tutorDialogShown = false;

        timerGround = 0;

        failed = false;

        Time.timeScale = 1;
        Time.fixedDeltaTime = 0.016666668f;

        playedTutorSlomo = false;

        StartPosition[] startPositions = FindObjectsOfType<StartPosition>();
        foreach (var pos in startPositions)
        {
            if (pos.startPositionIndex == tutorStep)
            {
                startPositionPlayer1 = pos;
                startPositionPlayer2 = pos;
            }
        }

        if (skateboard != null && skateboard.rigid != null)
        {
            ResetSkater();
            skateboard.Reset(startPositionPlayer1.position, startPositionPlayer1.rotation, true);
        }
    }

    public void OnControllerConnected()
    {
        if (isTutor)
        {
            AdjustSigns();
        }
    }

    public void OnControllerDisconnected()
    {
        if (isTutor)
        {
            AdjustSigns();
        }
    }

    /// <summary>
    /// isController is true when no controller is connected. Then TutorialMobile signs show and
    /// TutorialConsole signs hide, and the reverse with a controller.
    /// </summary>
    private void AdjustSigns()
    {
        bool isController = !GameEngineSingleton<GameEngineInput>.Instance.IsControllerConnected();
        
        var objMobile = GameObject.FindGameObjectsWithTag("TutorialMobile");
        var objConsole = GameObject.FindGameObjectsWithTag("TutorialConsole");

        foreach (var obj in objMobile)
        {
            obj.GetComponent<SpriteRenderer>().enabled = isController;
        }

        foreach (var obj in objConsole)
        {
            obj.GetComponent<SpriteRenderer>().enabled = !isController;
        }
    }

    /// <summary>
    /// Progress flags for the current tutorial step, reset by prepareTutor. tutorVisible tracks the
    /// dialog figure, and lastTutorStep decides whether the dialog animates.
    /// </summary>
    bool tutorTrigger2Hit = false;
    bool tutorTrigger3Hit = false;
    bool tutorTrickDone = false;
    bool tutorDialogShown = false;
    bool tutorVisible = false;
    int lastTutorStep = 0;

    /// <summary>
    /// Waits out tutorTimerPrepare and, when it ends, switches step objects and re-prepares. It
    /// handles failure restarts, shows the step dialog once, slows time in trigger zone 4, and
    /// checks the step's success condition.
    /// </summary>
    private void updateTutor()
    {
        if (intro != -1)
            return;

        if (skateboard.hasGroundContact())
            timerGround += Time.deltaTime;
        else
            timerGround = 0;

        float oldTimerPrepare = tutorTimerPrepare;
        tutorTimerPrepare -= deltaTime;

        if (tutorTimerPrepare > 0)
            return;

        // When the countdown has just crossed zero and the step object is not shown yet, the step
        // was passed. The previous object hides, the new one shows and the board triggers are
        // cleared. A retry keeps the current object.
        if (oldTimerPrepare > 0 && tutorTimerPrepare <= 0)
        {
            if (!tutorStepsGO[tutorStep].activeSelf)
            {
                tutorStepsGO[tutorStep - 1].SetActive(false);
                tutorStepsGO[tutorStep].SetActive(true);
                AdjustSigns();

                // reset for safety reasons!
                for (int i = 0; i < skateboard.tutorTrigger.Length; i++)
                {
                    skateboard.tutorTrigger[i] = 0;
                }

                playedTutorSlomo = false;
            }

            prepareTutor();
            return;
        }

        if (tutorStep < 6)
        {
            // Trigger 1 or a failure restarts the step after 0.5 s in step 1, or 1 s otherwise.
            if (skateboard.tutorTrigger[1] > 0 || failed)
            {
                if (Time.timeScale != 0)
                    Time.timeScale = 1;

                PlayRecordableAudioClip(audioClipHorn, Vector3.zero);

                tutorTimerPrepare = tutorStep == 1 ? 0.5f : 1;
            }
        }

        if (!tutorDialogShown)
        {
            bool noAnim = true;
            // The dialog animates only on entering a higher step; after a failure it shows without
            // animation.
            if (tutorStep > lastTutorStep)
            {
                noAnim = false;
            }

            // Text depends on the step and on whether a controller is connected. Each showing also
            // logs an analytics event named after the step.
            switch (tutorStep)
            {
                case 1:
                    global.hud.ShowDialog("LEARN HOW TO RIDE", new List<string>{ "WELCOME TO STICKMAN SKATE BATTLE", string.Empty, "1. Use the LEFT STICK to skate", "2. Skate and stay WITHIN the traffic hats" }, noAnim, "CONTINUE");
                    GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Tutorial:Ride");
                    break;
                case 2:
                    if (GameEngineSingleton<GameEngineInput>.Instance.IsControllerConnected())
                    {
                        global.hud.ShowDialog("HOW TO OLLIE", new List<string> { "1. Take up speed", "2. MOVE RIGHT STICK down and HOLD", "3. RELEASE right stick to jump off" }, noAnim, "CONTINUE");
                    }
                    else
                    {
                        global.hud.ShowDialog("HOW TO OLLIE", new List<string> { "1. Take up speed", "2. Push and HOLD the ollie button", "3. RELEASE the ollie button to jump off" }, noAnim, "CONTINUE");
                    }
                    GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Tutorial:Ollie");
                    break;
                case 3:
                    if (GameEngineSingleton<GameEngineInput>.Instance.IsControllerConnected())
                    {
                        global.hud.ShowDialog("HOW TO DO TRICKS", new List<string> { "1. Jump off the ramp", "2. While airborne, MOVE RIGHT STICK", "    to the left to perform INDY trick.", "3. HOLD the trick and RELEASE before landing" }, noAnim, "CONTINUE");
                    }
                    else
                    {
                        global.hud.ShowDialog("HOW TO DO TRICKS", new List<string> { "1. Jump off the ramp", "2. While airborne, press the OLLIE BUTTON", "    and MOVE it to the left to perform INDY trick.", "3. HOLD the trick and RELEASE before landing" }, noAnim, "CONTINUE");
                    }
                    GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Tutorial:Trick");
                    break;
                case 4:
                    if (GameEngineSingleton<GameEngineInput>.Instance.IsControllerConnected())
                    {
                        global.hud.ShowDialog("GRINDING", new List<string> { "1. Skate close to a rail", "2. Move right stick DOWN and RELEASE ", "    to JUMP onto the rail", "3. Use right stick to JUMP OFF the rail" }, noAnim, "CONTINUE");
                    }
                    else
                    {
                        global.hud.ShowDialog("GRINDING", new List<string> { "1. Skate close to a rail", "2. Use the ollie button to JUMP onto the rail", "3. Use the ollie button again to JUMP OFF the rail" }, noAnim, "CONTINUE");
                    }
                    GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Tutorial:Grind");
                    break;
                case 5:
                    global.hud.ShowDialog("HALFPIPE", new List<string> { "1. Skate up the halfpipe", "2. HOLD the skate direction with the left stick", "3. OLLIE before reaching the end", "4. Perform TRICKS and ROTATIONS in the air" }, noAnim, "CONTINUE");
                    GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Tutorial:Halfpipe");
                    break;
                default:
                    global.hud.ShowDialog("FREERIDE", new List<string> { "Well done, you completed the tutorial", string.Empty, "Now you can freeride and practice the learned lessons." }, noAnim, "SKATE", true);
                    GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Tutorial:Freeride");
                    break;
            }

            lastTutorStep = tutorStep;
            tutorDialogShown = true;
            tutorVisible = true;

            // For steps up to 3 the finger hint plays the step's animation, unless a controller is
            // connected, which disables the finger object.
            tutor.GetComponent<Animator>().Play("Show");
            if (tutorStep <= 3 && finger != null)
            {
                // Hide joypad hint for controller
                if (GameEngineSingleton<GameEngineInput>.Instance.IsControllerConnected())
                {
                    finger.gameObject.SetActive(false);
                }
                else
                {
                    finger.GetComponent<Image>().enabled = true;
                    finger.GetComponent<Animator>().Play("Step" + tutorStep);
                }
            }
        }

        // Closing the dialog hides the tutor figure and finger.
        if (global.menuManager.CurrentMenu == null && tutorVisible)
        {
            tutor.GetComponent<Animator>().Play("Hide");
            tutorVisible = false;
            if (finger != null)
                finger.GetComponent<Image>().enabled = false;
        }

        // While a menu is open the board is held: input cleared, ground velocity zeroed and
        // heading reset.
        if (global.menuManager.CurrentMenu != null)
        {
            joypad.Reset();

            if (!skateboard.inAir)
                skateboard.rigid.velocity = Vector3.zero;

            skateboard.rot3d = startPositionPlayer1.rotation;
        }

        joypad.showControlsRight = (tutorStep != 1);

        // Time eases 10 percent per step toward 0.2 inside trigger 4 and back toward 1 outside.
        // The physics step follows at 1/60 s times timeScale.
        Time.timeScale = Mathf.Lerp(Time.timeScale, skateboard.tutorTrigger[4] > 0 ? 0.2f : 1f, 0.1f);
        Time.fixedDeltaTime = 0.016666668f * Time.timeScale;

        if (skateboard.tutorTrigger[4] > 0 && !playedTutorSlomo)
        {
            GameEngineSingleton<GameEngineAudio>.Instance.PlayOneShot(audioClipSlomo);
            playedTutorSlomo = true;
        }

        bool success = false;
        if (tutorStep == 1)
        {
            if (skateboard.tutorTrigger[2] > 0)
                success = true;
        }
        else if (tutorStep == 2)
        {
            // Ollie step: trigger 2 must be hit during an ollie before trigger 3, and reaching 3
            // first fails.
            if (skateboard.tutorTrigger[2] > 0 && skater.ollie > 0)
                tutorTrigger2Hit = true;

            if (!tutorTrigger2Hit && skateboard.tutorTrigger[3] > 0)
                failed = true;

            if (tutorTrigger2Hit && skateboard.tutorTrigger[3] > 0)
                success = true;
        }
        else if (tutorStep == 3)
        {
            // Trick step: hit trigger 2 during an ollie, then land on trigger 3 after more than
            // 0.05 s of ground contact. The landing succeeds only if trickDefinitions[1] scored
            // and the skater is not fainting.
            if (skateboard.tutorTrigger[2] > 0 && skater.ollie > 0)
                tutorTrigger2Hit = true;

            if (tutorTrigger2Hit && currentTrick == GameEngineSingleton<PlayerProfile>.Instance.trickDefinitions[1] && currentMessage != null && currentMessage.points > 0)
                tutorTrickDone = true;

            if (!tutorTrigger2Hit && skateboard.tutorTrigger[3] > 0)
                failed = true;

            if (tutorTrigger2Hit && skateboard.tutorTrigger[3] > 0 && timerGround > 0.05f)
            {
                if (tutorTrickDone && skater.faint == 0)
                    success = true;
                else
                    failed = true;
            }
        }
        else if (tutorStep == 4)
        {
            // Grind step: a trickDefinitions[0] message above 300 points.
            if (currentTrick == GameEngineSingleton<PlayerProfile>.Instance.trickDefinitions[0] && currentMessage != null && currentMessage.points > 300)
                tutorTrickDone = true;

            if (tutorTrickDone)
                success = true;
        }
        else if (tutorStep == 5)
        {
            // Halfpipe step: both triggers 2 and 3, in any order.
            if (skateboard.tutorTrigger[2] > 0)
                tutorTrigger2Hit = true;

            if (skateboard.tutorTrigger[3] > 0)
                tutorTrigger3Hit = true;

            if (tutorTrigger2Hit && tutorTrigger3Hit)
                success = true;
        }
        else if (tutorStep == 6)
        {
            // Step 6 turns into freeride: 60 s of time and step 99, which lets Update run the
            // countdown.
            time = 60;
            tutorStep = 99;
        }

        // Success cheers, plays glitter on the step object and moves on after a 2 s wait.
        if (success)
        {
            if (Time.timeScale != 0)
                Time.timeScale = 1;

            PlayRecordableAudioClip(audioClipCrowdGoal, Vector3.zero);

            tutorStepsGO[tutorStep].transform.Find("Glitter").GetComponent<ParticleSystem>().Play();
            tutorStep++;
            tutorTimerPrepare = 2;
        }
    }

    /// <summary>
    /// Frame time relative to 60 fps: 1 at 60 fps and 2 at 30.
    /// </summary>
    public static float deltaTimeFactor
    {
        get
        {
            return deltaTime * 60;
        }
    }

    public static float deltaTime
    {
        get
        {
            return Time.deltaTime;
        }
    }

    public float distToRunTo(Stick stick)
    {
        return distance(stick.pos3d.x, stick.pos3d.z, stick.runTo.x, stick.runTo.z);
    }

    public float distToPos(Stick who, Vector3 pos)
    {
        return distance(who.pos3d.x, who.pos3d.z, pos.x, pos.z);
    }

    /// <summary>
    /// 280 x 280 entries at 0.1 spacing cover differences up to 27.9 per axis.
    /// </summary>
    void InitDistanceTable()
    {
        distanceTable = new float[distanceTableSize, distanceTableSize];

        for (int i = 0; i < distanceTableSize; i++)
        {
            for (int j = 0; j < distanceTableSize; j++)
            {
                distanceTable[i, j] = new Vector2(i * 0.1f, j * 0.1f).magnitude;
            }
        }
    }

    /// <summary>
    /// Truncates each axis difference to 0.1 and reads the table. dx 1.23 and dz 0.5 give indexes
    /// 12 and 5 and a result of about 1.30. An x difference at or past the table's end forces both
    /// indexes to the last cell, while a large z alone only clamps z.
    /// </summary>
    public float distance(float x1, float z1, float x2, float z2)
    {
        const int maxDistTableIndex = distanceTableSize - 1;

        int index_x = Mathf.Min((int)(Mathf.Abs(x1 - x2) * 10), maxDistTableIndex);
        int index_z = Mathf.Min((int)(Mathf.Abs(z1 - z2) * 10), maxDistTableIndex);

        if (index_x == maxDistTableIndex)
        {
            index_z = maxDistTableIndex;
        }

        return distanceTable[index_x, index_z];
    }

    public float rnd(float min, float max)
    {
        return UnityEngine.Random.Range(min, max);
    }

    public int rnd(int min, int max)
    {
        return UnityEngine.Random.Range(min, max);
    }

    public float CCRANDOM_0_1()
    {
        return UnityEngine.Random.Range(0f, 1f);
    }

    public float CCRANDOM_MINUS1_1()
    {
        return UnityEngine.Random.Range(-1f, 1f);
    }

    /// <summary>
    /// Multiplies by pi/180.
    /// </summary>
    float CC_DEGREES_TO_RADIANS(float deg)
    {
        return deg * (0.017453292f);
    }

    /// <summary>
    /// Appends a line, then counts line breaks from the second character on. Above 20 only the
    /// oldest line is dropped, so the text stays near 20 lines.
    /// </summary>
    public static void Log(string txt)
    {
        logText += txt + "\n";

        int pos = 0;
        int lines = 0;

        while (pos != -1)
        {
            pos = logText.IndexOf('\n', pos + 1);

            if (pos != -1)
            {
                lines++;
            }
        }

        if (lines > 20)
        {
            logText = logText.Substring(logText.IndexOf('\n') + 1);
        }
    }

    /// <summary>
    /// Shows the sprite at full alpha and waits. Then it lowers alpha by 2 per second until it is
    /// at most 0.05, and hides the sprite.
    /// </summary>
    System.Collections.IEnumerator FadeOut(float waitTime, SpriteRenderer sprite)
    {
        sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 1.0f);
        sprite.enabled = true;

        yield return new WaitForSeconds(waitTime);

        while (sprite.color.a > 0.05f)
        {
            sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, Mathf.Clamp01(sprite.color.a - deltaTime * 2));
            yield return null;
        }

        sprite.enabled = false;
    }

    /// <summary>
    /// Same fade on a material, then the object is deactivated.
    /// </summary>
    System.Collections.IEnumerator FadeOut(float waitTime, GameObject go, Material material)
    {
        material.color = new Color(material.color.r, material.color.g, material.color.b, 1.0f);

        yield return new WaitForSeconds(waitTime);

        while (material.color.a > 0.05f)
        {
            material.color = new Color(material.color.r, material.color.g, material.color.b, Mathf.Clamp01(material.color.a - deltaTime * 2));
            yield return null;
        }

        go.SetActive(false);
    }

    private void SwipeOverScreenBottomToTop(float time, Transform image)
    {
        StartCoroutine(SwipeOverScreenBottomToTopCoroutine(time, image));
    }

    /// <summary>
    /// Moves the image from -range to +range, where range is its starting |y|. It takes time x 60
    /// steps of 2 x range / (steps + 1), each scaled by deltaTimeFactor, then snaps to +range and
    /// hides. 0.5 s and range 100 give 30 steps of about 6.45.
    /// </summary>
    private System.Collections.IEnumerator SwipeOverScreenBottomToTopCoroutine(float time, Transform image)
    {
        image.gameObject.SetActive(true);

        float range = Mathf.Abs(image.transform.localPosition.y);
        float steps = time * 60;
        float step = range * 2 / (steps + 1);

        image.transform.localPosition = new Vector3(0, -range, 0);

        for (int i = 0; i < steps; i++)
        {
            image.transform.localPosition += new Vector3(0, step * deltaTimeFactor, 0);
            yield return null;
        }

        image.transform.localPosition = new Vector3(0, range, 0);
        image.gameObject.SetActive(false);
    }

    public static void Swap<T>(ref T lhs, ref T rhs)
    {
        T temp;
        temp = lhs;
        lhs = rhs;
        rhs = temp;
    }

    /// <summary>
    /// Angle in degrees between the XZ directions from the stick to two points.
    /// </summary>
    public static float angleDiff(Stick stick, float point1x, float point1y, float point2x, float point2y)
    {
        return Vector2.Angle(new Vector2(point1x - stick.pos3d.x, point1y - stick.pos3d.z), new Vector2(point2x - stick.pos3d.x, point2y - stick.pos3d.z));
    }

    /// <summary>
    /// Heading from the stick to a point, in the same negated atan2 convention as the left-stick
    /// steering.
    /// </summary>
    public static float angle(Stick stick, float x, float z)
    {
        return -Mathf.Rad2Deg * Mathf.Atan2(z - stick.pos3d.z, x - stick.pos3d.x);
    }

    #region SCORE

    /// <summary>
    /// Running total. In domination it counts owned ramps instead of trick points.
    /// </summary>
    public GameEngineValueSecure score;
    /// <summary>
    /// Camera follow state that moveCamera keeps from frame to frame.
    /// </summary>
    float zoomIn = 0f;
    float moveX = 0, moveZ = 0;

    /// <summary>
    /// Trick shown in the current message, compared in TrickTextUpdate to tell same trick, combo or
    /// a restricted combo apart. The tutorial reads it too.
    /// </summary>
    TrickDefinition currentTrick = null;

    /// <summary>
    /// HUD lines: the multiplier notice, the trick or combo headline, and the latest combo entry.
    /// </summary>
    Message currentMultiplierMessage = null;
    Message currentMessage = null;
    Message currentSubMessage = null;

    int multiplier = 1;

    /// <summary>
    /// Rises 0.5 per half turn and scales trick points. comboCount multiplies the final score, and
    /// the two rotation values hold the last counted rounded rotation.
    /// </summary>
    float trickPointsMultiplier = 1;
    int comboCount = 1;
    int rotationUpdate = 0;
    int trickRotation = 0;
    #endregion

    #region TUTORIAL

    /// <summary>
    /// Number of step objects; tutorStep 99 marks freeride after the last.
    /// </summary>
    const int tutorSteps = 6;
    int tutorStep = 0;
    float tutorTimerPrepare = 0;

    #endregion

    /// <summary>
    /// Ground-contact time for the landing check in step 3. failed marks the current attempt as
    /// lost until prepareTutor clears it.
    /// </summary>
    float timerGround = 0;
    bool failed = false;

    #region RECORDINGS
    /// <summary>
    /// Sends and receives match state, cached from Global in Awake.
    /// </summary>
    public GameSynchronizer gameSynchronizer;

    #endregion
}
