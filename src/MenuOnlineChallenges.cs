/*
 * Runs the online match-selection menu. The player picks a game mode on one snap scroll view, and
 * that rebuilds a second scroll view holding the mode's events. Picking an event joins that
 * event's network lobby, which is what lets the Play button become active. The selection lives in
 * selectedGameMode, selectedEvent and their nodes, and VerifySelection turns that state, plus
 * whichever panel is visible, into the Next button's state and label. Starting goes through
 * PlayerAccount.PrepareStartEvent, whose success callback copies the selection into PlayerProfile
 * and opens the match menu. A friends panel can issue a challengeRequest that later steers event
 * selection, and autoPlay drives clicks on random timers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// IsOpen, IsInteractable, ShowSpinner, HideSpinner, NotificationIsShown and notificationsEnabled
/// come from the Menu base class. Every menu switch below goes through menuManager.ShowMenu.
/// </summary>
public class MenuOnlineChallenges : Menu
{
    public Menu menuGameModeSelect;
    public Menu menuMain;
    public MenuShop menuItems;
    public MenuMatch menuMatch;
    public MenuFriends menuFriends;

    /// <summary>
    /// Found by object name in Awake, so the scene must contain an object named MenuManager that
    /// carries a MenuManagerMainScene component.
    /// </summary>
    MenuManagerMainScene menuManager;

    public Text menuHeaderText;

    /// <summary>
    /// Both prefabs are instantiated once per entry each time the mode list or the event list is
    /// rebuilt.
    /// </summary>
    public PanelGameModeNode prefabGameModeNode;
    public PanelEventNode prefabEventNode;

    /// <summary>
    /// Set only in OnGameModeSelected, from the page the mode scroll view reports.
    /// </summary>
    [HideInInspector]
    public GameModeDefinition selectedGameMode;

    /// <summary>
    /// Set in OnEventSelected and cleared in OnGameModeSelected when the chosen mode has no events.
    /// Switching to a mode that does have events leaves the previous event here until the event
    /// scroll view reports a page.
    /// </summary>
    [HideInInspector]
    public EventDefinition selectedEvent;

    [HideInInspector]
    public PanelGameModeNode selectedGameModeNode;

    [HideInInspector]
    public PanelEventNode selectedEventNode;

    /// <summary>
    /// Their onPageChange events, wired in Awake, are the only path that assigns a node to
    /// selectedGameModeNode or selectedEventNode.
    /// </summary>
    public GameEngineSnapScrollView scrollViewGameModes;
    public GameEngineSnapScrollView scrollViewEvents;

    public Button buttonNext;
    public Button buttonNextFriends;

    public Text buttonLabelNext;

    public Text labelGameMode;
    public Text labelGameModeSmall;
    public Text labelEvent;
    public Text labelEventSmall;

    public Transform panelEventSelect;
    public Transform panelGameModeSelect;
    public Transform panelComingSoon;

    public RectTransform panelWelcome;

    public Dialog prefabDialog;

    /// <summary>
    /// The friends, welcome and coming-soon panels start hidden. OnMenuOpened then chooses between
    /// the welcome panel and the mode list.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        menuManager = GameObject.Find("MenuManager").GetComponent<MenuManagerMainScene>();

        scrollViewGameModes.onPageChange += OnGameModeSelected;
        scrollViewEvents.onPageChange += OnEventSelected;

        panelFriends.gameObject.SetActive(false);
        panelWelcome.gameObject.SetActive(false);
        panelComingSoon.gameObject.SetActive(false);
    }

    /// <summary>
    /// Rebuilds one node per online game mode and scrolls to the last played mode. For modes A, B
    /// and C with B last played, it scrolls to index 1. When a challenge is pending it scrolls to
    /// index 0 instead.
    /// </summary>
    void ShowGameModes()
    {
        int indexToScrollTo = 0;

        labelGameModeSmall.text = "SELECT";

        labelEvent.text = "EVENT";
        labelEventSmall.text = "SELECT";

        panelWelcome.gameObject.SetActive(false);

        panelGameModeSelect.gameObject.SetActive(true);
        panelEventSelect.gameObject.SetActive(true);

        // Old nodes are destroyed first, so reopening the list does not stack duplicates.
        GameEngineMisc.DestroyChildGameObjects(scrollViewGameModes.content);

        List<GameModeDefinition> gameModeDefinitions = GameEngineSingleton<PlayerProfile>.Instance.onlineGameModeDefinitions;

        int index = 0;

        foreach (GameModeDefinition gameModeDefinition in gameModeDefinitions)
        {
            PanelGameModeNode node = Instantiate(prefabGameModeNode.gameObject).GetComponent<PanelGameModeNode>();
            node.gameModeDefinition = gameModeDefinition;
            node.transform.SetParent(scrollViewGameModes.content, false);

            // If the last played name matches more than one definition, the later index wins,
            // because the loop keeps overwriting indexToScrollTo.
            if (gameModeDefinition.gameModeName == GameEngineSingleton<PlayerProfile>.Instance.GetLastPlayedGameMode())
            {
                indexToScrollTo = index;
            }
            index++;
        }

        // Content is rebuilt after every node is parented and before ScrollTo, so the scroll
        // view's pages include the new nodes.
        scrollViewGameModes.RebuildContent();

        if (challengeRequest != null)
        {
            indexToScrollTo = 0;
        }

        scrollViewGameModes.ScrollTo(indexToScrollTo, false);
    }

    /// <summary>
    /// Hides every selection panel except the welcome panel and blanks the mode and event labels.
    /// </summary>
    void ShowWelcome()
    {
        labelGameModeSmall.text = string.Empty;

        labelEvent.text = string.Empty;
        labelEventSmall.text = string.Empty;

        panelWelcome.gameObject.SetActive(true);
        panelGameModeSelect.gameObject.SetActive(false);
        panelEventSelect.gameObject.SetActive(false);
        panelFriends.gameObject.SetActive(false);
        panelComingSoon.gameObject.SetActive(false);
        buttonNextFriends.gameObject.SetActive(false);

        // With the welcome panel active, VerifySelection makes Next interactable with the label
        // CONTINUE. Because the friends panel is hidden, it shows the friends button again but
        // leaves it non-interactable.
        VerifySelection("CONTINUE", string.Empty);
    }

    /// <summary>
    /// These buttons are visible only in debug builds, which is decided each time the menu opens.
    /// </summary>
    public Button[] buttonsSimulate;

    /// <summary>
    /// Leaves any network room and clears returnToMenuAfterGame and challengeRequest. Any
    /// challengeRequest that OnMenuOpened finds must therefore have been assigned after this method
    /// runs.
    /// </summary>
    public override void OnMenuOpening()
    {
        base.OnMenuOpening();

        GameEngineSingleton<NetworkManager>.Instance.LeaveRoom();

        GameEngineSingleton<PlayerProfile>.Instance.returnToMenuAfterGame = null;

        challengeRequest = null;

        foreach (Button button in buttonsSimulate)
        {
            button.gameObject.SetActive(GameEngineSingleton<GameEngineDebug>.Instance.isDebugBuild);
        }
    }

    /// <summary>
    /// If a re-login is required, the menu hands over to the main menu before registering as a
    /// network listener or subscribing to onReLoginRequired, so neither registration happens on
    /// that path.
    /// </summary>
    public override void OnMenuOpened()
    {
        base.OnMenuOpened();

        if (SanityCheck() == false)
        {
            menuManager.ShowMenu(menuMain);
            return;
        }

        GameEngineSingleton<NetworkManager>.Instance.AddListener(this);

        // The welcome panel appears only for a player with no last played mode and no pending
        // challenge. Every other case goes straight to the mode list.
        if (GameEngineSingleton<PlayerProfile>.Instance.GetLastPlayedGameMode() == null && challengeRequest == null)
        {
            ShowWelcome();
        }
        else
        {
            ShowGameModes();
        }

        GameEngineSingleton<NetworkManager>.Instance.isRevenge = false;

        // Focus moves to Next and notifications are enabled only when no challenge is pending.
        if (challengeRequest == null)
        {
            if (buttonNext.interactable == true)
            {
                GameEngineSingleton<GameEngineInput>.Instance.selectedGameObject = buttonNext.gameObject;
            }

            notificationsEnabled = true;
        }

        // Under autoPlay, Range(0, 100) yields 0 to 99, so values 0 to 4 (5 percent of openings)
        // schedule a friends-panel click after 0.1 to 3 seconds.
        if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay == true)
        {
            if (UnityEngine.Random.Range(0, 100) < 5)
            {
                if (IsInteractable() == true)
                {
                    Invoke("OnPlayWithFriendClicked", UnityEngine.Random.Range(0.1f, 3f));
                }
            }
        }

        // Unsubscribed again in OnMenuClose and in the three simulate-result callbacks.
        PlayerAccount.onReLoginRequired += OnReLoginRequired;
    }

    /// <summary>
    /// Its data["EventID"] is cast to string and compared with event IDs when building, selecting
    /// and starting events. It is set when challenging an online friend, cleared in OnMenuOpening
    /// and handed to menuMatch when a match starts.
    /// </summary>
    public GameEngineChallengeRequest challengeRequest;

    /// <summary>
    /// Steers the menu toward the challenge's event. From the welcome panel it only shows the mode
    /// list, which scrolls to index 0 because a challenge is pending. From the friends panel it
    /// first switches back to event selection.
    /// </summary>
    public void ChallengeRequest()
    {
        if (panelWelcome.gameObject.activeSelf == true)
        {
            ShowGameModes();
            return;
        }
        else if (panelFriends.gameObject.activeSelf == true)
        {
            panelFriends.gameObject.SetActive(false);
            panelEventSelect.gameObject.SetActive(true);
            buttonNextFriends.gameObject.SetActive(true);
            VerifySelection("PLAY", "JOINING...");
        }

        // For a selected mode other than OneVsOne it only scrolls the mode list to index 0, the
        // page ShowGameModes also picks for a challenge.
        if (selectedGameMode.gameMode != GameMode.OneVsOne)
        {
            scrollViewGameModes.ScrollTo(0, false);
        }
        else
        {
            // i follows each child's position in content and serves as the page index for
            // ScrollTo.
            int i = 0;
            foreach (Transform t in scrollViewEvents.content)
            {
                PanelEventNode node = t.GetComponent<PanelEventNode>();

                if (node.eventDefinition.eventID == (string)(challengeRequest.data["EventID"]))
                {
                    // If the matching node is already selected with its lobby joined, the match
                    // starts at once. If it is selected but its lobby is not joined, the lobby is
                    // joined now. If it is not selected, the list scrolls to it, and selection
                    // then runs through onPageChange.
                    if (selectedEventNode == node)
                    {
                        if (selectedEventNode.eventDefinition.joinedLobby)
                        {
                            // An event locked for this player is not started.
                            if (!selectedEventNode.isLocked)
                            {
                                OnNextClicked();
                            }
                        }
                        else
                        {
                            JoinEventLobby(selectedEventNode.eventDefinition);
                            OnNetworkLobbyStatisticsUpdated();
                        }
                    }
                    else
                    {
                        scrollViewEvents.ScrollTo(i, false);
                    }
                }
                i++;
            }
        }
    }

    /// <summary>
    /// Returns false exactly when PlayerAccount reports that a re-login is required.
    /// </summary>
    bool SanityCheck()
    {
        if (GameEngineSingleton<PlayerAccount>.Instance.IsReLoginRequired(true) == true)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only the re-login handler is removed here. The network listener is removed in OnMenuClosing.
    /// </summary>
    public override void OnMenuClose()
    {
        base.OnMenuClose();

        PlayerAccount.onReLoginRequired -= OnReLoginRequired;
    }

    public override void OnMenuClosing()
    {
        base.OnMenuClosing();

        GameEngineSingleton<NetworkManager>.Instance.RemoveListener(this);
    }

    /// <summary>
    /// Rebuilds the event nodes for selectedGameMode. Without a mode, it stops after clearing,
    /// which leaves the list empty.
    /// </summary>
    public void BuildEventNodes()
    {
        GameEngineMisc.DestroyChildGameObjects(scrollViewEvents.content);

        int indexToScrollTo = 0;

        if (selectedGameMode == null)
        {
            return;
        }

        labelEvent.text = "EVENT";
        labelEventSmall.text = "SELECT";
        // This label is provisional. RebuildGameMode calls VerifySelection right after this
        // method, and that sets the final label.
        buttonLabelNext.text = "PLAY";

        List<EventDefinition> eventDefinitions = selectedGameMode.eventDefinitions;

        int index = 0;

        int playerRank = GameEngineSingleton<PlayerAccount>.Instance.userProfile.rank;

        foreach (EventDefinition eventDefinition in eventDefinitions)
        {
            // Disabled events get no node, and index counts only created nodes, so indexToScrollTo
            // always matches a page. For E1 (disabled), E2 and E3 with E3 last played, E3 sits at
            // index 1.
            if (eventDefinition.disabled == true)
            {
                continue;
            }

            PanelEventNode node = Instantiate(prefabEventNode.gameObject).GetComponent<PanelEventNode>();
            node.gameModeDefinition = selectedGameMode;
            node.eventDefinition = eventDefinition;
            node.transform.SetParent(scrollViewEvents.content, false);

            // Without a challenge, the last played event for this mode is the scroll target. With
            // a challenge, the event named by its EventID is the target, and the last played event
            // is ignored.
            if (eventDefinition.eventID == GameEngineSingleton<PlayerProfile>.Instance.GetLastPlayedEvent(selectedGameMode) && challengeRequest == null)
            {
                indexToScrollTo = index;
            }
            else if (challengeRequest != null)
            {
                if (eventDefinition.eventID == (string)(challengeRequest.data["EventID"]))
                {
                    indexToScrollTo = index;
                }
            }

            // For example, a player of rank 4 sees an event with lockRank 5 as locked, while rank
            // 5 unlocks it.
            node.isLocked = (playerRank < eventDefinition.lockRank);

            index++;

            if (node.isLocked == false)
            {
                // Clicking an unlocked node acts like Play, but only while Next is active and
                // interactable, which means its lobby has been joined.
                node.buttonEventNode.onClick.AddListener(() => { if (buttonNext.IsActive() == true && buttonNext.interactable == true) OnNextClicked(); });
            }
        }

        scrollViewEvents.RebuildContent();

        scrollViewEvents.ScrollTo(indexToScrollTo, false);
    }

    /// <summary>
    /// Ignored while the menu is closed and when the reported page is already the selected node.
    /// </summary>
    public void OnEventSelected(int index, Transform selectedPage)
    {
        if (IsOpen == false)
        {
            return;
        }

        if (selectedEventNode == selectedPage.GetComponent<PanelEventNode>())
        {
            return;
        }

        // If the page has no PanelEventNode, selectedEventNode becomes null and selectedEvent
        // keeps its previous value.
        selectedEventNode = selectedPage.GetComponent<PanelEventNode>();

        if (selectedEventNode != null)
        {
            if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay == true)
            {
                Debug.Log("MenuOnlineChallenges::OnEventSelected, selectedEventNode: " + (selectedEventNode == null ? "<null>" : selectedEventNode.name));
            }

            selectedEvent = selectedPage.GetComponent<PanelEventNode>().eventDefinition;

            if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay == true)
            {
                Debug.Log("MenuOnlineChallenges::OnEventSelected, selectedEvent is: " + (selectedEvent == null ? "<null>" : selectedEvent.name));
            }

            selectedEventNode.Refresh();
        }

        // Records the event as last played for this mode and clears joinedLobby. Play therefore
        // stays disabled until OnNetworkLobbyJoined confirms this event's lobby.
        if (this.selectedEvent != null)
        {
            GameEngineSingleton<PlayerProfile>.Instance.SetLastPlayedEvent(selectedEvent, selectedGameMode);
            selectedEvent.joinedLobby = false;
        }

        VerifySelection("PLAY", "JOINING...");

        // When the connection is not ready yet, the join waits for OnNetworkConnectedMaster. The
        // statistics refresh shows a player count before any lobby update arrives.
        if (selectedEvent != null && GameEngineSingleton<NetworkManager>.Instance.IsConnectedAndReady() == true)
        {
            JoinEventLobby(selectedEvent);
            OnNetworkLobbyStatisticsUpdated();
        }
    }

    public void OnShowRewardsClicked()
    {
        GameEngineSingleton<GameEngineAudio>.Instance.Click();

        menuManager.ShowMenu(menuItems);
    }

    /// <summary>
    /// Unlike OnEventSelected, this runs even while the menu is closed. It saves the mode as last
    /// played and rebuilds its events before the panels are switched.
    /// </summary>
    public void OnGameModeSelected(int index, Transform selectedPage)
    {
        if (selectedGameModeNode == selectedPage.GetComponent<PanelGameModeNode>())
        {
            return;
        }

        selectedGameModeNode = selectedPage.GetComponent<PanelGameModeNode>();
        selectedGameMode = selectedPage.GetComponent<PanelGameModeNode>().gameModeDefinition;
        selectedGameModeNode.Refresh();

        GameEngineSingleton<PlayerProfile>.Instance.SetLastPlayedGameMode(selectedGameMode);

        RebuildGameMode();

        // A mode with zero events shows the coming-soon panel, drops the event selection and
        // labels Next as LOCKED.
        if (selectedGameMode != null && selectedGameMode.eventDefinitions.Count == 0)
        {
            panelComingSoon.gameObject.SetActive(true);
            panelEventSelect.gameObject.SetActive(false);
            panelFriends.gameObject.SetActive(false);
            selectedEvent = null;
            selectedEventNode = null;
            VerifySelection("LOCKED", "LOCKED");
        }
        else
        {
            panelComingSoon.gameObject.SetActive(false);
            panelFriends.gameObject.SetActive(false);
            panelEventSelect.gameObject.SetActive(true);
            VerifySelection("PLAY", "JOINING...");
        }
    }

    /// <summary>
    /// Rebuilds the event list, then refreshes Next. selectedEvent may still hold the previous
    /// mode's event here, in which case the disabled label reads JOINING... instead of PLAY.
    /// </summary>
    public void RebuildGameMode()
    {
        BuildEventNodes();

        if (selectedEvent != null)
        {
            VerifySelection("PLAY", "JOINING...");
        }
        else
        {
            VerifySelection("PLAY", "PLAY");
        }
    }

    /// <summary>
    /// The first matching case wins. The welcome panel enables Next. A missing mode, event or node
    /// disables both buttons, and so does an unjoined lobby. A locked node disables both and forces
    /// the LOCKED label. Otherwise both buttons are enabled. The label is ok when Next is
    /// interactable and locked when it is not. For example, after OnNetworkLobbyJoined passes PLAY
    /// and WAITING... for an unlocked event, Next reads PLAY.
    /// </summary>
    void VerifySelection(string ok, string locked)
    {
        if (buttonNext == null)
        {
            return;
        }

        // While the friends panel is open, Next acts as Back, so the separate friends button is
        // hidden.
        if (panelFriends.gameObject.activeSelf == true)
        {
            buttonNextFriends.gameObject.SetActive(false);
        }
        else
        {
            buttonNextFriends.gameObject.SetActive(true);
        }

        if (panelWelcome.gameObject.activeSelf == true)
        {
            buttonNext.interactable = true;
            buttonNextFriends.interactable = false;
        }
        else if (selectedEvent == null || selectedGameMode == null || selectedEventNode == null)
        {
            buttonNext.interactable = false;
            buttonNextFriends.interactable = false;
        }
        else if (selectedEvent != null && selectedEvent.joinedLobby == false)
        {
            buttonNext.interactable = false;
            buttonNextFriends.interactable = false;
        }
        else if (selectedEventNode.isLocked == true)
        {
            buttonNext.interactable = false;
            buttonNextFriends.interactable = false;
            locked = "LOCKED";
        }
        else
        {
            buttonNext.interactable = true;
            buttonNextFriends.interactable = true;
        }

        if (buttonNext.interactable == true)
        {
            buttonLabelNext.text = ok;
        }
        else
        {
            buttonLabelNext.text = locked;
        }
    }

    /// <summary>
    /// Under autoPlay, the click retries in 1 to 2 seconds while the menu or Next is not
    /// interactable. From the welcome panel it only shows the mode list. It stops when the network
    /// is disconnected. After that check, the welcome panel advances to the mode list and the
    /// friends panel returns to event selection. Any other state starts the selected event.
    /// </summary>
    public void OnNextClicked()
    {
        if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay == true)
        {
            Debug.Log("MenuOnlineChallenges::OnNextClicked, IsInteractable: " + IsInteractable());

            if (IsInteractable() == true)
            {
                if (buttonNext.interactable == false)
                {
                    Invoke("OnNextClicked", UnityEngine.Random.Range(1f, 2f));
                    return;
                }

                if (panelWelcome.gameObject.activeSelf == true)
                {
                    ShowGameModes();
                    return;
                }
                else
                {
                    if (GameEngineSingleton<NetworkManager>.Instance.IsConnected() == false)
                    {
                        return;
                    }
                }
            }
            else
            {
                Invoke("OnNextClicked", UnityEngine.Random.Range(1f, 2f));
                return;
            }
        }

        GameEngineSingleton<GameEngineAudio>.Instance.Click();

        if (panelWelcome.gameObject.activeSelf == true)
        {
            ShowGameModes();

            if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay == true)
            {
                Invoke("OnNextClicked", UnityEngine.Random.Range(1f, 2f));
            }
        }
        else
        {
            if (panelFriends.gameObject.activeSelf == true)
            {
                panelFriends.gameObject.SetActive(false);
                panelEventSelect.gameObject.SetActive(true);
                buttonNextFriends.gameObject.SetActive(true);
                VerifySelection("PLAY", "JOINING...");

                if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay == true)
                {
                    Invoke("OnNextClicked", UnityEngine.Random.Range(1f, 2f));
                }
            }
            else
            {
                StartSelectedEvent();
            }
        }
    }

    /// <summary>
    /// Needs both a mode and an event. The spinner stays up until PrepareStartEvent calls one of
    /// the three callbacks, and each of them hides it first.
    /// </summary>
    public void StartSelectedEvent()
    {
        if (selectedGameMode == null || selectedEvent == null)
        {
            return;
        }

        ShowSpinner();

        GameEngineSingleton<PlayerAccount>.Instance.PrepareStartEvent(selectedEvent, OnReadyToStartEvent, OnInsufficientCoins, OnError);
    }

    /// <summary>
    /// The entry autoPlay picks while building the friends list. It is reset each time the friends
    /// panel opens.
    /// </summary>
    FriendEntry autoPlayChallengeEntry = null;

    /// <summary>
    /// Swaps event selection for the friends panel. Next is relabelled BACK, and OnNextClicked's
    /// friends branch handles that case.
    /// </summary>
    public void OnPlayWithFriendClicked()
    {
        autoPlayChallengeEntry = null;

        panelFriends.gameObject.SetActive(true);
        panelEventSelect.gameObject.SetActive(false);
        buttonNextFriends.gameObject.SetActive(false);

        buttonLabelNext.text = "BACK";

        RebuildFriends();
    }

    /// <summary>
    /// Proceeds only while the menu is open, retrying every second as long as a notification is
    /// showing. It copies the selection into PlayerProfile, cancels pending invokes such as
    /// autoPlay clicks, and stops listening before opening the match menu.
    /// </summary>
    public void OnReadyToStartEvent()
    {
        HideSpinner();

        if (IsOpen == true)
        {
            if (NotificationIsShown() == true)
            {
                Invoke("OnReadyToStartEvent", 1f);
            }
            else
            {
                GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition = selectedEvent;
                GameEngineSingleton<PlayerProfile>.Instance.selectedGameModeDefinition = selectedGameMode;
                GameEngineSingleton<PlayerProfile>.Instance.selectedLevelDefinition = selectedEvent.levelDefinition;

                CancelInvoke();

                GameEngineSingleton<NetworkManager>.Instance.RemoveListener(this);

                menuManager.ShowMenu(menuMatch);
                // The challenge is handed over after ShowMenu returns, so anything MenuMatch does
                // synchronously inside ShowMenu still sees its previous challengeRequest.
                menuMatch.challengeRequest = challengeRequest;
            }
        }
    }

    /// <summary>
    /// Opens the shop with an insufficient-coins message, but only if this menu is still open when
    /// the callback arrives.
    /// </summary>
    public void OnInsufficientCoins()
    {
        HideSpinner();

        if (IsOpen == false)
        {
            return;
        }

        menuManager.ShowMenu(menuItems);
        menuItems.ShowCurrency("CN", "Insufficient coins");
    }

    /// <summary>
    /// autoPlay may only go back while the menu is open and interactable.
    /// </summary>
    public void OnBackClicked()
    {
        if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay == true)
        {
            if (IsInteractable() == false || IsOpen == false)
            {
                return;
            }
        }

        GameEngineSingleton<GameEngineAudio>.Instance.Click();

        BackToMenu(menuGameModeSelect);
    }

    /// <summary>
    /// Cancelling invokes keeps scheduled autoPlay clicks from firing after the menu has been left.
    /// </summary>
    void BackToMenu(Menu menu)
    {
        SaveSelection();

        CancelInvoke();

        GameEngineSingleton<NetworkManager>.Instance.RemoveListener(this);

        menuManager.ShowMenu(menu);
    }

    public void OnOptionsClicked()
    {
        GameEngineSingleton<GameEngineAudio>.Instance.Click();
    }

    public void SaveSelection()
    {
    }

    /// <summary>
    /// Debug path that skips matchmaking. It copies the selection, asks for the match-result menu
    /// after the game, and calls StartEvent directly instead of PrepareStartEvent. The simulate
    /// callback then stores a fabricated result.
    /// </summary>
    public void SimulateWin()
    {
        GameEngineSingleton<GameEngineAudio>.Instance.Click();

        GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition = selectedEvent;
        GameEngineSingleton<PlayerProfile>.Instance.selectedGameModeDefinition = selectedGameMode;
        GameEngineSingleton<PlayerProfile>.Instance.selectedLevelDefinition = selectedEvent.levelDefinition;
        GameEngineSingleton<PlayerProfile>.Instance.returnToMenuAfterGame = "MenuMatchResult";

        ShowSpinner();

        GameEngineSingleton<PlayerAccount>.Instance.StartEvent(GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition, OnReadyToStartSimulateWin, OnInsufficientCoins, OnError);
    }

    public void SimulateDraw()
    {
        GameEngineSingleton<GameEngineAudio>.Instance.Click();

        GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition = selectedEvent;
        GameEngineSingleton<PlayerProfile>.Instance.selectedGameModeDefinition = selectedGameMode;
        GameEngineSingleton<PlayerProfile>.Instance.selectedLevelDefinition = selectedEvent.levelDefinition;
        GameEngineSingleton<PlayerProfile>.Instance.returnToMenuAfterGame = "MenuMatchResult";

        ShowSpinner();

        GameEngineSingleton<PlayerAccount>.Instance.StartEvent(GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition, OnReadyToStartSimulateDraw, OnInsufficientCoins, OnError);
    }

    /// <summary>
    /// Stores a Simulate result with random scores and loads the scene named by
    /// SceneManagerHelper.ActiveSceneName. Before that it drops both subscriptions, because
    /// OnMenuClose may not run on this path.
    /// </summary>
    public void OnReadyToStartSimulateWin()
    {
        HideSpinner();

        // Win: localScore 5000 to 9999 and opponentScore 1000 to 3999, for example 7000 and 2500.
        int localScore = UnityEngine.Random.Range(5000, 10000);
        int opponentScore = UnityEngine.Random.Range(1000, 4000);

        MultiplayerResult multiplayerResult = new MultiplayerResult(MultiplayerResult.Reason.Simulate, null, null, localScore, opponentScore, false);

        GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult = multiplayerResult;

        PlayerAccount.onReLoginRequired -= OnReLoginRequired;

        GameEngineSingleton<NetworkManager>.Instance.RemoveListener(this);

        SceneManager.LoadScene(SceneManagerHelper.ActiveSceneName);
    }

    public void OnReadyToStartSimulateDraw()
    {
        HideSpinner();

        int localScore = UnityEngine.Random.Range(5000, 10000);
        // Draw: opponentScore equals localScore, for example both 6000.
        int opponentScore = localScore;

        MultiplayerResult multiplayerResult = new MultiplayerResult(MultiplayerResult.Reason.Simulate, null, null, localScore, opponentScore, false);

        GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult = multiplayerResult;

        PlayerAccount.onReLoginRequired -= OnReLoginRequired;

        GameEngineSingleton<NetworkManager>.Instance.RemoveListener(this);

        SceneManager.LoadScene(SceneManagerHelper.ActiveSceneName);
    }

    /// <summary>
    /// Only a required re-login leaves the menu. Any other error just hides the spinner and keeps
    /// the current selection.
    /// </summary>
    public void OnError()
    {
        HideSpinner();

        if (GameEngineSingleton<PlayerAccount>.Instance.IsReLoginRequired(true) == true)
        {
            CancelInvoke();
            menuManager.ShowMenu(menuMain);
        }
    }

    /// <summary>
    /// Same flow as SimulateWin, except that the callback builds a losing score.
    /// </summary>
    public void SimulateLose()
    {
        GameEngineSingleton<GameEngineAudio>.Instance.Click();

        GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition = selectedEvent;
        GameEngineSingleton<PlayerProfile>.Instance.selectedGameModeDefinition = selectedGameMode;
        GameEngineSingleton<PlayerProfile>.Instance.selectedLevelDefinition = selectedEvent.levelDefinition;
        GameEngineSingleton<PlayerProfile>.Instance.returnToMenuAfterGame = "MenuMatchResult";

        ShowSpinner();

        GameEngineSingleton<PlayerAccount>.Instance.StartEvent(GameEngineSingleton<PlayerProfile>.Instance.selectedEventDefinition, OnReadyToStartSimulateLose, OnInsufficientCoins, OnError);
    }

    public void OnReadyToStartSimulateLose()
    {
        HideSpinner();

        // Lose: localScore 1000 to 3999 and opponentScore 5000 to 9999, for example 2000 and 7000.
        int localScore = UnityEngine.Random.Range(1000, 4000);
        int opponentScore = UnityEngine.Random.Range(5000, 10000);

        MultiplayerResult multiplayerResult = new MultiplayerResult(MultiplayerResult.Reason.Simulate, null, null, localScore, opponentScore, false);

        GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult = multiplayerResult;

        // As for win and draw, the listeners go only once the fee is paid.
        PlayerAccount.onReLoginRequired -= OnReLoginRequired;
        GameEngineSingleton<NetworkManager>.Instance.RemoveListener(this);

        SceneManager.LoadScene(SceneManagerHelper.ActiveSceneName);
    }

    /// <summary>
    /// Performs the lobby join that OnEventSelected deferred when the connection was not yet ready.
    /// </summary>
    public override void OnNetworkConnectedMaster()
    {
        if (selectedEvent != null && GameEngineSingleton<NetworkManager>.Instance.IsConnectedAndReady() == true)
        {
            JoinEventLobby(selectedEvent);
        }
    }

    public override void OnNetworkConnectFailed(DisconnectCause cause)
    {
    }

    /// <summary>
    /// Leaves any room, marks the selected event as not joined so Next shows the joining state,
    /// then joins a SQL lobby named by the event ID. OnNetworkLobbyJoined matches that name.
    /// </summary>
    public void JoinEventLobby(EventDefinition eventDefinition)
    {
        GameEngineSingleton<NetworkManager>.Instance.LeaveRoom();

        if (selectedEvent != null)
        {
            selectedEvent.joinedLobby = false;
        }

        VerifySelection("PLAY", "JOINING...");

        GameEngineSingleton<NetworkManager>.Instance.JoinLobby(eventDefinition.eventID, LobbyType.SqlLobby);
    }

    public override void OnNetworkLobbyJoined(string name)
    {
        base.OnNetworkLobbyJoined(name);

        // Joins whose name differs from the current event's ID are ignored. This covers lobbies
        // requested for events the player has since scrolled past.
        if (selectedEvent != null && this.selectedEvent.eventID == name)
        {
            selectedEvent.joinedLobby = true;

            VerifySelection("PLAY", "WAITING...");

            if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay == true)
            {
                Invoke("OnNextClicked", UnityEngine.Random.Range(1f, 2f));
            }

            // A pending challenge for this event starts the match as soon as its lobby is joined,
            // unless the event is locked for this player.
            if (challengeRequest != null && selectedEvent.eventID == (string)(challengeRequest.data["EventID"]) && !selectedEventNode.isLocked)
            {
                OnNextClicked();
            }
        }
    }

    /// <summary>
    /// A failed random room join sends the player back to the selected event's lobby.
    /// </summary>
    public override void OnNetworkRoomJoinRandomFailed(int errorCode)
    {
        if (selectedEvent != null)
        {
            JoinEventLobby(selectedEvent);
        }
    }

    /// <summary>
    /// This menu never stays in a room. It requests the selected event's lobby and then leaves the
    /// room again.
    /// </summary>
    public override void OnNetworkRoomJoined()
    {
        if (selectedEvent != null)
        {
            JoinEventLobby(selectedEvent);
        }

        GameEngineSingleton<NetworkManager>.Instance.LeaveRoom();
    }

    public override void Update()
    {
        base.Update();

        if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay == true)
        {
            // Range(0, 250) yields 0 to 249, so only 0 triggers. That is 1 frame in 250, about
            // once every four seconds at 60 frames per second. It presses Next on the welcome
            // panel and Back elsewhere.
            if (UnityEngine.Random.Range(0, 250) < 1)
            {
                if (IsInteractable() == true && buttonNext.gameObject.GetActive() == true)
                {
                    if (panelWelcome.gameObject.activeSelf == true)
                    {
                        Invoke("OnNextClicked", 0f);
                    }
                    else
                    {
                        Invoke("OnBackClicked", 0f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shows the player count for the selected event's lobby, with negative counts clamped to 0.
    /// One player reads "1 player", while 0 and 3 read "0 players" and "3 players". The region is
    /// shown in parentheses followed by "Server".
    /// </summary>
    public override void OnNetworkLobbyStatisticsUpdated()
    {
        if (selectedEventNode != null && selectedEvent != null)
        {
            int playersInLobby = GameEngineSingleton<NetworkManager>.Instance.GetPlayerCountInLobby(selectedEvent.eventID);

            if (playersInLobby < 0)
            {
                playersInLobby = 0;
            }

            if (playersInLobby == 1)
            {
                selectedEventNode.labelPlayers.text = playersInLobby + " player";
            }
            else
            {
                selectedEventNode.labelPlayers.text = playersInLobby + " players";
            }

            selectedEventNode.labelRegion.text = "(" + GameEngineSingleton<NetworkManager>.Instance.GetConnectedRegion() + " Server)";
        }
    }

    /// <summary>
    /// Pending invokes are always cancelled. The menu falls back to the main menu only if no
    /// notification is showing; otherwise it stays open.
    /// </summary>
    public override void OnNetworkDisconnected()
    {
        CancelInvoke();

        if (NotificationIsShown() == false)
        {
            GameEngineSingleton<NetworkManager>.Instance.RemoveListener(this);

            BackToMenu(menuMain);
        }
    }

    public FriendEntry prefabFriendEntry;
    public GameEngineScrollView scrollViewFriends;
    public ScrollRect scrollRectFriends;

    public RectTransform panelFriends;

    /// <summary>
    /// Clears the entries and resets header and footer navigation, then loads the friends list
    /// asynchronously behind the spinner. The error callback only hides the spinner, which leaves
    /// the list empty.
    /// </summary>
    public void RebuildFriends()
    {
        GameEngineMisc.DestroyChildGameObjects(scrollRectFriends.content.transform);

        focusableHeaderFriends.SetNavigationDown(null);
        focusableManageFriends.SetNavigationUp(buttonNext);

        ShowSpinner();

        GameEngineSingleton<PlayerAccount>.Instance.GetFriendsList((result) =>
        {
            HideSpinner();

            foreach (GameEnginePlayerAccountFriendsListEntry entry in result.entries)
            {
                // The menu may have closed while the list was loading. Creation stops at that
                // point, and the navigation and autoPlay steps after the loop are skipped.
                if (IsOpen == false)
                {
                    break;
                }

                FriendEntry friendEntry = Instantiate<GameObject>(prefabFriendEntry.gameObject, Vector3.zero, Quaternion.identity).GetComponent<FriendEntry>();

                friendEntry.facebookID = entry.facebookID;
                friendEntry.playerID = entry.playerID;

                friendEntry.labelName.text = string.Empty + entry.userDisplayName;

                friendEntry.transform.SetParent(scrollRectFriends.content, false);

                friendEntry.chatFriend = GameEngineSingleton<NetworkManager>.Instance.AddChatFriend(friendEntry.playerID);

                friendEntry.UpdateProfile();

                friendEntry.buttonChallenge.onClick.AddListener(() =>
                {
                    GameEngineSingleton<GameEngineAudio>.Instance.Click();

                    // An offline friend gets an invitation with no match data and is marked
                    // invited. If push notifications are off, a dialog asks the player to enable
                    // them.
                    if (friendEntry.IsOnline() == false)
                    {
                        GameEngineSingleton<NetworkManager>.Instance.SendChallengeRequest(friendEntry.playerID, friendEntry.labelName.text, null, null, false, true);
                        friendEntry.invited = true;
                        friendEntry.UpdateOnlineStatus();

                        if (GameEngineSingleton<GameEnginePushNotification>.Instance.ArePushNotificationEnabled() == false)
                        {
                            Dialog dialog = Instantiate<GameObject>(prefabDialog.gameObject).GetComponent<Dialog>();

                            dialog.labelHeader.text = "ENABLE NOTIFICATIONS";
                            dialog.labelButtonRight.text = "OK";

                            dialog.labelTitle.text = "PLEASE ENABLE NOTIFICATIONS IN THE SETTINGS APP FOR " + GameEngine.buildConfiguration.appName.ToUpper() + " FOR INVITATIONS TO FUNCTION CORRECTLY";
                            dialog.labelText.text = string.Empty;

                            dialog.onRightButton = null;
                            dialog.initialSelectedGameObject = dialog.panelButtonRight;
                            menuManager.PushMenu(dialog);
                        }
                    }
                    else
                    {
                        // An online friend is challenged only if the chat friend reports an online
                        // status above 0. The match data carries the fee, the event ID and a room
                        // ID built from both player IDs and a random number from 0 to 99999. That
                        // data is sent only after PrepareStartEvent succeeds, and
                        // StartSelectedEvent then prepares the event again.
                        if (friendEntry.chatFriend != null && friendEntry.chatFriend.onlineStatus > 0)
                        {
                            ShowSpinner();

                            GameEngineSingleton<PlayerAccount>.Instance.PrepareStartEvent(selectedEvent, () =>
                            {
                                Dictionary<string, object> data = new Dictionary<string, object>();
                                data.Add("Fee", selectedEvent.fee);
                                data.Add("EventID", selectedEvent.eventID);
                                data.Add("UniqueRoomID", GameEngineSingleton<PlayerAccount>.Instance.userProfile.userPlayerAccountID + UnityEngine.Random.Range(0, 100000) + friendEntry.playerID);
                                challengeRequest = GameEngineSingleton<NetworkManager>.Instance.SendChallengeRequest(friendEntry.playerID, friendEntry.labelName.text, friendEntry.imageProfile.sprite, data, true, true);
                                StartSelectedEvent();
                            }, OnInsufficientCoins, OnError);
                        }
                    }
                });

                if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay == true)
                {
                    // The first entry to win a 10 percent roll becomes the autoPlay target. Later
                    // entries are not considered.
                    if (autoPlayChallengeEntry == null)
                    {
                        if (UnityEngine.Random.Range(0, 100) < 10)
                        {
                            autoPlayChallengeEntry = friendEntry;
                        }
                    }
                }
            }

            if (IsOpen == false)
            {
                return;
            }

            // Links the header down to the first entry's challenge button and the manage button up
            // from the last one. With three entries, header and entry 0 link both ways, as do
            // entry 2 and manage. With no entries, header and manage link directly.
            if (scrollRectFriends.content.childCount > 0)
            {
                focusableHeaderFriends.SetNavigationDown(scrollRectFriends.content.GetChild(0).GetComponent<FriendEntry>().buttonChallenge.GetComponent<Selectable>());
                scrollRectFriends.content.GetChild(0).GetComponent<FriendEntry>().buttonChallenge.GetComponent<GameEngineFocusable>().SetNavigationUp(focusableHeaderFriends.GetComponent<Selectable>());
                focusableManageFriends.SetNavigationUp(scrollRectFriends.content.GetChild(scrollRectFriends.content.childCount - 1).GetComponent<FriendEntry>().buttonChallenge.GetComponent<Selectable>());
                scrollRectFriends.content.GetChild(scrollRectFriends.content.childCount - 1).GetComponent<FriendEntry>().buttonChallenge.GetComponent<GameEngineFocusable>().SetNavigationDown(focusableManageFriends.GetComponent<Selectable>());
            }
            else
            {
                focusableHeaderFriends.SetNavigationDown(focusableManageFriends.GetComponent<Selectable>());
                focusableManageFriends.SetNavigationUp(focusableHeaderFriends.GetComponent<Selectable>());
            }

            scrollViewFriends.Reset();
            // The canvas is updated before the scroll position is set, so the position applies to
            // the layout that includes the new entries.
            Canvas.ForceUpdateCanvases();
            scrollViewFriends.verticalNormalizedPosition = 1f;

            if (autoPlayChallengeEntry != null)
            {
                AutoPlayChallengeFriend();
            }
        },
        (GameEnginePlayerAccountError error) =>
        {
            HideSpinner();
        });
    }

    public GameEngineFocusable focusableHeaderFriends;
    public GameEngineFocusable focusableManageFriends;

    /// <summary>
    /// Whichever friend changed, every visible entry refreshes its online status.
    /// </summary>
    public override void OnChatOnlineStatusChanged(GameEngineChatFriend friend)
    {
        if (panelFriends.gameObject.activeSelf == true)
        {
            foreach (Transform t in scrollRectFriends.content)
            {
                FriendEntry friendEntry = t.GetComponent<FriendEntry>();
                friendEntry.UpdateOnlineStatus();
            }
        }
    }

    public void OnManageFriendsClicked()
    {
        if (IsInteractable() == true)
        {
            GameEngineSingleton<GameEngineAudio>.Instance.Click();
            menuManager.ShowMenu(menuFriends);
        }
    }

    /// <summary>
    /// Sends a submit event to the chosen entry's challenge button, which runs its click listener
    /// as if the player had pressed it.
    /// </summary>
    void AutoPlayChallengeFriend()
    {
        if (autoPlayChallengeEntry != null && IsInteractable() == true && IsOpen == true)
        {
            PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
            ExecuteEvents.Execute(autoPlayChallengeEntry.buttonChallenge.gameObject, pointerEventData, ExecuteEvents.submitHandler);
        }
    }

    /// <summary>
    /// Acts only when this menu is open and is the current menu, and only while a re-login is still
    /// required.
    /// </summary>
    public void OnReLoginRequired()
    {
        if (IsOpen == true && menuManager.CurrentMenu == this && SanityCheck() == false)
        {
            menuManager.ShowMenu(menuMain);
            return;
        }
    }
}
