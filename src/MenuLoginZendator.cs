/*
 * Runs a login menu with three panels (login, register and forgot password), only one of which is
 * shown at a time. Buttons switch panels or start asynchronous PlayerAccount requests. Each
 * request shows a spinner, and every result callback hides it again. Success callbacks go through
 * OnCancel, which returns to the login panel from the other two panels and otherwise closes the
 * menu. Errors go to one shared handler.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class MenuLoginZendator : Menu 
{
	/// <summary>
	/// Looked up in Awake by the scene object name "MenuManager"; OnBackClicked and OnCancel use it
	/// to leave this menu.
	/// </summary>
	private MenuManager menuManager;
	public Text labelUserName;

	public RectTransform  panelRegister;
	public RectTransform  panelLogin;
	public RectTransform  panelForgotPassword;

	public InputField inputLoginUserName;
	public InputField inputLoginPassword;

	public InputField inputRegisterUserName;
	public InputField inputRegisterPassword;
	public InputField inputRegisterEMail;

	public InputField inputForgotPasswordEMail;

	public Text labelStatusLogin;
	public Text labelStatusRegister;
	public Text labelStatusForgotPassword;

	public RectTransform panelLoginFacebook;
	public RectTransform panelLoginGooglePlay;
	public RectTransform panelLoginGameCenter;

	public override void Awake()
	{
		base.Awake();
		this.menuManager = GameObject.Find("MenuManager").GetComponent<MenuManager>();
	}

	public override void OnMenuOpen()
	{
		base.OnMenuOpen();
		// Every time the menu opens, it resets to the login panel, whatever panel was showing
		// before.
		ShowLogin();
	}

	public override void OnMenuClosed()
	{
		base.OnMenuClosed();
	}

	public void OnBackClicked()
	{
		GameEngineAudio.Instance.Click(false);
		this.menuManager.BackMenu();
	}

	/// <summary>
	/// Shows the login panel and hides the other two. The Google Play panel ends up shown and the
	/// Game Center panel hidden. The Facebook panel is only ever hidden here, when the build does
	/// not support the Facebook SDK.
	/// </summary>
	public void ShowLogin()
	{
		panelRegister.gameObject.SetActive(false);
		panelForgotPassword.gameObject.SetActive(false);
		panelLogin.gameObject.SetActive(true);
		panelLoginGooglePlay.gameObject.SetActive(false);
		panelLoginGameCenter.gameObject.SetActive(false);

		panelLoginGooglePlay.gameObject.SetActive(true);


		if(!GameEngine.buildConfiguration.isFacebookSDKSupported)
		{
			panelLoginFacebook.gameObject.SetActive(false);
		}
		// Clears any error text left from an earlier attempt; ShowRegister and ShowForgotPassword
		// do the same for their own labels.
		labelStatusLogin.text = string.Empty;
	}

	public void ShowRegister()
	{
		panelLogin.gameObject.SetActive(false);
		panelForgotPassword.gameObject.SetActive(false);
		panelRegister.gameObject.SetActive(true);
		labelStatusRegister.text = string.Empty;
	}

	public void ShowForgotPassword()
	{
		panelLogin.gameObject.SetActive(false);
		panelForgotPassword.gameObject.SetActive(true);
		panelRegister.gameObject.SetActive(false);
		labelStatusForgotPassword.text = string.Empty;
	}

	public void OnLinkZendatorID()
	{
	}

	public void OnShowRegisterPanel()
	{
		GameEngineAudio.Instance.Click(false);
		ShowRegister();
	}

	public void OnShowLoginPanel()
	{
		GameEngineAudio.Instance.Click(false);
		ShowLogin();
	}

	public void OnShowForgotPasswordPaneFl()
	{
		GameEngineAudio.Instance.Click(false);
		ShowForgotPassword();
	}

	public void OnLogin()
	{
		// The call is asynchronous: OnLoginResult or OnLoginError runs later, and both hide the
		// spinner shown just after.
		PlayerAccount.Instance.LoginWithZendatorID
			(
				inputLoginUserName.text,
				inputLoginPassword.text, 
				OnLoginResult, 
				OnLoginError
			);
		ShowSpinner();
	}

	public void OnRegister()
	{
		PlayerAccount.Instance.AddZendatorID
		(
				inputRegisterUserName.text,
				inputRegisterPassword.text, 
				inputRegisterEMail.text, 
				OnAddZendatorIDResult, 
				OnLoginError
		);
		ShowSpinner();
	}

	public void OnSend()
	{
		PlayerAccount.Instance.SendRecoveryMail(inputForgotPasswordEMail.text,
		                                        OnSendRecoveryMailResult, 
		                                        OnLoginError);
	}

	public void OnCancel()
	{
		// Cancels the one-second delayed OnCancel that OnSendRecoveryMailResult schedules, so a
		// manual press does not lead to a second OnCancel later.
		CancelInvoke("OnCancel");
		GameEngineAudio.Instance.Click(false);
		// The order of checks decides the outcome. For example, a successful registration reaches
		// here with the register panel active, so the login panel is shown. A successful login
		// reaches here with the login panel active, so the menu is popped.
		if(panelForgotPassword.gameObject.activeSelf)
		{
			this.ShowLogin();
			return;
		}
		if(panelRegister.gameObject.activeSelf)
		{
			this.ShowLogin();
			return;
		}
		this.menuManager.PopMenu(false);
	}

	public void OnAddZendatorIDResult(GameEnginePlayerAccountAddZendatorIDResult result)
	{
		HideSpinner();
		OnCancel();
	}

	public void OnLoginResult(GameEnginePlayerAccountLoginResult result)
	{
		HideSpinner();
		OnCancel();
	}

	public void OnSendRecoveryMailResult (GameEnginePlayerAccountSendRecoveryMailResult result)
	{
		HideSpinner();
		// The delayed close leaves the status text, set on the next line, on screen for one second
		// before OnCancel returns to the login panel.
		Invoke("OnCancel", 1);
		labelStatusForgotPassword.text = "Recovery mail sent";
	}

	public void OnLoginError(GameEnginePlayerAccountError error)
	{
		HideSpinner();
		// The same message goes to all three labels because one handler serves every request. Only
		// the visible panel's label is seen, and switching panels clears it.
		labelStatusLogin.text = error.errorMessage;
		labelStatusRegister.text = error.errorMessage;
		labelStatusForgotPassword.text = error.errorMessage;
	}

	public void OnLoginFacebook()
	{
		ShowSpinner();
		PlayerAccount.Instance.LoginWithFacebook
		(
			OnLoginResult, 
			OnLoginError
		);
	}

	public void OnLoginGooglePlay()
	{
		ShowSpinner();
		// If the platform service is not yet authenticated, it authenticates first and logs in
		// from the success callback. A failure string is wrapped in a
		// GameEnginePlayerAccountError, so OnLoginError handles it like any other error.
		if(!GameEngineGameCenter.Instance.IsAuthenticated())
		{
			GameEngineGameCenter.Instance.Authenticate(
				delegate() 
				{
						PlayerAccount.Instance.LoginWithGooglePlay
						(
							OnLoginResult, 
							OnLoginError
						);
				},
				delegate(string error) 
				{
					OnLoginError(new GameEnginePlayerAccountError() { errorMessage = error });
				}
			);
		}
		else
		{
			PlayerAccount.Instance.LoginWithGooglePlay
			(
				OnLoginResult, 
				OnLoginError
			);
		}
	}

	public void OnLoginGameCenter()
	{
	}

}
