/*
 * Drives the 1-vs-1 matchmaking screen in one of three modes: revenge, friend challenge or random
 * search. It asks the network manager for a room and widens the rank spread after each failed
 * random join. Once an opponent joins, a timed chain runs: EnableCountdown animates both fees into
 * the pot, and PayEvent charges the fee through the account. Each side then sends a "Paid" RPC,
 * and the master client answers with "Start" before the game scene loads. The flags payingInvoked,
 * payingEvent, countdownEnabled and returnFeeInvoked decide what a departure does: show the fee as
 * returned, report it through ReturnFee, or show it as spent.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/*
 * handles all menu logic
 */
public class MenuMatch : Menu {

	public UnityEngine.UI.Button 	buttonBack;
    public Menu						menuOnlineChallenges;
    public Menu						menuGameModeSelect;
    public Menu						menuMatchResult;
    public Menu                     menuMain;
    /// <summary>
    /// Looked up in Awake from the scene object named "MenuManager". Every menu switch and the game
    /// start go through it.
    /// </summary>
    MenuManagerMainScene            menuManager;

    public AudioClip                clipStart;
    public PlayerMatchPreviewNode   playerPreviewNodeOwn1vs1;
    public PlayerMatchPreviewNode   playerPreviewNodeOther1vs1;
    public Text                     labelPot;
    public CanvasGroup              canvasGroupPot;
    public Text                     labelHeaderSmall;
    public Text                     labelHeader;
    public AudioSource              audioSearch;
    public AudioClip                audioCoin;

    /// <summary>
    /// True once a non-local player joins, or from the start in revenge mode. While false, Update
    /// cycles the search pictures or the waiting dots.
    /// </summary>
    bool                            opponentFound;
    public Sprite[]                 searchPics;
    /// <summary>
    /// Counts down in Update. When it reaches zero, ShowRandomPic swaps the opponent picture and
    /// sets it back to 0.075 seconds.
    /// </summary>
    float                           timeBeforeNextSearchPic;

    /// <summary>
    /// Keeps ReturnFee to at most one run per opening; both OnMenuOpen and OnMenuOpened clear it.
    /// </summary>
    bool                            returnFeeInvoked;
    /// <summary>
    /// While true, Update moves coins from the player labels into the pot each frame.
    /// </summary>
    bool                            countdownEnabled;
    /// <summary>
    /// Grows from 0 to maximumPotSize, which is twice the fee, while coins falls from the fee to 0.
    /// Both rates come from decreaseCoins, a third of the fee.
    /// </summary>
    float                           potSize;
    float                           maximumPotSize;
    float                           coins;
    float                           decreaseCoins;
    /// <summary>
    /// The coin balance before the fee. Depending on the case, the header shows it unchanged,
    /// falling during the countdown, or reduced by one fee.
    /// </summary>
    int                             initialCoins;
    bool                            isRevenge;
    /// <summary>
    /// Set once PayEvent passes its check and calls StartEvent. Before that, a leaving opponent
    /// only needs the fee shown as returned; after it, the fee goes through ReturnFee.
    /// </summary>
    bool                            payingInvoked;
    /// <summary>
    /// True while the StartEvent call waits for one of its callbacks. It keeps Update from starting
    /// a deferred event and makes a full pot show the spinner.
    /// </summary>
    bool                            payingEvent;
    /// <summary>
    /// Seconds since the countdown last ended; a deferred start waits until this passes 0.75.
    /// </summary>
    float                           timeSinceCoinAnimation;
    /// <summary>
    /// Set when TryStartEvent is reached while the countdown still runs, so that Update calls it
    /// again after the pot animation finishes.
    /// </summary>
    bool                            startEventAfterCountdown;

    /// <summary>
    /// Records that the opponent dropped, so that a later join with autoplay on is logged as a
    /// reconnect.
    /// </summary>
    bool                            autoPlayOpponentDisconnected;

    public Image                    speechBubble;
    public Text                     speechBubbleText;
    public CoinMover                coinMoverOther;
    public CoinMover                coinMoverOwn;
    public AudioClip                audioMessage;

    /// <summary>
    /// Rank spread for random matching. OnNetworkRoomJoinRandomFailed widens it by 5; TryFindRoom
    /// and OnMenuOpen reset it to 0.
    /// </summary>
    public int                      rankRange;
    /// <summary>
    /// Alternates between 0 and 5, adding a retry at spread 5 before each widening of rankRange.
    /// </summary>
    public int                      rankRangeTryFindClosest;


    public override void Awake() {
        base.Awake();

        menuManager = GameObject.Find("MenuManager").GetComponent<MenuManagerMainScene>();

		ShowSpeechBubble(false);
    }

    public RankDefinition rankDefinition;
    public GameEngineChallengeRequest challengeRequest;

    public int dots;
    public float dotTime;

    public DateTime timeStart;

    /// <summary>
    /// Returns false when the account needs to log in again. OnMenuOpened then sends the player to
    /// the main menu instead of matching.
    /// </summary>
    bool SanityCheck() {
        if (GameEngineSingleton<PlayerAccount>.Instance.IsReLoginRequired()) {
            return false;
        }

        return true;
    }

    public override void OnMenuOpen() {
        // Start time for the matchmaking durations sent to analytics when the game starts or the
        // search is cancelled.
        timeStart = DateTime.Now;

        base.OnMenuOpen();

        // Resets the waiting-dot animation used for friend challenges.
        dots = 0;
        dotTime = 0.0f;

        // Clears the payment and countdown state of any earlier match, so the flow starts from the
        // search state.
        countdownEnabled = false;
        payingInvoked = false;
        payingEvent = false;
        returnFeeInvoked = false;
        startEventAfterCountdown = false;

        timeSinceCoinAnimation = 0.0f;

        ShowSpeechBubble(false);

        // TryStartEvent sets this to "MenuMatchResult" just before the game scene loads.
        GameEngineSingleton<PlayerProfile>.Instance.returnToMenuAfterGame = null;

        isRevenge = GameEngineSingleton<NetworkManager>.Instance.isRevenge;

        menuHeader.ShowPanel();
        menuHeader.buttonHome.gameObject.SetActive(true);
        buttonBack.gameObject.SetActive(true);

        // The rank is derived from the account's XP through the profile's rank definition.
        RankInfo rankInfo = GameEngineSingleton<PlayerProfile>.Instance.rankDefinition.GetRankInfo(GameEngineSingleton<PlayerAccount>.Instance.userProfile.xp);

        labelPot.text = "POT";

        playerPreviewNodeOwn1vs1.rankStatus.SetRank(rankInfo.rank);
        // Shows the event fee with thousands separators ("N0"), for example 1,500; the countdown
        // later drains both labels to 0.
        playerPreviewNodeOwn1vs1.labelCoins.text = GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition.fee.ToString("N0");
        playerPreviewNodeOwn1vs1.labelName.text = GameEngineSingleton<PlayerAccount>.Instance.userProfile.userDisplayName;
        playerPreviewNodeOwn1vs1.imagePreview.sprite = GameEngineSingleton<PlayerAccount>.Instance.userProfile.userProfilePicture;
        playerPreviewNodeOther1vs1.imageCountry.gameObject.SetActive(false);

        // In revenge mode the opponent is known from the previous match. The right side is filled
        // from opponentPlayer, and opponentFound is true from the start, which stops the search
        // animations in Update.
        if (GameEngineSingleton<NetworkManager>.Instance.isRevenge) {
            isRevenge = true;
            opponentFound = true;

            playerPreviewNodeOther1vs1.Set(
                GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.name,
                GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.rank,
                GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.spriteProfilePicture,
                GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.location);
            playerPreviewNodeOther1vs1.labelCoins.text = playerPreviewNodeOwn1vs1.labelCoins.text;

            labelHeader.text = "REVENGE";
            labelHeaderSmall.text = GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.name;
            playerPreviewNodeOther1vs1.labelName.text = "Waiting for " + GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.name;
        }
        else {
            // With no opponent yet, the right side shows a blank rank and "---" until
            // OnNetworkPlayerJoined fills it.
            opponentFound = false;
            isRevenge = false;
            playerPreviewNodeOther1vs1.rankStatus.SetRank();
            playerPreviewNodeOther1vs1.labelCoins.text = "---";
            playerPreviewNodeOther1vs1.labelName.text = "Searching";

            // A friend challenge shows that friend's name and picture while waiting; otherwise the
            // random search cycles pictures.
            if (challengeRequest != null) {
                labelHeader.text = "CHALLENGE FRIEND";
                labelHeaderSmall.text = challengeRequest.playerName;
                playerPreviewNodeOther1vs1.labelName.text = "Waiting for " + challengeRequest.playerName;
                playerPreviewNodeOther1vs1.imagePreview.sprite = challengeRequest.playerProfileImage;
            }

            else {
                labelHeader.text = "1 VS 1";
                labelHeaderSmall.text = "LOOKING FOR OPPONENTS...";
                ShowRandomPic();
            }
        }

        // The balance a returned fee shows when the opponent leaves before EnableCountdown takes it again.
        initialCoins = GameEngineSingleton<PlayerAccount>.Instance.userProfile.coins;
        // Example with a fee of 300: coins starts at 300, the pot cap is 600 and decreaseCoins is
        // 100. Update then fills the pot at 200 per second, so it is full after 3 seconds, and
        // that holds for any positive fee.
        coins = GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition.fee;
        maximumPotSize = coins * 2;
        decreaseCoins = coins / 3;

        potSize = 0;

		menuHeader.FadeOutPanel(0.3f);

        rankRange = 0;

		// Range(0, 100) yields 0 to 99, so values 81 to 99 give autoplay a 19 in 100 chance of a
		// simulated disconnect within 0 to 5 seconds.
		if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay) {
			if (UnityEngine.Random.Range(0, 100) > 80) {
				Invoke ("AutoplayDisconnect", UnityEngine.Random.Range(0.0f, 5.0f));
			}
		}
    }

	void AutoplayDisconnect() {
		// The delayed call may fire after the menu has closed, so it only disconnects while the
		// menu is open.
		if (IsOpen) {
			GameEngineSingleton<NetworkManager>.Instance.Disconnect();
		}
	}

    public override void OnMenuOpened() {
        base.OnMenuOpened();

        GameEngineSingleton<PlayerProfile>.Instance.returnToMenuAfterGame = null;
		autoPlayOpponentDisconnected = false;

        returnFeeInvoked = false;

        // Clears coin animations left from an earlier opening.
        coinMoverOther.Reset();
        coinMoverOwn.Reset();
        // Clears the payment and intro flags on both players, so the Paid/Start handshake of this
        // match starts with neither side paid.
        if (GameEngineSingleton<NetworkManager>.Instance.localPlayer != null) {
            GameEngineSingleton<NetworkManager>.Instance.localPlayer.paidFee = false;
            GameEngineSingleton<NetworkManager>.Instance.localPlayer.skippedIntro = false;
        }
        if (GameEngineSingleton<NetworkManager>.Instance.opponentPlayer != null) {
            GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.paidFee = false;
            GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.skippedIntro = false;
        }

        // If a new login is needed, ShowMenu leaves the room and returns to the main menu without
        // registering as a network listener.
        if (!SanityCheck()) {
            ShowMenu(menuMain);
        }

        else {
            // Registering before any Match call lets this menu receive the join, failure, RPC and
            // disconnect callbacks handled below. OnMenuClosing and the Start RPC remove it again.
            GameEngineSingleton<NetworkManager>.Instance.AddListener(this);

            if (isRevenge) {
                GameEngineSingleton<NetworkManager>.Instance.MatchRevenge();
                GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Match:MatchMaking:SearchGame:Revenge:" + GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition.eventID);
            }

            else {
                // A random search plays the search loop and starts at spread 0. A friend challenge
                // joins the room named by the request's "UniqueRoomID" entry, with rankRange still
                // 0.
                if (challengeRequest == null) {
                    audioSearch.Play();
                    TryFindRoom();

                    GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Match:MatchMaking:SearchGame:Random:" + GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition.eventID);
                }
                else {
                    GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Match:MatchMaking:SearchGame:Challenge:" + GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition.eventID);
                    GameEngineSingleton<NetworkManager>.Instance.Match(rankRange, (string)challengeRequest.data["UniqueRoomID"]);
                }
            }
            notificationsEnabled = true;
        }
    }

    public override void OnMenuOpening() {
        base.OnMenuOpening();
        // While this stays null, OnMenuOpen and OnMenuOpened treat a non-revenge match as a random
        // search.
        challengeRequest = null;
    }

    public override void OnMenuClosing() {
        base.OnMenuClosing();

        ShowSpeechBubble(false);

        // Stops network callbacks once the menu starts closing, so late joins or disconnects no
        // longer reach it.
        GameEngineSingleton<NetworkManager>.Instance.RemoveListener(this);
    }

    public override void OnMenuClosed() {
        base.OnMenuClosed();

        ShowSpeechBubble(false);
    }

    void TryFindRoom() {
        // Starts random matching at the narrowest spread. Both counters go back to 0, so
        // OnNetworkRoomJoinRandomFailed widens again from the start.
        rankRange = 0;
        rankRangeTryFindClosest = 0;
        GameEngineSingleton<NetworkManager>.Instance.Match(rankRange);
    }

    void TryMatchRevenge() {
        // Used as the retry when joining the revenge room fails.
        GameEngineSingleton<NetworkManager>.Instance.MatchRevenge();
    }

    /* when two players are found */

    public void EnableCountdown() {
        countdownEnabled = true;

        // Plays the coin sound every 0.1 seconds until Update sees a full pot or StopCoinCounter
        // cancels it.
        InvokeRepeating("PlayCoinAudio", 0.0f, 0.1f);

        // Captured again before the fee payment scheduled below, so the header animation starts
        // from the current balance.
        initialCoins = GameEngineSingleton<PlayerAccount>.Instance.userProfile.coins;

        coinMoverOther.Reset();
        // Each coin animation starts at its player's picture.
        coinMoverOther.Spawn(playerPreviewNodeOther1vs1.imagePreview.transform);

        coinMoverOwn.Reset();
        coinMoverOwn.Spawn(playerPreviewNodeOwn1vs1.imagePreview.transform);

        // Payment starts 0.3 seconds in, while the pot animation already runs. StopCoinCounter
        // cancels it if the match breaks up first.
        Invoke("PayEvent", 0.3f);
    }

    /* on update */

    public override void Update() {
        if (!IsOpen) return;

		// Autoplay presses Back with a 1 in 1000 chance per frame, but only when the menu is
		// interactable and the button is showing.
		if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay) {
			if (UnityEngine.Random.Range (0, 1000) == 1) {
				if (IsInteractable()) {
					if (buttonBack.IsActive()) {
						OnBackClicked ();
					}
				}
			}
		}

        // In a random search, swaps the opponent picture every 0.075 seconds until someone joins.
        if (!opponentFound && !isRevenge && challengeRequest == null) {
            timeBeforeNextSearchPic -= Time.deltaTime;
            if (timeBeforeNextSearchPic <= 0.0f) {
                ShowRandomPic();
            }
        }
        // In a friend challenge, the label gets one, two, three, then no dots, one step about
        // every half second. Case 4 resets the count, so the cycle takes about two seconds.
        if (!opponentFound && challengeRequest != null) {
            dotTime += Time.deltaTime;
            if (dotTime > 0.5) {
                dots += 1;
                switch (dots) {
                    case 0: {
                            break;
                        }
                    case 1: {
                            playerPreviewNodeOther1vs1.labelName.text = "Waiting for " + challengeRequest.playerName + ".";
                            break;
                        }
                    case 2: {
                            playerPreviewNodeOther1vs1.labelName.text = "Waiting for " + challengeRequest.playerName + "..";
                            break;
                        }
                    case 3: {
                            playerPreviewNodeOther1vs1.labelName.text = "Waiting for " + challengeRequest.playerName + "...";
                            break;
                        }
                    case 4: {
                            playerPreviewNodeOther1vs1.labelName.text = "Waiting for " + challengeRequest.playerName;
                            dots = 0;
                            break;
                        }
                }
                dotTime = 0.0f;
            }
        }

        if (countdownEnabled) {
            // The pot grows twice as fast as each side's coins fall, since both fees go into it.
            // With a fee of 300, after 1.5 seconds the pot shows 300 and each label 150.
            potSize += Time.deltaTime * decreaseCoins * 2;
            coins -= Time.deltaTime * decreaseCoins;

            // Clamping makes the float equality test below exact once the pot is full. With a fee
            // of 0, both values are 0 and the countdown ends on the first frame.
            if (potSize > maximumPotSize) potSize = maximumPotSize;
            if (coins < 0) coins = 0;

            playerPreviewNodeOwn1vs1.labelCoins.text = ((int) coins).ToString("N0");
            playerPreviewNodeOther1vs1.labelCoins.text = ((int) coins).ToString("N0");

            // The header runs from initialCoins down to initialCoins minus the fee. With 1,000
            // coins and a fee of 300, it shows 850 halfway.
            menuHeader.SetCoinsLabel((int) (initialCoins - GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition.fee + coins));

            labelPot.text = ((int) potSize).ToString("N0");

            // A full pot ends the animation. If the payment has not answered yet, a spinner covers
            // the wait.
            if (potSize == maximumPotSize) {
                CancelInvoke("PlayCoinAudio");
                countdownEnabled = false;
                timeSinceCoinAnimation = 0.0f;

				coinMoverOther.Stop();
				coinMoverOwn.Stop();

                if (payingEvent) {
                    ShowSpinner(null, -1);
                }
            }
            
            // Fades the pot in by closing a share of the remaining gap each frame.
            canvasGroupPot.alpha = Mathf.Lerp(canvasGroupPot.alpha, 1, Time.deltaTime * 2);
        }
        else {
            // After the countdown, and once no payment is pending, a start deferred by
            // TryStartEvent runs 0.75 seconds after the pot animation ended.
            if (!payingEvent) {
                if (!countdownEnabled) {
                    timeSinceCoinAnimation += Time.deltaTime;
                    if (startEventAfterCountdown && timeSinceCoinAnimation > 0.75f) {
                        startEventAfterCountdown = false;
                        TryStartEvent();
                    }
                }
            }
        }
    }

    public void PlayCoinAudio() {
        GameEngineSingleton<GameEngineAudio>.Instance.PlayOneShot(audioCoin);
    }

    bool CanPayEvent() {
		// Both players must exist, and neither may have left, before the fee is charged.
		bool canPayEvent =
            GameEngineSingleton<NetworkManager>.Instance.localPlayer != null &&
            !GameEngineSingleton<NetworkManager>.Instance.localPlayer.leftGame &&
            GameEngineSingleton<NetworkManager>.Instance.opponentPlayer != null &&
            !GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.leftGame;

		return canPayEvent;
    }

    public void PayEvent() {
        // On success, the local player is marked paid and announces it. Either failure callback
        // cancels with the fee shown as returned. If a player is missing or gone, nothing is
        // charged.
        if (CanPayEvent()) {
            // Stays true for the rest of this opening, which switches OnNetworkPlayerDisconnected
            // to its after-payment branch.
            payingInvoked = true;
            payingEvent = true;

            GameEngineSingleton<PlayerAccount>.Instance.StartEvent(
                GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition,

                () => {
                    payingEvent = false;
                    GameEngineSingleton<NetworkManager>.Instance.localPlayer.paidFee = true;
                    SendPaid();
                },

                () => {
                    Debug.LogError("MenuMatch: PayEvent to start event (1)");
                    payingEvent = false;
                    CancelBeforePaidComplete();
                },

                () => {
                    Debug.LogError("MenuMatch: PayEvent to start event (2)");
                    payingEvent = false;
                    CancelBeforePaidComplete();
                }
            );
        }

        else {
            CancelBeforePaidComplete();
        }
    }

    /// <summary>
    /// Used when payment never completed. It shows the opponent leaving, stops the animation,
    /// restores both fees and the header balance, then lets the player go back.
    /// </summary>
    void CancelBeforePaidComplete() {
        ShowSpeechBubble(true, "Sorry, had to leave!");

        HideSpinner();

        StopCoinCounter();

        ShowReturnedFee();

        EnableBack();
    }

    /// <summary>
    /// Used when the local player is gone after paying. It works like the case above, but shows the
    /// fee as spent, with a full pot and the reduced balance.
    /// </summary>
    void CancelAfterPaidComplete() {
        ShowSpeechBubble(true, "Sorry, had to leave!");

        HideSpinner();

        StopCoinCounter();

        ShowDeductedFee();

        EnableBack();
    }

    bool IsLocalPlayerAlive() {
        return 
            GameEngineSingleton<NetworkManager>.Instance.localPlayer != null && 
            GameEngineSingleton<NetworkManager>.Instance.localPlayer.connectionState != GameEngineNetworkPlayer.ConnectionState.Disconnected &&
            !GameEngineSingleton<NetworkManager>.Instance.localPlayer.leftGame;
    }

    void ShowDeductedFee() {
        playerPreviewNodeOwn1vs1.labelCoins.text = "0";
        playerPreviewNodeOther1vs1.labelCoins.text = "0";
        // The pot shows both fees without separators, for example 600 for a fee of 300.
        labelPot.text = (GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition.fee * 2).ToString();

        menuHeader.SetCoinsLabel(initialCoins - GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition.fee);
    }

    void SendPaid() {
        // Runs after our payment succeeds. If the local player is gone, the fee stays shown as
        // spent. If the opponent is gone, the fee goes through ReturnFee. Otherwise we tell the
        // other client we paid and check whether both sides have.
        if (GameEngineSingleton<NetworkManager>.Instance.localPlayer == null || GameEngineSingleton<NetworkManager>.Instance.localPlayer.leftGame) {
            CancelAfterPaidComplete();
        } 

        else if (GameEngineSingleton<NetworkManager>.Instance.opponentPlayer == null || GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.leftGame) {
            ShowSpeechBubble(true, "Sorry, had to leave!");
            StopCoinCounter();
            ReturnFee();
        }

        else {
            // PhotonTargets.Others sends only to the opponent, whose OnNetworkRPC then marks us as
            // paid.
            GameEngineSingleton<NetworkManager>.Instance.SendRPC("Paid", null, PhotonTargets.Others);
            TrySendStart();
        }
    }

    public override void OnNetworkRPC(string message, object param) {
        // Paid and Start form the handshake. Each side records the other's payment, and once both
        // have paid, only the master client sends Start.
        if (message == "Paid") {
            GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.paidFee = true;
            TrySendStart();
        }
        else if (message == "Start") {
            // Start carries the room name that a later revenge match will use. The message queue
            // is paused and this menu stops listening before TryStartEvent loads the game.
            GameEngineSingleton<NetworkManager>.Instance.revengeRoomName = (string)param;
            GameEngineSingleton<NetworkManager>.Instance.PauseMessageQueue();

            GameEngineSingleton<NetworkManager>.Instance.RemoveListener(this);

            TryStartEvent();
        }
    }

    void TrySendStart() {
        // Called both after our own payment and on the opponent's Paid message, so whichever
        // happens second triggers Start.
        if (GameEngineSingleton<NetworkManager>.Instance.localPlayer == null || GameEngineSingleton<NetworkManager>.Instance.localPlayer.leftGame) {
            CancelAfterPaidComplete();
        }

        else if (GameEngineSingleton<NetworkManager>.Instance.opponentPlayer == null || GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.leftGame) {
            ShowSpeechBubble(true, "Sorry, had to leave!");
            StopCoinCounter();
            ReturnFee();
        }

        else {
            // Only the master client sends Start. AllViaServer delivers it to both clients,
            // including the sender, so both start through the same OnNetworkRPC path.
            if (GameEngineSingleton<NetworkManager>.Instance.localPlayer.paidFee &&
                GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.paidFee &&
                GameEngineSingleton<NetworkManager>.Instance.localPlayer.photonPlayer.IsMasterClient) {
                string roomName = GameEngineSingleton<NetworkManager>.Instance.GetNewRevengeRoomName();
                GameEngineSingleton<NetworkManager>.Instance.SendRPC("Start", roomName, PhotonTargets.AllViaServer);
            }
        }
    }

    void TryStartEvent() {
        // Last checks before loading the game. While the pot animation runs, it only sets
        // startEventAfterCountdown, and Update calls it again later.
        if (GameEngineSingleton<NetworkManager>.Instance.localPlayer == null || GameEngineSingleton<NetworkManager>.Instance.localPlayer.leftGame) {
            CancelAfterPaidComplete();
        }

        else if (GameEngineSingleton<NetworkManager>.Instance.opponentPlayer == null || GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.leftGame) {
            ShowSpeechBubble(true, "Sorry, had to leave!");
            StopCoinCounter();
            ReturnFee();
        }

        else if (countdownEnabled) {
            startEventAfterCountdown = true;
        }

        else {
            GameEngineSingleton<NetworkManager>.Instance.SetBackgroundTimeOut(15.0f);

            GameEngineSingleton<PlayerProfile>.Instance.returnToMenuAfterGame = "MenuMatchResult";

            HideSpinner();

            // Analytics records the seconds spent matchmaking and the absolute rank gap, so ranks
            // 12 and 9 give 3.
            GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Match:MatchMaking:Start:" + GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition.eventID, (float) (DateTime.Now - timeStart).TotalSeconds);
            GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Match:RankDifference:" + GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition.eventID, Mathf.Abs(GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.rank - GameEngineSingleton<NetworkManager>.Instance.localPlayer.rank));
            menuManager.StartGame(
                menuManager.CurrentMenu,
                GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition.levelDefinition.sceneName);
        }
    }

    /* on back clicked*/

    void ShowMenu(Menu menu) {
        // Every exit goes through here. Coin animations are reset, the no-argument CancelInvoke
        // cancels every pending Invoke on this component, the search loop stops, and the room is
        // left before the switch.
        coinMoverOwn.Reset();
        coinMoverOther.Reset();

        CancelInvoke();
        audioSearch.Stop();

        GameEngineSingleton<NetworkManager>.Instance.LeaveRoom();

        menuManager.ShowMenu(menu);
    }

    public void OnBackClicked() {
        GameEngineSingleton<GameEngineAudio>.Instance.Click();

        // When connected, a player who already left goes to the main menu and anyone else goes
        // back to the challenge list. When not connected, the cancel and its matchmaking time are
        // logged unless autoplay is on, then the main menu opens.
        if (GameEngineSingleton<NetworkManager>.Instance.IsConnected()) {
            if (GameEngineSingleton<NetworkManager>.Instance.localPlayer != null && GameEngineSingleton<NetworkManager>.Instance.localPlayer.leftGame) {
                ShowMenu(menuMain);
            }
            else {
                ShowMenu(menuOnlineChallenges);
            }
        }

        else {
			if (!GameEngineSingleton<PlayerProfile>.Instance.autoPlay) {
				GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Match:MatchMaking:Cancel:" + GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition.eventID, (float) (DateTime.Now - timeStart).TotalSeconds);
			}

            ShowMenu(menuMain);
        }
    }

    /* network matchmaking failed */

    public override void OnNetworkRoomJoinRandomFailed(int errorCode) {
        // Other error codes are ignored. Trace with rank 12: a fail retries at 5. The next fail
        // sets rankRange to 5 and matches at 5. Then comes another retry at 5, then rankRange 10,
        // and so on.
        if (errorCode == ErrorCode.NoRandomMatchFound) {
            if (rankRangeTryFindClosest < 5) {
                rankRangeTryFindClosest += 5;

                GameEngineSingleton<NetworkManager>.Instance.Match(rankRangeTryFindClosest);
            }
            else {
                rankRangeTryFindClosest = 0;
                rankRange += 5;

                RankDefinition rankDefinition = GameEngineSingleton<PlayerProfile>.Instance.rankDefinition;

                int rank = rankDefinition.xpToRank(GameEngineSingleton<PlayerAccount>.Instance.userProfile.xp);
                int maxRank = rankDefinition.maxRank;

                // Matching widens while at least one side of the spread stays inside the rank
                // scale. For rank 12 with a max of 50, rankRange 35 still matches, since 47 <= 50.
                // At 40, both 12 - 40 <= 0 and 52 > 50 hold, so a new room is created.
                if ((rank - rankRange) > 0 || (rank + rankRange) <= maxRank) {
                    GameEngineSingleton<NetworkManager>.Instance.Match(rankRange);
                }
                else {
                    GameEngineSingleton<NetworkManager>.Instance.MatchNewRoom();
                }
            }
        }
    }

    public override void OnNetworkRoomJoinFailed(int errorCode) {
        // A failed direct join is retried: revenge rejoins, and a random search restarts at spread
        // 0. A friend challenge is not retried.
        if (isRevenge) {
            TryMatchRevenge();
        }

        else {
            if (challengeRequest == null) {
                TryFindRoom();
            }
        }
    }

    public override void OnNetworkPlayerJoined(NetworkPlayer player) {
        // Only the opponent's join counts. The back button stays hidden through the fee countdown
        // that starts 0.4 seconds later, until EnableBack or a network loss shows it again.
        if (!player.isLocal) {
            opponentFound = true;

			if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay && autoPlayOpponentDisconnected) {
				Debug.LogError("MenuMatch::OnNetworkPlayerJoined, opponent has disconnected and is now reconnected!");
			}

            notificationsEnabled = false;
            audioSearch.Stop();
            GameEngineSingleton<GameEngineAudio>.Instance.PlayOneShot(clipStart);

            playerPreviewNodeOther1vs1.Set(player.name, player.rank, player.spriteProfilePicture, player.location);
            playerPreviewNodeOther1vs1.labelCoins.text = GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition.fee.ToString("N0");

            Invoke("EnableCountdown", 0.4f);

            buttonBack.gameObject.SetActive(false);
        }
    }

    /*
     * network events
     */

    public override void OnNetworkDisconnected() {
        // A network loss while open marks the local player as gone and stops listening. If the
        // menu accepts input, it returns to the main menu; otherwise only the back button comes
        // back.
        if (IsOpen) {
            if (GameEngineSingleton<NetworkManager>.Instance.localPlayer != null) {
                GameEngineSingleton<NetworkManager>.Instance.localPlayer.leftGame = true;
            }

            GameEngineSingleton<NetworkManager>.Instance.RemoveListener(this);

            if (IsInteractable()) {
                ShowMenu(menuMain);
            }

            else {
                buttonBack.gameObject.SetActive(true);
            }
        }
    }

    void ShowReturnedFee() {
        // Shows both fees back on the player labels, an empty pot and the pre-fee balance in the
        // header.
        canvasGroupPot.alpha = 1;

        string coinText = GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition.fee.ToString("N0");
        playerPreviewNodeOwn1vs1.labelCoins.text = coinText;
        playerPreviewNodeOther1vs1.labelCoins.text = coinText;
        labelPot.text = "0";

        menuHeader.SetCoinsLabel(initialCoins);
    }

    void ReturnFee() {
        // Reports the aborted match to the account as a finished event, with a match-end result
        // and zero scores marked as handled. The fee is shown as returned only in the first
        // callback; the second only hides the spinner and enables Back.
        if (!returnFeeInvoked) {
            returnFeeInvoked = true;

            MultiplayerResult multiplayerResult = new MultiplayerResult(MultiplayerResult.Reason.MatchEnd, 
                GameEngineSingleton<NetworkManager>.Instance.localPlayer,
                GameEngineSingleton<NetworkManager>.Instance.opponentPlayer, 0, 0, false);

            multiplayerResult.resultHandled = true;
            GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult = multiplayerResult;

            ShowSpinner();
            GameEngineSingleton<PlayerAccount>.Instance.FinishedEvent(
                GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition,
                GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult,
                () => {
                    StopCoinCounter();
                    ShowReturnedFee();
                    HideSpinner();

                    EnableBack();
                },
                () => {
                    HideSpinner();

                    EnableBack();
                });
        }
    }

    void StopCoinCounter() {
        // Stops the pot animation and cancels pending calls of the named steps, so a broken-up
        // match goes no further toward paying or starting.
        countdownEnabled = false;
        coinMoverOther.Reset();
        coinMoverOwn.Reset();
        CancelInvoke("PlayCoinAudio");
        CancelInvoke("PayEvent");
        CancelInvoke("EnableCountdown");
        CancelInvoke("TryStartEvent");
    }

    void EnableBack() {
        buttonBack.gameObject.SetActive(true);
    }

    public override void OnChatPrivateMessage(string sender, string message, Dictionary<string, object> messageData) {
        base.OnChatPrivateMessage(sender, message, messageData);

        if (GameEngineSingleton<NetworkManager>.Instance.opponentPlayer != null && sender == GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.playFabId) {
            if (message == "NoRevenge") {
                // to trigger winner calculation and delegation, simulate opponent is disconnected
                OnNetworkPlayerDisconnected(GameEngineSingleton<NetworkManager>.Instance.opponentPlayer);
            }
        }
    }

    public override void OnNetworkPlayerDisconnected(NetworkPlayer player) {
        // Before payment was invoked nothing was charged, so the fee is only shown as returned.
        // After the local player has paid, a gone local player keeps the fee shown as spent, and a
        // gone opponent goes through ReturnFee. With payment invoked but unpaid, only leftGame is
        // set, and the PayEvent callbacks see it.
        if (IsOpen) {
            player.leftGame = true;

            if (!payingInvoked) {
                ShowSpeechBubble(true, "Sorry, had to leave!");
                StopCoinCounter();
                ShowReturnedFee();

                EnableBack();
            }

            else if (GameEngineSingleton<NetworkManager>.Instance.localPlayer.paidFee) {
                if (GameEngineSingleton<NetworkManager>.Instance.localPlayer == null || GameEngineSingleton<NetworkManager>.Instance.localPlayer.leftGame) {
                    CancelAfterPaidComplete();
                }

                else if (GameEngineSingleton<NetworkManager>.Instance.opponentPlayer == null || GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.leftGame) {
                    ShowSpeechBubble(true, "Sorry, had to leave!");
                    StopCoinCounter();
                    ReturnFee();
                }
            }

			if (player == GameEngineSingleton<NetworkManager>.Instance.opponentPlayer) {
				autoPlayOpponentDisconnected = true;
			}
        }
    }

    public void ShowRandomPic() {
        // Range with ints excludes the upper bound, so the index runs from 0 to Length - 1.
        int index = UnityEngine.Random.Range(0, searchPics.Length);
        playerPreviewNodeOther1vs1.imagePreview.sprite = searchPics[index];

        timeBeforeNextSearchPic = 0.075f;
    }

    void ShowSpeechBubble(bool show, string text = null) {
        // Does nothing unless both bubble references are set. A null text keeps the previous text,
        // and the message sound plays only when showing.
        if (speechBubble != null && speechBubbleText != null) {
            speechBubble.gameObject.SetActive(show);
            speechBubbleText.enabled = show;

            if (text != null) {
                speechBubbleText.text = text;
            }

            if (show) {
                GameEngineSingleton<GameEngineAudio>.Instance.PlayOneShot(audioMessage);
            }
        }
    }
}
