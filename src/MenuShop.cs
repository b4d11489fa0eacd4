using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The shop (the rewards menu): the "Items" store in showPanelItems, the coin and cash stores in
/// shopPanelCurrency. ShowItems/ShowCurrency pick the tab; they may be called right after ShowMenu,
/// before the shop's OnMenuOpen builds the panels.
/// </summary>
public class MenuShop : Menu
{
    public GameEngineShopPanel showPanelItems;
    public GameEngineShopPanel shopPanelCurrency;
    public DialogItemPurchased prefabDialogItemPurchased;
    public Text labelMessage;

    // null for the items tab, else the currency shown: "CN" coins or "CA" cash.
    private string currency;

    private MenuManager menuManager;

    public override void Awake()
    {
        base.Awake();
        menuManager = GameObject.Find("MenuManager").GetComponent<MenuManager>();
    }

    public override void OnMenuOpen()
    {
        base.OnMenuOpen();

        foreach (GameEngineShopPanel panel in new GameEngineShopPanel[] { showPanelItems, shopPanelCurrency })
        {
            panel.menu = this;
            panel.menuManager = menuManager;
            panel.onInsufficientFunds = OnInsufficientFunds;
            panel.onItemsChanged = OnItemsChanged;
        }
        ShowTab();

        GameEngineSingleton<GameEngineStorage>.Instance.plist.setBool("HasVisitedRewardsMenu", true);
        GameEngineSingleton<GameEngineStorage>.Instance.Save();
        GameEngineSingleton<Items>.Instance.AccountForReward(RewardConditionType.OpenedRewardsMenu);
    }

    public void ShowItems()
    {
        currency = null;
        labelMessage.text = string.Empty;
        if (IsOpen)
        {
            ShowTab();
        }
    }

    public void ShowCurrency(string currency, string message = null)
    {
        this.currency = currency;
        labelMessage.text = message ?? string.Empty;
        if (IsOpen)
        {
            ShowTab();
        }
    }

    // The shown panel is rebuilt once it is switched on, so its new rows run Awake; the stores
    // arrive with the title data after login, so they are picked on each show.
    private void ShowTab()
    {
        showPanelItems.gameObject.SetActive(currency == null);
        shopPanelCurrency.gameObject.SetActive(currency != null);
        GameEngineShopPanel panel = currency == null ? showPanelItems : shopPanelCurrency;
        panel.SelectStore(currency == null ? "Items" : currency == "CA" ? "Cash" : "Coins");
        panel.Rebuild();
    }

    public void PurchaseItem(GameEngineShopPanel panel, GameEngineStoreItem storeItem)
    {
        panel.PurchaseItem(storeItem);
    }

    /// <summary>
    /// Reached from a shop item once its purchase has gone through.
    /// </summary>
    public void OnItemPurchased(GameEngineShopItem item)
    {
        showPanelItems.UpdateItems();
        shopPanelCurrency.UpdateItems();
        // The bought row shows other buttons now: the rows' neighbours are set anew.
        showPanelItems.RebuildNavigation();
        shopPanelCurrency.RebuildNavigation();
        if (menuHeader != null)
        {
            menuHeader.UpdateHeader();
        }

        DialogItemPurchased dialog = GameObject.Instantiate(prefabDialogItemPurchased.gameObject).GetComponent<DialogItemPurchased>();
        dialog.ShowPurchasedItem(item.storeItem);
        menuManager.PushMenu(dialog);
    }

    public void OnInsufficientFunds(GameEngineShopItem item, string currencyID)
    {
        ShowCurrency(currencyID, currencyID == "CA" ? "Insufficient cash" : "Insufficient coins");
    }

    public void OnItemsChanged()
    {
        if (menuHeader != null)
        {
            menuHeader.UpdateHeader();
        }
    }

    public void OnItemsClicked()
    {
        GameEngineSingleton<GameEngineAudio>.Instance.Click();
        ShowItems();
    }

    public void OnCoinsClicked()
    {
        GameEngineSingleton<GameEngineAudio>.Instance.Click();
        ShowCurrency("CN");
    }

    public void OnCashClicked()
    {
        GameEngineSingleton<GameEngineAudio>.Instance.Click();
        ShowCurrency("CA");
    }

    public void OnBackClicked()
    {
        GameEngineSingleton<GameEngineAudio>.Instance.Click();
        menuManager.BackMenu();
    }
}
