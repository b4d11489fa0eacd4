/*
 * Drives the game's main menu. Awake initializes the engine, starts the music and hides buttons
 * the build does not support. On opening, it may jump straight to a menu named in the player
 * profile. Once fully opened, it checks the app version against the patch list and either shows an
 * update dialog or starts a login. Login is event driven: TryLogin may disconnect first, then the
 * login-result event and network callbacks lead to success, a spinner or a retry dialog. Event
 * subscriptions are added in OnMenuOpen and removed in OnMenuClosed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MenuMain : Menu
{
	public Dialog prefabDialog;

	/// <summary>
	/// Stays true until the first OnMenuOpening, so ShowNormal is skipped on the first show and
	/// runs on every later one.
	/// </summary>
	private bool firstShow = true;

	public Image imageSoundOn;
	public Image imageSoundOff;
	public GameEngineMoreGamesMenu menuMoreGames;
	public MenuGameMode menuGameMode;

	private MenuManagerMainScene menuManager;

	public Background background;
	/// <summary>
	/// Candidates for the profile's returnToMenuAfterGame value, matched by GameObject name.
	/// </summary>
	public Menu[] backToMenus;
	public Button buttonPlay;
	public Button buttonAutoPlay;
	public Button buttonMoreGames;
	public Button buttonAudio;

	/// <summary>
	/// Set while the quit dialog is open and cleared by either of its buttons.
	/// </summary>
	public bool quitDialogOpen;

	/// <summary>
	/// Set by TryLogin when it must disconnect first. OnNetworkDisconnected clears it and calls
	/// TryLogin again, which then takes the not-connected path.
	/// </summary>
	public bool loginAfterDisconnect;

	public Text labelVersion;

	/// <summary>
	/// Adds up frame time during autoplay. It resets to zero after passing one second and each time
	/// the menu opens.
	/// </summary>
	private float autoPlayTimeBeforeNextStateMessage;
	public override void Awake()
	{
		// Runs before base.Awake and before the buildConfiguration reads below.
		GameEngine.Initialize();
		GameEnginePatch.Initialize();
		base.Awake();
		this.menuManager = GameObject.Find("MenuManager").GetComponent<MenuManagerMainScene>();

		GameEngineAudio.Instance.PlayBackgroundMusic();
		GameEngineAudio.Instance.audioSourceBackground.volume = 1f;

		this.background.backgroundMain.gameObject.SetActive(true);
		this.background.background.gameObject.SetActive(false);

		// The more-games button is hidden when the build lacks the feature, and also on Android
		// TV.
		if (!GameEngine.buildConfiguration.moreGamesSupported || GameEngineDevice.Instance.IsAndroidTV())
		{
			this.buttonMoreGames.gameObject.SetActive(false);
		}
		if (!GameEngine.buildConfiguration.audioSettingSupported)
		{
			this.buttonAudio.gameObject.SetActive(false);
		}
		if (!GameEngineDebug.Instance.isDebugBuild)
		{
			this.buttonAutoPlay.gameObject.SetActive(false);
		}
	}

	public override void OnMenuOpening()
	{
		if(PlayerProfile.Instance.autoPlay)
		{
			// In autoplay, cancels a pending delayed Disconnect on the NetworkManager, so coming
			// back to this menu keeps the connection.
			NetworkManager.Instance.CancelInvoke("Disconnect");
		}

		NetworkManager.Instance.SetBackgroundTimeOut(60);
		autoPlayTimeBeforeNextStateMessage = 0f;

		if(!firstShow)
		{
			background.ShowNormal();
		}
		firstShow = false;

		base.OnMenuOpening();
		UpdateOptions();

		PlayerProfile playerProfile = PlayerProfile.Instance;
		// When a return target is set, the first matching menu in backToMenus is shown, the
		// background is switched and this object is deactivated. The target is cleared whether or
		// not it matched, so it applies only once. The network is reset only when no target is
		// set.
		if  (!string.IsNullOrEmpty(playerProfile.returnToMenuAfterGame))
		{
			foreach (var backToMenu in backToMenus)
			{
				if (backToMenu.name == playerProfile.returnToMenuAfterGame)
				{
					playerProfile.returnToMenuAfterGame = null; // forget return to menu switch
					this.background.backgroundMain.gameObject.SetActive(false);
					this.background.background.gameObject.SetActive(true);
					this.menuManager.ShowMenu(backToMenu,true);
					this.gameObject.SetActive(false);
					return;
				}
			}
			playerProfile.returnToMenuAfterGame = null; // forget return to menu switch
		}
		else
		{
			NetworkManager.Instance.Reset();
		}
	}

	public override void Update()
	{
		base.Update();

		if(PlayerProfile.Instance.autoPlay)
		{
			autoPlayTimeBeforeNextStateMessage = autoPlayTimeBeforeNextStateMessage + Time.deltaTime;
			if(autoPlayTimeBeforeNextStateMessage> 1f)
			{
				autoPlayTimeBeforeNextStateMessage = 0;
			}
		}
	}

	public override void OnMenuClosed()
	{
		base.OnMenuClosed();
		GameEnginePlayerAccount<PlayerAccount>.onPlayerLoginWithResult -= OnPlayerLoginWithResult;
		GameEnginePlayerAccount<PlayerAccount>.onReLoginRequired -= OnReLoginRequired;

		if(PlayerProfile.Instance.autoPlay)
		{
			CancelInvoke();
		}
	}

	public override void OnMenuOpen()
	{
		base.OnMenuOpen();
		this.labelVersion.text = "Version " + GameEngine.buildConfiguration.gameVersion;


		GameEnginePlayerAccount<PlayerAccount>.onPlayerLoginWithResult += OnPlayerLoginWithResult;
		GameEnginePlayerAccount<PlayerAccount>.onReLoginRequired += OnReLoginRequired;
	}

	public void OnPlayerLoginWithResult(GameEnginePlayerAccountLoginResult result)
	{
		// There are three outcomes. If the user is not logged in or there is an error, the failure
		// dialog is shown. If the user is logged in and connected, login succeeds. If logged in
		// but not yet connected, a spinner is shown and OnNetworkConnectedMaster later finishes
		// the login.
		if(!PlayerAccount.Instance.IsUserLoggedIn() || result.error != null)
		{
			OnConnectionFailed(result, null);
		}
		else if(NetworkManager.Instance.IsConnected() || NetworkManager.Instance.IsConnectedAndReady())
		{
			this.OnConnectionSuccess();
		}
		else
		{
			ShowSpinner("CONNECTING TO GAME SERVER...");
		}
	}

	public void LogLoginError(GameEnginePlayerAccountLoginResult result, DisconnectCause? cause)
	{
		// An invalid-version result logs only the required-version event. Otherwise the result
		// error and the disconnect cause can each log an event. The error is checked in this
		// order: banned, PlayFab error code, message, then Unknown. For example, a banned result
		// with a null cause logs only "Login:Failed:Banned".
		if(result != null && result.IsInvalidVersion())
		{
			GameEngineAnalytics.Instance.DesignEvent("Login:Failed:RequiredVersion_"+PlayerAccount.Instance.requiredGameVersion);
		}
		else if(result != null || cause != null)
		{
			if(result != null && result.error != null)
			{
				if(result.error.playFabError != null && result.error.playFabError.Error == PlayFab.PlayFabErrorCode.AccountBanned)
				{
					GameEngineAnalytics.Instance.DesignEvent("Login:Failed:Banned");
				}
				else if(result.error.playFabError != null)
				{
					GameEngineAnalytics.Instance.DesignEvent("Login:Failed:"+result.error.playFabError.Error);
				}
				else if(result.error.errorMessage != null)
				{
					GameEngineAnalytics.Instance.DesignEvent("Login:Failed:"+result.error.errorMessage);
				}
				else
				{
					GameEngineAnalytics.Instance.DesignEvent("Login:Failed:Unknown");
				}
			}
			if(cause != null)
			{
				GameEngineAnalytics.Instance.DesignEvent("Login:Failed:"+cause.ToString());
			}
		}
	}

	public void OnConnectionFailed(GameEnginePlayerAccountLoginResult result, DisconnectCause? cause)
	{
		LogLoginError(result, cause);

		HideSpinner();
		// An outdated version gets the update dialog instead of the connection dialog.
		if(result != null && result.IsInvalidVersion())
		{
			ShowInvalidVersion(PlayerAccount.Instance.requiredGameVersion);
		}
		else
		{
			Dialog dialog = GameObject.Instantiate(prefabDialog.gameObject).GetComponent<Dialog>();
			dialog.labelHeader.text = "NO INTERNET CONNECTION";
			dialog.labelButtonLeft.text = "PLAY OFFLINE";
			dialog.labelButtonRight.text = "TRY AGAIN";
			dialog.labelTitle.text = "Your internet connection is slower than usual or not working.";
			// The result's error message is appended in red and the disconnect cause in yellow,
			// each on its own line under the title.
			if(result != null || cause != null)
			{
				if(result != null && result.error != null)
				{
					dialog.labelTitle.text += "\n<color=red>" + result.error.errorMessage + "</color>";
				}
				if(cause != null)
				{
					dialog.labelTitle.text += "\n<color=yellow>" + cause.ToString() + "</color>";
				}
			}
			dialog.labelText.text = string.Empty;
			dialog.onRightButton = OnLoginTryAgain ;
			dialog.onLeftButton = OnPlayOffline;
			dialog.initialSelectedGameObject = dialog.panelButtonRight;
			dialog.onCloseIsRight = true;
			// A banned account replaces the header and title, but keeps the same buttons and
			// callbacks.
			if(result != null 
				&& result.error != null
				&& result.error.playFabError != null
				&& result.error.playFabError.Error == PlayFab.PlayFabErrorCode.AccountBanned)
			{
				dialog.labelHeader.text = "YOUR ACCOUNT HAS BEEN BANNED";
				dialog.labelButtonLeft.text = "PLAY OFFLINE";
				dialog.labelButtonRight.text = "TRY AGAIN";
				dialog.labelTitle.text = "You have been <color=red>suspected for cheating and are TEMPORARLY banned.</color> If you think this happend by accident please contact us at <color=teal>support@studio.example</color>";
			}
			this.menuManager.PushMenu(dialog);
			if(PlayerProfile.Instance.autoPlay)
			{
				// In autoplay, the dialog presses its right (try again) button by itself after a
				// random 2 to 4 seconds.
				dialog.Invoke("OnRightButtonClicked", UnityEngine.Random.Range(2f, 4f));
			}
		}
	}

	/// <summary>
	/// Reschedules itself every two seconds while the menu is open and autoplay cannot start. This
	/// includes when autoPlay is false. It stops once the menu is no longer open.
	/// </summary>
	public void AutoplayTryStart()
	{
		if(this.IsOpen)
		{
			if(PlayerProfile.Instance.autoPlay
				&& IsInteractable()
				&& !NotificationIsShown())
			{
				OnAutoPlayClicked();
			}
			else
			{
				Invoke("AutoplayTryStart", 2);
			}
		}
	}

	public void OnConnectionSuccess()
	{
		HideSpinner();
		notificationsEnabled = true;
		AutoplayTryStart();
		GameEnginePushNotification.Instance.RegisterPushNotifications();
	}

	/// <summary>
	/// If a connection already exists, it disconnects first and lets OnNetworkDisconnected call
	/// back here. Otherwise it starts PlayerAccount.Login and waits for the login-result event.
	/// </summary>
	public void TryLogin() // log in again
	{
		ShowSpinner("CONNECTING...");
		if(NetworkManager.Instance.IsConnected() || NetworkManager.Instance.IsConnectedAndReady())
		{
			loginAfterDisconnect = true;
			ShowSpinner("DISCONNECTING...");
			Disconnect();
		}
		else
		{
			// Notifications stay off during login and are turned back on in OnConnectionSuccess.
			notificationsEnabled = false;
			PlayerAccount.Instance.Login();
		}
	}

	public void Disconnect()
	{
		NetworkManager.Instance.Disconnect();
	}

	public override void OnNetworkConnectFailed(DisconnectCause cause)
	{
		base.OnNetworkConnectFailed(cause);
		OnConnectionFailed(null, cause);
	}

	public override void OnNetworkConnectedMaster()
	{
		base.OnNetworkConnectedMaster();
		// A master connection counts as success only if the account is already logged in.
		// Otherwise OnPlayerLoginWithResult decides the outcome.
		if(PlayerAccount.Instance.IsUserLoggedIn())
		{
			OnConnectionSuccess();
		}
	}

	public override void OnNetworkDisconnected()
	{
		base.OnNetworkDisconnected();

		if(loginAfterDisconnect)
		{
			loginAfterDisconnect = false;
			TryLogin();
		}
	}

	public void OnLoginTryAgain(Dialog dialog)
	{
		TryLogin();
	}

	public void OnPlayOffline(Dialog dialog)
	{
		// Playing offline invalidates the account session instead of retrying the connection.
		PlayerAccount.Instance.InvalidateSession();
	}

	public void ShowInvalidVersion(string requiredVersion)
	{
		Dialog dialog = GameObject.Instantiate(prefabDialog.gameObject).GetComponent<Dialog>();
		dialog.labelHeader.text = "NEW VERSION AVAILABLE";
		dialog.labelButtonRight.text = "UPDATE";
		dialog.labelTitle.text = "Please download the newest version from the store.\nAvailable version: " + requiredVersion + "\nThis version: " + GameEngine.buildConfiguration.gameVersion;
		dialog.labelText.text = string.Empty;
		dialog.onRightButton = OnDownloadNewVersion;
		dialog.initialSelectedGameObject = dialog.panelButtonRight;
		dialog.dontCloseOnButtonClick = true;
		this.menuManager.PushMenu(dialog);
	}

	public override void OnMenuOpened()
	{
		base.OnMenuOpened();
		// attempt to log in

		NetworkManager.Instance.AddListener(this);

		// The required version is read from the patch list under a key built from the platform
		// name. It defaults to the app's own version, so a missing key never triggers an update.
		// For example, an app at 1.2 with 1.3 in the list shows the update dialog. Both strings
		// must have at least a major.minor form, or the Version constructor throws.
		Version requiredVersion = new Version(GameEnginePatch.Instance.plist.getString("Global/LatestVersion_"+GameEngineDevice.Instance.platformReadableName, GameEngine.buildConfiguration.gameVersion));
		Version appVersion = new Version(GameEngine.buildConfiguration.gameVersion);
		if(appVersion.CompareTo(requiredVersion) == -1)
		{
			ShowInvalidVersion(requiredVersion.ToString());
		}
		else
		{
			TryLogin();
		}
	}

	public override void OnMenuClosing()
	{
		base.OnMenuClosing();
		background.ShowBlurred();
		// Pairs with the AddListener call in OnMenuOpened, so network callbacks only reach this
		// menu while it is open.
		NetworkManager.Instance.RemoveListener(this);
	}

	public void OnDownloadNewVersion(Dialog dialog)
	{
		GameEngineAudio.Instance.Click();
		string buildURL = GameEngine.buildConfiguration.appStoreURL;
		if(buildURL == null || buildURL == string.Empty)
		{
			return;
		}
		else if(UnityEngine.Application.isEditor && buildURL.Contains("market://"))
		{
			buildURL = buildURL.Replace("market://", "https://play.google.com/store/apps/");
		}
		Application.OpenURL(GameEngine.Instance.MakeAffiliateLink(buildURL));
	}

	public void UpdateOptions()
	{
		this.imageSoundOn.enabled = !GameEngineAudio.Instance.muteAllAudio;
		this.imageSoundOff.enabled = GameEngineAudio.Instance.muteAllAudio;
	}

	public void OnMoreGamesClicked()
	{
		GameEngineAudio.Instance.Click();
		this.menuManager.PushMenu(menuMoreGames,null,null,null,null);
	}

	public void OnAudioClicked()
	{
		GameEngineAudio.Instance.Click();
		// Toggles mute, refreshes both sound icons, then stops or restarts the background music to
		// match.
		GameEngineAudio.Instance.muteAllAudio = !GameEngineAudio.Instance.muteAllAudio;
		UpdateOptions();
		if(GameEngineAudio.Instance.muteAllAudio)
		{
			GameEngineAudio.Instance.StopBackgroundMusic();
		}
		else
		{
			GameEngineAudio.Instance.PlayBackgroundMusic();
		}
	}

	public void OnPlayClicked()
	{
		GameEngineAudio.Instance.Click();
		this.menuManager.ShowMenu(this.menuGameMode,true);
	}

	public void OnBackClicked()
	{
		GameEngineAudio.Instance.Click();
	}

	public void OnAskQuit()
	{
		GameEngineAudio.Instance.Click();
		Dialog dialog = GameObject.Instantiate(prefabDialog.gameObject).GetComponent<Dialog>();
		dialog.labelTitle.text = "Exit " + GameEngine.buildConfiguration.appName + "?";
		dialog.labelText.text = "Are you sure you want to close " + GameEngine.buildConfiguration.appName + "?";
		dialog.labelButtonLeft.text = "QUIT";
		dialog.onLeftButton = OnQuit;
		dialog.labelButtonRight.text = "ABORT";
		dialog.onRightButton = OnQuitCancel;
		dialog.initialSelectedGameObject = dialog.panelButtonRight;
		quitDialogOpen = true;
		this.menuManager.PushMenu(dialog);
	}

	public void OnQuit(Dialog dialog)
	{
		quitDialogOpen = false;
		Application.Quit();
	}

	public void OnQuitCancel(Dialog dialog)
	{
		quitDialogOpen = false;
	}

	public void OnAutoPlayClicked()
	{
		// Sets the profile flag first, so the game-mode menu opened by OnPlayClicked runs in
		// autoplay.
		PlayerProfile.Instance.autoPlay = true;
		OnPlayClicked();

	}

	public void OnReLoginRequired()
	{
		// Retries login only when this menu is open, is the current top menu, and the user is
		// still logged in.
		if(IsOpen 
			&& menuManager.CurrentMenu == this
			&& PlayerAccount.Instance.IsUserLoggedIn() )
		{
			notificationsEnabled = false;
			TryLogin ();
		}
	}
}
