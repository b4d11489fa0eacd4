using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prize wheel: a free or premium spin when the account has one; otherwise the wheel offers a
/// premium spin, bought from the "Wheel" store, and a free spin for a video when the free wheel
/// offers one.
/// </summary>
public class MenuWheelFortune : Menu
{
    public WheelOfFortune wheelOfFortune;
    public Button buttonBack;

    // Set by WheelOfFortune when a spin starts.
    public bool lastSpinWasFreeSpin;

    private MenuManagerMainScene menuManager;

    public override void Awake()
    {
        base.Awake();
        menuManager = GameObject.Find("MenuManager").GetComponent<MenuManagerMainScene>();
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
        GameEngineStoreItem premiumSpin = PremiumSpinItem();
        if (premiumSpin != null)
        {
            wheelOfFortune.labelPrice.text = premiumSpin.prices.purchasePrice.ToString("N0");
        }
    }

    private GameEngineStoreItem PremiumSpinItem()
    {
        GameEngineStore store = GameEngineSingleton<PlayerAccount>.Instance.GetStore("Wheel");
        return store != null && store.storeItems.Count > 0 ? store.storeItems[0] : null;
    }

    public void PurchasePremiumSpin()
    {
        GameEngineStoreItem premiumSpin = PremiumSpinItem();
        if (premiumSpin == null)
        {
            return;
        }
        ShowSpinner();
        GameEngineSingleton<PlayerAccount>.Instance.PurchaseItem(premiumSpin, (GameEnginePurchaseItemResult result) =>
        {
            GameEngineSingleton<PlayerAccount>.Instance.SpinUpdateConfigurations(() =>
            {
                HideSpinner();
                UpdateAvailableSpin();
            }, (GameEnginePlayerAccountErrorExecuteCloudScript error) =>
            {
                HideSpinner();
            });
        }, (GameEnginePlayerAccountErrorPurchase error) =>
        {
            HideSpinner();
            if (error.insufficientFunds && IsOpen)
            {
                menuManager.ShowMenu(menuManager.menuItems);
                menuManager.menuItems.ShowCurrency(premiumSpin.prices.purchaseCurrencyID, "Insufficient cash");
            }
        });
    }

    /// <summary>
    /// A free spin for a watched video, when the free wheel offers one.
    /// </summary>
    public void OnVideoSpinClicked()
    {
        PlayerAccount account = GameEngineSingleton<PlayerAccount>.Instance;
        if (!account.spinConfigurations.Free.VideoSpinAvailable || !wheelOfFortune.buttonSpin.interactable)
        {
            return;
        }
        GameEngineSingleton<GameEngineAudio>.Instance.Click();
        ShowSpinner();
        bool shown = GameEngineSingleton<GameEngineAds>.Instance.ShowRewardedVideo(() =>
        {
            account.SpinWatchedVideo(() =>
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
