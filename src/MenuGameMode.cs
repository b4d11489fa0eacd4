/*
 * Mode-selection menu that owns the game-mode buttons. Opening leaves any network room, resets the
 * network manager, sets the background music, refreshes every button and connects when logged in.
 * Once opened, it registers as a network listener, watches for re-login and enables notifications,
 * which it allows only after both unlock rewards are held. In autoplay, Update randomly clicks the
 * chosen button or goes back. Closing or starting the tutorial removes the listener, the re-login
 * handler and pending Invoke calls.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class MenuGameMode : Menu
{
    public Menu menuMain;
    private MenuManagerMainScene menuManager;
    public AudioClip audioClipStandard;
    private bool autoplayBack;

    /// <summary>
    /// Autoplay countdown in seconds: it is set to -1 on open so the first click is not delayed,
    /// and to 5 after each click.
    /// </summary>
    private float autoplayTimeBeforeAllowNewModeClick;

    public MenuButtonGameMode[] menuButtonGameModes;

    public GameEngineItemDefinition rewardPlayedTutorial;
    public GameEngineItemDefinition rewardOpenedRewardsMenu;

    /// <summary>
    /// The button autoplay will click next; it is cleared on open and chosen by AutoplayPickButton.
    /// </summary>
    MenuButtonGameMode autoplaySelectedButton;

    public override void Awake()
    {
        base.Awake();
        menuManager = GameObject.Find("MenuManager").GetComponent<MenuManagerMainScene>();        
    }

    public override void OnMenuOpen()
    {
        base.OnMenuOpen();

        autoplaySelectedButton = null;

        GameEngineSingleton<NetworkManager>.Instance.LeaveRoom();
        GameEngineSingleton<NetworkManager>.Instance.Reset();

        GameEngineSingleton<PlayerProfile>.Instance.returnToMenuAfterGame = null;

        //change music
        if (GameEngineSingleton<GameEngineAudio>.Instance.audioSourceBackground.clip != audioClipStandard)
        {
            // The clip is assigned and played only when it differs, so music that is already
            // playing does not restart on every open.
            GameEngineSingleton<GameEngineAudio>.Instance.audioSourceBackground.clip = audioClipStandard;
            GameEngineSingleton<GameEngineAudio>.Instance.audioSourceBackground.Play();
        }        

        UpdateButtons();

        if (GameEngineSingleton<PlayerAccount>.Instance.IsUserLoggedIn() == true && GameEngineSingleton<NetworkManager>.Instance.IsConnected() == false)
        {
            GameEngineSingleton<NetworkManager>.Instance.Connect();
        }

        autoplayBack = false;
    }

    public override void OnMenuClose()
    {
        base.OnMenuClose();

        foreach (MenuButtonGameMode button in menuButtonGameModes)
        {
            button.OnClose();
        }
    }

    public void UpdateButtons()
    {
        foreach (MenuButtonGameMode button in menuButtonGameModes)
        {
            button.OnUpdate();
        }
    }

    public override void Update()
    {
        base.Update();

        if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay == true)
        {
            autoplayTimeBeforeAllowNewModeClick -= Time.deltaTime;

            // Autoplay acts only while this menu is open, interactable, past the countdown and not
            // covered by a notification popup. Each roll of 0–249 hits 1 with a 1 in 250 chance,
            // about once every four seconds at 60 frames per second.
            if (IsInteractable() == true && IsOpen == true && autoplayTimeBeforeAllowNewModeClick <= 0 && NotificationIsShown() == false)
            {
                if (autoplaySelectedButton != null && UnityEngine.Random.Range(0, 250) == 1)
                {
                    autoplaySelectedButton.Invoke("TryAutoplay", 0);
                    autoplayTimeBeforeAllowNewModeClick = 5.0f;
                    AutoplayPickButton();
                }
                else if (autoplayBack == true && UnityEngine.Random.Range(0, 250) == 1)
                {
                    this.Invoke("OnBackClicked", 0);
                }
            }
        }
    }

    public void OnBackClicked()
    {
        // Autoplay may call this through Invoke after the menu has closed or stopped being
        // interactable, so those calls are dropped; user clicks always go through.
        if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay == true && (IsOpen == false || IsInteractable() == false))
        {
            return;
        }

        GameEngineSingleton<GameEngineAudio>.Instance.Click();

        menuManager.ShowMenu(menuMain);
    }

    public void OnOptionsClicked()
    {
        GameEngineSingleton<GameEngineAudio>.Instance.Click();
    }

    private void AutoplayPickButton()
    {
        // One time in ten, autoplay picks a random enabled button other than the free-coins one;
        // otherwise it takes the first button whose menu is exactly MenuOnlineChallenges. If no
        // button qualifies, the previous choice is kept.
        if (UnityEngine.Random.Range(0, 100) < 10)
        {
            List<MenuButtonGameMode> buttons = new List<MenuButtonGameMode>();
            foreach (MenuButtonGameMode button in menuButtonGameModes)
            {
                if (button.isEnabled == true)
                {
                    bool canClick = true;

                    if (button.GetType() == typeof(MenuButtonGameModeFreeCoins))
                    {
                        canClick = false;
                    }

                    if (canClick == true)
                    {
                        buttons.Add(button);
                    }
                }
            }

            if (buttons.Count > 0)
            {
                int randomButtonIndex = UnityEngine.Random.Range(0, buttons.Count);
                autoplaySelectedButton = buttons[randomButtonIndex];
            }
        }
        else
        {
            foreach (MenuButtonGameMode button in menuButtonGameModes)
            {
                if (button.menuToOpen != null && button.menuToOpen.GetType() == typeof(MenuOnlineChallenges))
                {
                    autoplaySelectedButton = button;
                    break;
                }
            }
        }
    }    

    public override void OnMenuOpened()
    {
        base.OnMenuOpened();
        autoplayTimeBeforeAllowNewModeClick = -1;        
        
        GameEngineSingleton<NetworkManager>.Instance.AddListener(this);

        GameEnginePlayerAccount<PlayerAccount>.onReLoginRequired += this.OnReLoginRequired;

        // In autoplay, one open in twenty sets up going back instead of picking a button. Outside
        // autoplay, a pending re-login sends the user to the main menu and returns before
        // notifications are enabled.
        if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay == true)
        {
            if (UnityEngine.Random.Range(0, 100) < 5)
            {
                autoplayBack = true;
            }
            else
            {
                AutoplayPickButton();
            }
        }
        else
        {
            if (GameEngineSingleton<PlayerAccount>.Instance.IsReLoginRequired() == true)
            {
                menuManager.ShowMenu(menuMain);
                return;
            }
        }
        // Enabled last, after opening, because the setter refuses to enable notifications on a
        // menu that is not open.
        notificationsEnabled = true;
    }

    public void RemoveCallbacks()
    {
        // CancelInvoke also drops pending autoplay calls such as TryAutoplay's caller and
        // OnBackClicked.
        this.CancelInvoke();
        GameEngineSingleton<NetworkManager>.Instance.RemoveListener(this);        
        GameEnginePlayerAccount<PlayerAccount>.onReLoginRequired -= this.OnReLoginRequired;
    }

    public void OnStartTutorial(string sceneName)
    {
        // Callbacks are removed before StartGame, so this menu no longer receives network or
        // re-login events.
        RemoveCallbacks();
        menuManager.StartGame(menuManager.CurrentMenu, sceneName);
    }

    public override void OnMenuClosing()
    {
        base.OnMenuClosing();
        RemoveCallbacks();
    }

    public override void OnNetworkRoomJoined()
    {
        UnityEngine.Debug.Log("MenuGameMode::OnNetworkRoomJoined");
        GameEngineSingleton<NetworkManager>.Instance.LeaveRoom();
    }      

    public void OnReLoginRequired()
    {
        // Acts only when this menu is open and current and the user is logged in, then returns to
        // the main menu.
        if (IsOpen == false)
        {
            return;
        }

        if (menuManager.CurrentMenu != this)
        {
            return;
        }

        if (GameEngineSingleton<PlayerAccount>.Instance.IsUserLoggedIn() == false)
        {
            return;
        }

        menuManager.ShowMenu(menuMain);
    }

    public override bool NotificationCanShow(GameEnginePlayerAccountNotification.NotificationType notificationType)
    {
        // Besides the enabled flag, notifications wait until both the tutorial reward and the
        // rewards-menu reward are unlocked.
        if (base.NotificationCanShow(notificationType) == false)
        {
            return false;
        }

        if (this.rewardOpenedRewardsMenu.unlockedOrOfflineCacheUnlocked == false ||
            this.rewardPlayedTutorial.unlockedOrOfflineCacheUnlocked == false)
        {
            return false;
        }

        return true;
    }
}
