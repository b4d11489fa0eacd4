/*
 * Tutorial button that starts the tutorial level instead of opening a menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuButtonGameModeTutorial : MenuButtonGameMode
{
    public LevelDefinition levelDefinitionTutorial;

    public override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Stores the mode, the tutorial level and the current menu's name to return to. It then passes
    /// the scene name to the owning menu, which removes its callbacks and starts the game.
    /// </summary>
    public override void OnClicked()
    {
        base.OnClicked();        
        GameEngineSingleton<GameEngineAudio>.Instance.Click();

        playerProfile.selectedGameModeDefinition = gameModeDefinition;
        playerProfile.selectedLevelDefinition = levelDefinitionTutorial;

        playerProfile.returnToMenuAfterGame = menuManager.CurrentMenu.name;

        menuGameMode.OnStartTutorial(levelDefinitionTutorial.sceneName);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // Offline users keep the base state. Logged in, a finished tutorial disables the button
        // until the rewards-menu reward is unlocked, and an unfinished one fades out the header
        // panel.
        if (GameEngineSingleton<PlayerAccount>.Instance.IsUserLoggedIn() == false)
        {
            return;
        }

        if (menuGameMode.rewardPlayedTutorial.unlockedOrOfflineCacheUnlocked == true)
        {
            if (menuGameMode.rewardOpenedRewardsMenu.unlockedOrOfflineCacheUnlocked == false)
            {
                this.DisableItem();
            }
        }
        else
        {
            menuGameMode.menuHeader.FadeOutPanel(0.3f);
        }
    }
}
