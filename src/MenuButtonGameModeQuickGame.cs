/*
 * Training button whose header reads "TRAINING" when logged in and "OFFLINE TRAINING" otherwise.
 * Logged in, it needs the rewards-menu reward unlocked; offline, it needs only the tutorial
 * reward, whose state is also logged.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuButtonGameModeQuickGame : MenuButtonGameMode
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
            labelHeader.text = "TRAINING";

            if (menuGameMode.rewardOpenedRewardsMenu.unlockedOrOfflineCacheUnlocked == false)
            {
                this.DisableItem();
            }
        }
        else
        {
            UnityEngine.Debug.Log("unlocked:" + menuGameMode.rewardPlayedTutorial.unlockedOrOfflineCacheUnlocked);
            if (menuGameMode.rewardPlayedTutorial.unlockedOrOfflineCacheUnlocked == false)
            {
                this.DisableItem();
            }
            labelHeader.text = "OFFLINE TRAINING";
        }
    }
}
