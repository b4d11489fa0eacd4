using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MenuFrameworkTests : EngineTest
{
    class TestMenu : GameEngineMenu
    {
        public readonly List<string> log = new List<string>();
        public Action opening;
        public string handedOver;
        public string handedOverAtOpen;

        public override void OnMenuOpening() { log.Add("Opening"); handedOver = null; if (opening != null) opening(); }
        public override void OnMenuOpen() { log.Add("Open"); handedOverAtOpen = handedOver; }
        public override void OnMenuOpened() { log.Add("Opened"); }
        public override void OnMenuClosing() { log.Add("Closing:" + IsOpen); }
        public override void OnMenuClose() { log.Add("Close"); }
        public override void OnMenuClosed() { log.Add("Closed"); }
        public override void OnMenuPoped(GameEngineMenu menu) { log.Add("Poped:" + menu.name); }
    }

    readonly GameEngineMenuManager manager;

    public MenuFrameworkTests()
    {
        manager = new GameObject("MenuManager").AddComponent<MenuManager>();
    }

    static void StepUntil(Func<bool> done)
    {
        for (int i = 0; i < 600 && !done(); i++)
            Step();
        Assert.True(done(), "timed out");
    }

    // A menu object as a scene gives it: every reference wired, no header.
    static T NewWired<T>(string name) where T : Menu
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        T menu = go.AddComponent<T>();
        SceneWiring.Wire(go);
        menu.menuHeader = null;
        return menu;
    }

    static TestMenu NewMenu(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go.AddComponent<TestMenu>();
    }

    static void Step()
    {
        EngineLoop.Step(1 / 60f);
    }

    [Fact]
    public void ShowReplacesPushKeepsBelowOpenPopAndBack()
    {
        TestMenu a = NewMenu("A"), b = NewMenu("B"), c = NewMenu("C");

        manager.ShowMenu(a);
        Assert.Same(a, manager.CurrentMenu);
        Assert.False(a.IsOpen);
        Step();
        Assert.Equal(new[] { "Opening", "Open", "Opened" }, a.log);
        Assert.True(a.IsInteractable());

        manager.PushMenu(b);
        Step();
        Assert.True(b.IsOpen);
        Assert.True(a.IsOpen);
        Assert.True(a.gameObject.activeSelf);
        Assert.False(a.IsInteractable());
        Assert.DoesNotContain("Closing:False", a.log);

        a.log.Clear();
        manager.PopMenu();
        Assert.Same(a, manager.CurrentMenu);
        Assert.False(b.IsOpen);
        Assert.False(b.gameObject.activeSelf);
        Step();
        Assert.Equal(new[] { "Poped:B" }, a.log);
        Assert.Equal(new[] { "Closing:False", "Close", "Closed" }, b.log.GetRange(3, 3));
        Assert.True(a.IsInteractable());

        a.log.Clear();
        manager.ShowMenu(c);
        Assert.Equal(new[] { "Closing:False", "Close", "Closed" }, a.log);
        Assert.False(a.gameObject.activeSelf);
        Step();
        Assert.True(c.IsOpen);

        // Back with nothing pushed shows the menu shown before; with a pushed menu it pops.
        manager.BackMenu();
        Step();
        Assert.Same(a, manager.CurrentMenu);
        Assert.True(a.IsOpen);
        Assert.False(c.IsOpen);
        manager.PushMenu(b);
        manager.BackMenu();
        Assert.Same(a, manager.CurrentMenu);

        manager.ShowMenu();
        Assert.Null(manager.CurrentMenu);
        Assert.False(a.IsOpen);
    }

    [Fact]
    public void ShowFromOpeningRedirectsAndAValueHandedOverAfterShowSurvives()
    {
        TestMenu main = NewMenu("Main"), result = NewMenu("Result");
        main.opening = () => manager.ShowMenu(result, true);

        manager.ShowMenu(main);
        result.handedOver = "challenge";
        Step();
        Step();

        Assert.Same(result, manager.CurrentMenu);
        Assert.True(result.IsOpen);
        Assert.Equal("challenge", result.handedOverAtOpen);
        Assert.Equal(new[] { "Opening" }, main.log);
        Assert.False(main.IsOpen);
        Assert.False(main.gameObject.activeSelf);
    }

    [Fact]
    public void CallbacksRunAfterOpenedAndAfterClosed()
    {
        TestMenu a = NewMenu("A"), b = NewMenu("B");
        manager.ShowMenu(a);
        Step();
        List<string> order = new List<string>();
        manager.PushMenu(b, null, () => order.Add("opened:" + b.log.Count), null, () => order.Add("closed:" + b.log.Count));
        Step();
        manager.PopMenu(false);
        Assert.Equal(new[] { "opened:3", "closed:6" }, order);
    }

    [Fact]
    public void DialogButtonsCallBackAfterClosingAndTheCloneIsDestroyed()
    {
        TestMenu below = NewMenu("Below");
        manager.ShowMenu(below);
        Step();
        Dialog prefab = NewWired<Dialog>("Dialog");

        Dialog dialog = UnityEngine.Object.Instantiate(prefab.gameObject).GetComponent<Dialog>();
        Dialog answered = null;
        dialog.onRightButton = d => { answered = d; Assert.Same(below, manager.CurrentMenu); };
        manager.PushMenu(dialog);
        Step();
        Assert.False(dialog.panelButtonLeft.activeSelf);
        Assert.True(dialog.panelButtonRight.activeSelf);
        dialog.OnRightButtonClicked();
        Assert.Same(dialog, answered);
        Assert.Same(below, manager.CurrentMenu);
        Step();
        Assert.True(dialog == null);
        Assert.True(prefab != null);

        // Back counts as the right button when onCloseIsRight.
        Dialog retry = UnityEngine.Object.Instantiate(prefab.gameObject).GetComponent<Dialog>();
        bool left = false, right = false;
        retry.onLeftButton = d => left = true;
        retry.onRightButton = d => right = true;
        retry.onCloseIsRight = true;
        manager.PushMenu(retry);
        Step();
        Assert.True(retry.panelButtonLeft.activeSelf);
        retry.OnBackClicked();
        Assert.True(right);
        Assert.False(left);
        Assert.Same(below, manager.CurrentMenu);

        // A dialog that does not close on its buttons stays, on back too.
        Dialog gate = UnityEngine.Object.Instantiate(prefab.gameObject).GetComponent<Dialog>();
        int clicks = 0;
        gate.onRightButton = d => clicks++;
        gate.dontCloseOnButtonClick = true;
        manager.PushMenu(gate);
        Step();
        gate.OnRightButtonClicked();
        gate.OnBackClicked();
        Assert.Equal(1, clicks);
        Assert.Same(gate, manager.CurrentMenu);
    }

    [Fact]
    public void APurchaseInTheShopReachesMenuShopWhichShowsItAndATabOpensOnInsufficientCoins()
    {
        bool loggedIn = false;
        Action<GameEnginePlayerAccountLoginResult> handler = r => loggedIn = r.error == null;
        GameEnginePlayerAccount<PlayerAccount>.onPlayerLoginWithResult += handler;
        try
        {
            PlayerAccount.Instance.Login();
            StepUntil(() => loggedIn && PlayerAccount.Instance.GetStore("Items") != null && PlayerAccount.Instance.GetStore("Items").storeItems.Count > 0);
        }
        finally
        {
            GameEnginePlayerAccount<PlayerAccount>.onPlayerLoginWithResult -= handler;
        }
        // No item asset names its own row prefab; the stand-in's asset wiring gives each a blank one.
        foreach (GameEngineStoreItem storeItem in PlayerAccount.Instance.GetStore("Items").storeItems)
            storeItem.itemDefinition.prefabNodeItem = null;
        MenuShop shop = NewWired<MenuShop>("MenuShop");
        shop.prefabDialogItemPurchased.menuHeader = null;
        // The row prefabs lie deeper than the wiring reaches from the shop: wired as their own
        // roots, with the CanvasGroup their progress frame carries.
        foreach (GameEngineShopPanel panel in new[] { shop.showPanelItems, shop.shopPanelCurrency })
        {
            SceneWiring.Wire(panel.prefabNodeItem.gameObject);
            panel.prefabNodeItem.imageProgressFrame.gameObject.AddComponent<CanvasGroup>();
        }

        // The tab is picked right after ShowMenu, before the shop builds its panels.
        manager.ShowMenu(shop);
        shop.ShowItems();
        Step();
        Assert.Same(shop, shop.showPanelItems.menu);
        Assert.Same(shop, shop.shopPanelCurrency.menu);
        Assert.True(shop.showPanelItems.gameObject.activeSelf);
        Assert.False(shop.shopPanelCurrency.gameObject.activeSelf);
        Assert.True(GameEngineSingleton<GameEngineStorage>.Instance.plist.getBool("HasVisitedRewardsMenu"));
        GameEngineShopItemPurchaseVirtual trick = (GameEngineShopItemPurchaseVirtual)shop.showPanelItems.items.Find(i => i.storeItem.itemDefinition.itemID == "trick_05");
        GameEngineShopItemPurchaseVirtual secondTrick = (GameEngineShopItemPurchaseVirtual)shop.showPanelItems.items.Find(i => i.storeItem.itemDefinition.itemID == "trick_06");

        int coins = PlayerAccount.Instance.userProfile.coins;
        trick.OnPurchaseVirtualCurrencyClicked();
        StepUntil(() => manager.CurrentMenu is DialogItemPurchased);
        Assert.Equal(coins - trick.storeItem.prices.purchasePrice, PlayerAccount.Instance.userProfile.coins);
        Assert.False(shop.IsSpinnerActive());
        manager.PopMenu();
        Assert.Same(shop, manager.CurrentMenu);

        // What is left is less than the second trick's price.
        Assert.True(PlayerAccount.Instance.userProfile.coins < secondTrick.storeItem.prices.purchasePrice);
        secondTrick.OnPurchaseVirtualCurrencyClicked();
        StepUntil(() => shop.shopPanelCurrency.gameObject.activeSelf);
        Assert.False(shop.showPanelItems.gameObject.activeSelf);
        Assert.Equal("Insufficient coins", shop.labelMessage.text);
        Assert.NotEmpty(shop.shopPanelCurrency.items);
    }
}
