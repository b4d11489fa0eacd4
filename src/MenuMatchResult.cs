/*
 * Runs the result screen after an online match: it drains the pot into the winner's coin label
 * (into both players' labels on a draw), reports the result to the account, checks whether another
 * entry can be paid, and arranges a rematch ("revenge") with the opponent through private chat
 * messages. OnMenuOpen resets the per-visit flags and, for a result not yet handled, calls
 * FinishEvent and schedules EnableCountdown one second later, after which Update drains the pot
 * frame by frame. FinishEvent's success callback runs CheckRevengeFundable, whose callbacks all
 * end in PostFundableCheck. While finishingEvent or checkingFunds is set, GoToMenu does nothing,
 * and a rematch start is cached and retried after the check or after a notification closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuMatchResult : Menu
{
	/// <summary>
	/// Found by name in Awake and used for every menu switch.
	/// </summary>
	private MenuManager menuManager;

    public MenuOnlineChallenges menuOnlineChallenges;
    public MenuGameMode menuGameModeSelect;
    public MenuMatch menuMatch;
    public Button buttonBack;

	private bool finishingEvent;

    public Text labelTotalPot;
    public PlayerMatchPreviewNode previewOwn;
    public PlayerMatchPreviewNode previewOther;

    /// <summary>
    /// Pot still shown in labelTotalPot: the prize, or twice the fee on a draw, counted down to
    /// zero by Update.
    /// </summary>
    public float potLeft;
    /// <summary>
    /// Kept as a float so the small per-frame amounts add up, then truncated to int for each label.
    /// </summary>
    public float coins;
    public float timeCountdown;

    public Image speechBubbleOther;
    public Text speechBubbleOtherText;

    public Image speechBubbleOwn;
    public Text speechBubbleOwnText;

    /// <summary>
    /// Seconds since the pot finished draining; CanShowBackButton waits until this passes 0.75.
    /// </summary>
    private float timeSinceCoinAnimation;

    private bool updateBubble;

    public AudioClip audioMessage;

    private bool revengeStarted;

    /// <summary>
    /// Amount drained per second, set to a third of the pot so the countdown lasts about three
    /// seconds (a prize of 900 drains at 300 per second).
    /// </summary>
    public float deductPot;
    public float increaseCoins;

    private bool finishedCoinAnimation;

    private bool checkingFunds;

    public int initialCoins;

    public int wonCoins;

    public AudioClip audioCoin;

    public bool countdownEnabled;

    public Button buttonRevenge;
    private bool opponentRequestedRevenge;
    private bool requestedRevenge;
    private bool revengeFundable;

    public CoinMover coinMoverOther;
    public CoinMover coinMoverOwn;

    public int lastRank;

    private bool opponentLeftResult;

    private bool cachedStartRevenge; //Used if revenge received while in progress, fill be called once progress complete
    private Menu cachedBackMenu; //Used if back clicked while in progress, filll be called once progress complete

    public override void Awake()
	{
		base.Awake();
        // GameObject.Find returns null when no active object has this name, so the scene needs an
        // active object named MenuManager.
        menuManager = GameObject.Find("MenuManager").GetComponent<MenuManager>();

        HideAllSpeechBubbles();
    }

    private void HideAllSpeechBubbles()
    {
        // The first argument picks the opponent's bubble when true and the player's own bubble
        // when false.
        ShowSpeechBubble(true, false);
        ShowSpeechBubble(false, false);
    }

    public void ResetCoinMovers()
    {
        coinMoverOther.Reset();
        coinMoverOwn.Reset();
    }

    private bool CanShowBackButton()
    {
        // Also gates the revenge button through UpdateRevengeButton, so neither button appears
        // during the animation, while a notification is up, or while a server call is pending.
        return !NotificationIsShown() && !countdownEnabled && finishedCoinAnimation && timeSinceCoinAnimation > 0.75f && !finishingEvent && !checkingFunds;
    }

    public override void OnMenuOpened()
    {
        base.OnMenuOpened();

        ResetCoinMovers();

        // The listener is removed again in OnMenuClosing, or earlier in GoToMenu.
        NetworkManager.Instance.AddListener(this);

		if(PlayerProfile.Instance.autoPlay)
		{
			Debug.Log("MenuMatchResult::OnOpenedMenu >>>>>>>>>>> Resume Message Queue");
		}

        // A revenge message that arrived before this menu opened is handled here, before the
        // message queue is resumed.
        if (NetworkManager.Instance.cachedRevengeMessage != null)
        {
			if(PlayerProfile.Instance.autoPlay)
			{
				Debug.Log("MenuMatchResult::OnOpenedMenu, cachedRevengeMessage: "+NetworkManager.Instance.cachedRevengeMessage);
			}
            HandleOpponentMessage(NetworkManager.Instance.cachedRevengeMessage);
        }

        NetworkManager.Instance.ResumeMessageQueue();
    }

    public override void OnMenuOpen()
    {
        base.OnMenuOpen();

        // The menu object is reused between matches, so every flag starts again from its default
        // on each open.
        revengeStarted = false;
        requestedRevenge = false;
        opponentRequestedRevenge = false;
        opponentLeftResult = false;
        finishedCoinAnimation = false;
        checkingFunds = false;
        finishingEvent = false;

        cachedStartRevenge = false;
        cachedBackMenu = null;

        timeSinceCoinAnimation = 0f;
        coins = 0f;

        revengeFundable = false;

        previewOwn.Set(false, true);
        previewOther.Set(true, true);

        HideAllSpeechBubbles();

        // The winner label goes on the player who won; on a draw neither label is shown.
        previewOwn.labelWinner.gameObject.SetActive(PlayerProfile.Instance.multiplayerResult.win && !PlayerProfile.Instance.multiplayerResult.draw);
        previewOther.labelWinner.gameObject.SetActive(!PlayerProfile.Instance.multiplayerResult.win && !PlayerProfile.Instance.multiplayerResult.draw);

        countdownEnabled = false;

        // FinishEvent sets resultHandled, so reopening the menu for the same result neither
        // replays the animation nor reports the result twice.
        if (!PlayerProfile.Instance.multiplayerResult.resultHandled)
        {
            buttonBack.gameObject.SetActive(false);

            Invoke("EnableCountdown", 1f);

            if (PlayerProfile.Instance.multiplayerResult.draw)
            {
                // On a draw the pot is both entry fees: a fee of 100 gives a pot of 200, and each
                // player counts up to 100.
                potLeft = PlayerProfile.Instance.selectedEventDefinition.fee * 2;
            }
            else
            {
                potLeft = PlayerProfile.Instance.selectedEventDefinition.prize;
            }
            previewOwn.labelCoins.text = "0";
            previewOther.labelCoins.text = "0";

            labelTotalPot.text = ((int)potLeft).ToString("N0");

            deductPot = potLeft / 3;

            menuHeader.FadeOutPanel(0.3f);

            FinishEvent();
        }

        buttonRevenge.gameObject.SetActive(false);
    }

    public override void OnMenuClosing()
    {
        base.OnMenuClosing();

		NetworkManager.Instance.RemoveListener(this);
    }

    public override void OnMenuClosed()
    {
        base.OnMenuClosed();

        HideAllSpeechBubbles();
    }

    public void OnBackClicked()
    {
		if(PlayerProfile.Instance.autoPlay && !IsOpen)
		{
			Debug.LogError("MenuMatchResult::OnBackClicked ----> This menu is not open!");
		}

        GameEngineSingleton<GameEngineAudio>.Instance.Click(false);

        // Cancels every pending Invoke on this menu, including EnableCountdown, the coin sound and
        // the delayed opponent reply.
        CancelInvoke();

        if (NetworkManager.Instance.IsConnected())
        {
            GoToMenu(menuOnlineChallenges);
        }
        else
        {
            GoToMenu(menuGameModeSelect);
        }
    }

    public void EnableCountdown()
    {
        countdownEnabled = true;

        // The coin sound repeats every 0.1 seconds until Update cancels it when the pot reaches
        // zero.
        InvokeRepeating("PlayCoinAudio", 0f, 0.1f);

        timeCountdown = 0;

        // Snapshot of the balance, so the header can show initialCoins plus the amount counted so
        // far.
        initialCoins = PlayerAccount.Instance.userProfile.coins;

        ResetCoinMovers();

        // Coins fly toward whoever receives them: both players on a draw, otherwise only the
        // winner.
        if (PlayerProfile.Instance.multiplayerResult.draw)
        {
            coinMoverOwn.Spawn(null, previewOwn.imagePreview.transform);
            coinMoverOther.Spawn(null, previewOther.imagePreview.transform);
        }
        else if (PlayerProfile.Instance.multiplayerResult.win)
        {
            coinMoverOwn.Spawn(null, previewOwn.imagePreview.transform);
        }
        else
        {
            coinMoverOther.Spawn(null, previewOther.imagePreview.transform);
        }
    }

    public override void StartRevenge()
    {
		if(PlayerProfile.Instance.autoPlay)
		{
			if(!IsOpen)
			{
				Debug.LogError("MenuMatchResult::StartRevenge, MenuMatchResult is no more open!!");
			}
		}

        // isRevenge is set by TryStartRevenge; revengeStarted then keeps TryStartRevenge from
        // starting the rematch a second time.
        if (NetworkManager.Instance.isRevenge)
        {
            revengeStarted = true;
            GoToMenu(menuMatch);
        }
    }

    public override void Update()
    {
        base.Update();

        if(PlayerProfile.Instance.autoPlay)
		{
			// Range(0,500) yields 0 to 499, so on each frame autoPlay presses back with a chance
			// of 1 in 500 and revenge with a chance of 19 in 500 (values 481 to 499).
			int randomChance = UnityEngine.Random.Range(0,500);
			if(randomChance == 1)
			{
				if (buttonBack.IsActive() && !NotificationIsShown() && !IsSpinnerActive()
					&& IsInteractable()
					&& !checkingFunds && !finishingEvent && IsOpen)
				{
					OnBackClicked();
					return;
				}
			}
			else if(randomChance > 480)
			{
				if (buttonRevenge.IsActive() && !NotificationIsShown() && !IsSpinnerActive()
					&& IsInteractable()
					&& !checkingFunds && !finishingEvent && IsOpen)
				{
					OnRevengeClicked();
					return;
				}
			}
		}

        UpdateRevengeButton();

        // Without a countdown the menu waits for the back button. During a countdown it moves
        // coins from the pot to the labels.
        if (!countdownEnabled)
        {
            timeSinceCoinAnimation += Time.deltaTime;

            if (CanShowBackButton())
            {
                if (!buttonBack.gameObject.GetActive())
                {
                    menuHeader.FadeInPanel(1f);
                    buttonBack.gameObject.SetActive(true);
                }
            }
        }
        else
        {
            potLeft -= deductPot * Time.deltaTime;
            if (PlayerProfile.Instance.multiplayerResult.draw)
            {
                // On a draw each player receives half of what leaves the pot. For a pot of 200,
                // deductPot is about 66.7, and after three seconds coins reaches 100, one fee.
                coins += deductPot * Time.deltaTime * 0.5f;
            }
            else
            {
                coins += deductPot * Time.deltaTime;
            }

            // The last frame overshoots, so potLeft is clamped. That makes the exact comparison
            // with zero below reachable.
            if (potLeft < 0)
            {
                potLeft = 0;
            }

            // Caps coins at the prize, or at the fee on a draw, since the float increments can
            // overshoot.
            int maxCoins = PlayerProfile.Instance.multiplayerResult.draw ? PlayerProfile.Instance.selectedEventDefinition.fee : PlayerProfile.Instance.selectedEventDefinition.prize;
            if (coins > maxCoins)
            {
                coins = maxCoins;
            }
            if (PlayerProfile.Instance.multiplayerResult.draw)
            {
                previewOwn.labelCoins.text = ((int)coins).ToString("N0");
                previewOther.labelCoins.text = ((int)coins).ToString("N0");

                menuHeader.SetCoinsLabel((int)(initialCoins + coins));
            }
            else if (PlayerProfile.Instance.multiplayerResult.win)
            {
                previewOwn.labelCoins.text = ((int)coins).ToString("N0");

                menuHeader.SetCoinsLabel((int)(initialCoins + coins));
            }
            else
            {
                previewOther.labelCoins.text = ((int)coins).ToString("N0");
            }

            labelTotalPot.text = ((int)potLeft).ToString("N0");

            // Ends the countdown: stops the sound and the coin movers, and resets
            // timeSinceCoinAnimation so the back button appears 0.75 seconds later.
            if (potLeft == 0)
            {
                timeCountdown = -1;

                CancelInvoke("PlayCoinAudio");

                // One second later, DisableCountdown shows the spinner if a server call is still
                // pending.
                Invoke("DisableCountdown", 1f);

                coinMoverOwn.Stop();
                coinMoverOther.Stop();

                countdownEnabled = false;

                finishedCoinAnimation = true;

                notificationsEnabled = true;

                timeSinceCoinAnimation = 0;
            }
        }
    }

    public void PlayCoinAudio()
    {
        GameEngineSingleton<GameEngineAudio>.Instance.PlayOneShot(audioCoin, false);
    }

    /// <summary>
    /// Passing null text keeps the previous text. The message sound plays whenever show is true and
    /// silent is false, even when the bubble references are unassigned.
    /// </summary>
    private void ShowSpeechBubble(bool other, bool show, string text = null, bool silent = false)
    {
        if (other && speechBubbleOther != null && speechBubbleOtherText != null)
        {
            speechBubbleOther.enabled = show;
            speechBubbleOtherText.enabled = show;
            if (text != null)
            {
                speechBubbleOtherText.text = text;
            }
        }
        else if (!other && speechBubbleOwn != null && speechBubbleOwnText != null)
        {
            speechBubbleOwn.enabled = show;
            speechBubbleOwnText.enabled = show;
            if (text != null)
            {
                speechBubbleOwnText.text = text;
            }
        }

        if (show && !silent)
        {
            GameEngineSingleton<GameEngineAudio>.Instance.PlayOneShot(audioMessage, false);
        }
    }

    public override void OnNetworkPlayerDisconnected(NetworkPlayer player)
    {
    }

    public override void OnNetworkDisconnected()
    {
        CancelInvoke();

        // GoToMenu below returns early while finishingEvent or checkingFunds is set, in which case
        // the menu stays open with the back button shown.
        buttonBack.gameObject.SetActive(true);

        GoToMenu(menuGameModeSelect);
    }

    private void GoToMenu(Menu menu)
    {
        // Navigation is ignored while the result is being reported or funds are being checked.
        if (checkingFunds || finishingEvent)
        {
            return;
        }
        
        // Leaving for any menu other than the match tells the opponent that no rematch will
        // happen.
        if (menu != menuMatch && NetworkManager.Instance.opponentPlayer != null)
        {
            NetworkManager.Instance.SendPrivateMessage(NetworkManager.Instance.opponentPlayer.playFabId, "NoRevenge", null, false);
        }

        if (checkingFunds)
        {
            cachedBackMenu = menu;
            ShowSpinner();
        }
        else if (NotificationIsShown())
        {
            // The destination is remembered so that OnMenuPopped can navigate again once the
            // notification closes.
            cachedBackMenu = menu;
        }
        else
        {
            // When leaving directly, timers stop and network messages are no longer delivered to
            // this menu.
            CancelInvoke();

            NetworkManager.Instance.RemoveListener(this);
        }

        menuManager.ShowMenu(menu);
    }

    public void OnRevengeClicked()
    {
        // Only one request is sent per visit, and only while an opponent is known.
        if (!requestedRevenge && NetworkManager.Instance.opponentPlayer != null)
        {
            GameEngineSingleton<GameEngineAudio>.Instance.Click(false);

            NetworkManager.Instance.SendPrivateMessage(NetworkManager.Instance.opponentPlayer.playFabId, "Revenge");

            requestedRevenge = true;

            ShowSpeechBubble(false, true, "I want to play again");

            // After 0.25 to 0.75 seconds, the opponent's current stance is shown and a start is
            // attempted.
            Invoke("InvokeDelayedOpponentRevenge", UnityEngine.Random.Range(0.25f, 0.75f));
        }
    }

    private void InvokeDelayedOpponentRevenge()
    {
        if (opponentLeftResult)
        {
            // The bubbles here are silent because HandleOpponentMessage already played the sound
            // when the message arrived.
            ShowSpeechBubble(true, true, "I can't play anymore", true);
        }
        else if (opponentRequestedRevenge)
        {
            ShowSpeechBubble(true, true, "I want to play again!", true);
        }

        TryStartRevenge();
    }

    /// <summary>
    /// Only "Revenge" and "NoRevenge" are acted on; null and any other text are ignored.
    /// </summary>
    private void HandleOpponentMessage(string message)
    {
        if(message != null)
        {
            if (message == "Revenge")
            {
                opponentRequestedRevenge = true;

                ShowSpeechBubble(true, true, "I want to play again!");

                // When the player has already asked, both sides now agree, so a start is
                // attempted.
                if (requestedRevenge)
                {
                    TryStartRevenge();
                }
            }
            else if (message == "NoRevenge")
            {
                opponentLeftResult = true;

                // A refusal is only shown if the player has asked; otherwise the opponent's bubble
                // is hidden.
                if (requestedRevenge)
                {
                    ShowSpeechBubble(true, true, "I can't play anymore");
                }
                else
                {
                    ShowSpeechBubble(true, false);
                }
            }
        }
    }

    public override void OnChatPrivateMessage(string sender, string message, Dictionary<string, object> messageData)
    {
        base.OnChatPrivateMessage(sender, message, messageData);

        // Private messages from anyone other than the current opponent are passed to the base
        // class only.
        if (NetworkManager.Instance.opponentPlayer != null && sender == NetworkManager.Instance.opponentPlayer.playFabId)
        {
            HandleOpponentMessage(message);
        }
    }

    private void TryStartRevenge()
    {
        if (!revengeStarted)
        {
            // During the funds check the start is cached and the spinner shown, and
            // PostFundableCheck calls this again afterwards.
            if (checkingFunds)
            {
                cachedStartRevenge = true;
                ShowSpinner();
            }
            else if (IsOpen && requestedRevenge && opponentRequestedRevenge && !opponentLeftResult)
            {
                NetworkManager.Instance.isRevenge = true;

                // An open notification defers the start until OnMenuPopped retries it.
                if (!NotificationIsShown())
                {
                    StartRevenge();
                }
                else
                {
                    cachedStartRevenge = true;
                }
            }
        }
    }

    private void UpdateRevengeButton()
    {
        // The revenge button shows only if another entry can be paid, the player has not asked
        // yet, and the back button conditions hold.
        buttonRevenge.gameObject.SetActive(revengeFundable && !requestedRevenge && CanShowBackButton());
    }

    public void CheckRevengeFundable()
    {
        checkingFunds = true;

        // Of the three callbacks, only the first marks the rematch as fundable, and all three end
        // in PostFundableCheck.
        PlayerAccount.Instance.PrepareStartEvent(PlayerProfile.Instance.selectedEventDefinition, delegate
        {
            revengeFundable = true;
            PostFundableCheck();
        },
        delegate
        {
            PostFundableCheck();
        },
        delegate
        {
            PostFundableCheck();
        });
    }

    private void PostFundableCheck()
    {
        checkingFunds = false;
        HideSpinner();

        // If another entry cannot be paid, the opponent is told that no rematch will happen.
        if (!revengeFundable && NetworkManager.Instance.IsConnected() && NetworkManager.Instance.opponentPlayer != null)
        {
            NetworkManager.Instance.SendPrivateMessage(NetworkManager.Instance.opponentPlayer.playFabId, "NoRevenge", null, false);
        }

        // A cached back navigation takes precedence over a cached rematch start.
        if (cachedBackMenu != null)
        {
            GoToMenu(cachedBackMenu);
        }
        else if (cachedStartRevenge)
        {
            TryStartRevenge();
        }
    }


    private void FinishEvent()
    {
        finishingEvent = true;

        // The flag is set before the server call, so a failed report is not retried when the menu
        // reopens.
        PlayerProfile.Instance.multiplayerResult.resultHandled = true;

        // Success moves on to the funds check. Failure only clears finishingEvent, leaving
        // revengeFundable false, so the revenge button stays hidden.
        PlayerAccount.Instance.FinishedEvent(PlayerProfile.Instance.selectedEventDefinition, PlayerProfile.Instance.multiplayerResult,
        delegate
        {
            HideSpinner();
            finishingEvent = false;

            CheckRevengeFundable();
        },
        delegate
        {
            HideSpinner();
            finishingEvent = false;
        });
    }

    public void DisableCountdown()
    {
        if (finishingEvent || checkingFunds)
        {
            ShowSpinner();
        }
    }

    /// <summary>
    /// When a notification closes, the deferred actions run in order: a disconnect returns to mode
    /// selection, then a cached rematch start, then a cached back navigation, and otherwise an
    /// unfunded rematch is checked again.
    /// </summary>
    public override void OnMenuPopped(GameEngineMenu menu)
    {
        base.OnMenuPopped(menu);

        if (NotificationIsMenu(menu) && !NotificationIsShown())
        {
            if (!NetworkManager.Instance.IsConnected())
            {
                GoToMenu(menuGameModeSelect);
            }
            else if(cachedStartRevenge)
            {
                TryStartRevenge();
            }
            else if(cachedBackMenu)
            {
                GoToMenu(cachedBackMenu);
            }
            else if (!revengeFundable)
            {
                // The back button is hidden while the funds check runs again, and Update shows it
                // once CanShowBackButton holds.
                buttonBack.gameObject.SetActive(false);

                menuHeader.FadeOutPanel(0.3f);

                CheckRevengeFundable();
            }
        }
    }
}
