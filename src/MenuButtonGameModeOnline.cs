/*
 * Online button that is enabled only when the user is logged in and both the tutorial reward and
 * the rewards-menu reward are unlocked; otherwise it is disabled after the base update.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuButtonGameModeOnline : MenuButtonGameMode
{
    public Text labelHeader;

    public override void Start()
    {
        base.Start();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        if (GameEngineSingleton<PlayerAccount>.Instance.IsUserLoggedIn() == true)
        {
            if (menuGameMode.rewardOpenedRewardsMenu.unlockedOrOfflineCacheUnlocked == false ||
                menuGameMode.rewardPlayedTutorial.unlockedOrOfflineCacheUnlocked == false)
            {
                this.DisableItem();
            }
        }
        else
        {
            this.DisableItem();
        }        
    }
}
