using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prize wheel: a free or premium spin when the account has one; otherwise the wheel offers a
/// premium spin, unlocked by watching a video when the spin configuration allows it.
/// </summary>
public class MenuWheelFortune : Menu
{
    public WheelOfFortune wheelOfFortune;
    public Button buttonBack;

    // Set by WheelOfFortune when a spin starts.
    public bool lastSpinWasFreeSpin;

    private MenuManager menuManager;

    public override void Awake()
    {
        base.Awake();
        menuManager = GameObject.Find("MenuManager").GetComponent<MenuManager>();
    }

    public override void OnMenuOpen()
    {
        base.OnMenuOpen();
        buttonBack.interactable = true;
        wheelOfFortune.InitWheel();
        UpdateAvailableSpin();
    }

    /// <summary>
    /// Sets the wheel up for the spin the account can make now, or for buying a premium one.
    /// </summary>
    public void UpdateAvailableSpin()
    {
        PlayerAccount account = GameEngineSingleton<PlayerAccount>.Instance;
        PlayerAccountSpinConfiguration spin = account.SpinGetSpinnable();
        if (spin == null)
        {
            spin = account.spinConfigurations.Premium;
        }
        // A configuration not received yet has no pies to put on the wheel.
        if (spin.Pies.Count > spin.Target)
        {
            wheelOfFortune.Configure(spin);
        }
    }

    public void PurchasePremiumSpin()
    {
        if (wheelOfFortune.spinConfiguration == null || !wheelOfFortune.spinConfiguration.VideoSpinAvailable)
        {
            return;
        }
        ShowSpinner();
        bool shown = GameEngineSingleton<GameEngineAds>.Instance.ShowRewardedVideo(() =>
        {
            GameEngineSingleton<PlayerAccount>.Instance.SpinWatchedVideo(() =>
            {
                HideSpinner();
                UpdateAvailableSpin();
            }, (GameEnginePlayerAccountErrorExecuteCloudScript error) =>
            {
                HideSpinner();
            });
        });
        if (!shown)
        {
            HideSpinner();
        }
    }

    public void OnBackClicked()
    {
        // The wheel turns the back button off while it spins.
        if (!buttonBack.interactable)
        {
            return;
        }
        GameEngineSingleton<GameEngineAudio>.Instance.Click();
        menuManager.BackMenu();
    }
}
