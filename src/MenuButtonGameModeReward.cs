/*
 * Rewards-shop button that stays disabled until the tutorial reward is unlocked. It shows an
 * availability badge when the "Items" store exists and some item can be bought with virtual
 * currency.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuButtonGameModeReward : MenuButtonGameMode
{
    public Text labelScrollText;
    public RectTransform imageAvailable;

    public override void OnUpdate()
    {
        // The online text is set before base.OnUpdate, so UpdateSlidingText shows the
        // reward-specific message.
        if (GameEngineSingleton<Items>.Instance.isNewRewardAvailable == true)
        {
            slidingTextOnline = "YOU EARNED A NEW REWARD";
        }
        else
        {
            slidingTextOnline = "GET OR EARN NEW ITEMS LIKE BOARDS, CHARACTERS, TRICKS, ...";
        }

        base.OnUpdate();

        if (menuGameMode.rewardPlayedTutorial.unlockedOrOfflineCacheUnlocked == false)
        {
            this.DisableItem();
        }

        if (GameEngineSingleton<PlayerAccount>.Instance.GetStore("Items") == null)
        {
            imageAvailable.gameObject.SetActive(false);
        }
        else
        {
            if (GameEngineSingleton<PlayerAccount>.Instance.GetStore("Items").CanPurchaseAnyItemWithVirtualCurrency() == true)
            {
                imageAvailable.gameObject.SetActive(true);
            }
            else
            {
                imageAvailable.gameObject.SetActive(false);
            }
        }

        // While the user is logged in without the rewards-menu reward, the owning menu's header
        // panel is faded out with 0.3.
        if (GameEngineSingleton<PlayerAccount>.Instance.IsUserLoggedIn() == true)
        {
            if (menuGameMode.rewardOpenedRewardsMenu.unlockedOrOfflineCacheUnlocked == false)
            {
                menuGameMode.menuHeader.FadeOutPanel(0.3f);
            }
        }
    }

    public override void OnClicked()
    {
        base.OnClicked();
        // After base.OnClicked has shown menuToOpen, the menu is cast to MenuShop to show its
        // items.
        if (menuToOpen != null)
        {
            ((MenuShop)menuToOpen).ShowItems();
        }
    }
}
