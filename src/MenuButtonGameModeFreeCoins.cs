/*
 * Free-coins button that stays disabled until the tutorial reward is unlocked. A click plays a
 * rewarded video when one is available; otherwise it opens the items menu on the "CN" currency. A
 * watched video logs and grants itemFreeCoinsVideo and spawns a coin animation of 20 coins.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuButtonGameModeFreeCoins : MenuButtonGameMode
{
    public Text labelScrollText;
    public RectTransform imageAvailable;
    public GameEngineItemDefinition itemFreeCoinsVideo;
    public CoinMover coinMover;

    public override void OnUpdate()
    {
        base.OnUpdate();

        // Clears any coin animation left over from a previous grant each time the buttons are
        // refreshed.
        coinMover.Reset();

        if (menuGameMode.rewardPlayedTutorial.unlockedOrOfflineCacheUnlocked == false)
        {
            this.DisableItem();
        }        
    }

    public override void OnClicked()
    {
        base.OnClicked();

        GameEngineSingleton<GameEngineAudio>.Instance.Click();
        if (GameEngineSingleton<GameEngineAds>.Instance.IsRewardedVideoAvailable() == true)
        {
            GameEngineSingleton<GameEngineAds>.Instance.ShowRewardedVideo(OnVideoWatched);
        }
        else
        {
            MenuManagerMainScene menuManager = GameObject.Find("MenuManager").GetComponent<MenuManagerMainScene>();
            menuManager.ShowMenu(menuManager.menuItems);
            menuManager.menuItems.ShowCurrency("CN");
        }       
    }
    public void OnVideoWatched()
    {
        GameEngineSingleton<GameEngineAnalytics>.Instance.AddVirtualCurrency(itemFreeCoinsVideo, "Offer");
        GameEngineSingleton<PlayerAccount>.Instance.GrantItem(itemFreeCoinsVideo, null, null);

        coinMover.count = 20;
        coinMover.Spawn();
    }    

    public override void OnClose()
    {
        base.OnClose();
        coinMover.Reset();
    }
}
