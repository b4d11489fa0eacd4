/*
 * Rebuilds the list of free-ride levels every time the menu opens, and starts the level the player
 * chooses. OnMenuOpen clones the hidden prefab node once for each enabled free-ride level, names
 * the clone Level plus the level name, and wires its button to OnLevelClicked, which finds the
 * node again by that name. A start stores the level in selectedLevel. OnReadyToStart then copies
 * it into PlayerProfile before MenuManagerMainScene.StartGame loads the level's scene, and when
 * coins run short the shop opens instead.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The training (quick game) menu opened by MenuButtonGameModeQuickGame: one PanelLevelNode a
/// free-ride level, whose Button starts it, locked below the level's rank. A level starts through PlayerAccount.StartFreeRide,
/// which takes its fee; offline the training is free.
/// </summary>
public class MenuQuickGame : Menu
{
    public PanelLevelNode prefabLevelNode;
    public RectTransform contentLevels;
    public Menu menuGameMode;
    public MenuShop menuItems;

    private MenuManagerMainScene menuManager;
    private LevelDefinition selectedLevel;

    public override void Awake()
    {
        base.Awake();
        menuManager = GameObject.Find("MenuManager").GetComponent<MenuManagerMainScene>();
        prefabLevelNode.gameObject.SetActive(false);
    }

    public override void OnMenuOpen()
    {
        base.OnMenuOpen();

        foreach (Transform node in contentLevels)
        {
            Destroy(node.gameObject);
        }

        // A player who is not logged in counts as rank 0. For example, a level with
        // lockRankFreeRide 3 is locked at rank 2 and open at rank 3.
        int rank = 0;
        if (GameEngineSingleton<PlayerAccount>.Instance.IsUserLoggedIn())
        {
            rank = GameEngineSingleton<PlayerProfile>.Instance.rankDefinition.GetRankInfo(GameEngineSingleton<PlayerAccount>.Instance.userProfile.xp).rank;
        }
        // The first level's node is the controller's first selection.
        initialSelectedGameObject = null;
        foreach (LevelDefinition level in GameEngineSingleton<PlayerProfile>.Instance.levelDefinitions)
        {
            if (!level.isFreeRideLevel || level.disabled)
            {
                continue;
            }
            PanelLevelNode node = Instantiate(prefabLevelNode.gameObject, contentLevels, false).GetComponent<PanelLevelNode>();
            node.name = "Level" + level.levelName;
            node.gameObject.SetActive(true);
            node.levelDefinition = level;
            node.isLocked = rank < level.lockRankFreeRide;
            node.GetComponent<Button>().onClick.AddListener(() => OnLevelClicked(level.levelName));
            if (initialSelectedGameObject == null)
            {
                initialSelectedGameObject = node.gameObject;
            }
        }
    }

    /// <summary>
    /// A level node's button: the level's name without spaces.
    /// </summary>
    public void OnLevelClicked(string levelName)
    {
        Transform node = contentLevels.Find("Level" + levelName);
        // A click on a missing, locked or non-interactable node is ignored, and no click sound
        // plays.
        if (node == null || node.GetComponent<PanelLevelNode>().isLocked || IsInteractable() == false)
        {
            return;
        }
        GameEngineSingleton<GameEngineAudio>.Instance.Click();
        selectedLevel = node.GetComponent<PanelLevelNode>().levelDefinition;
        if (GameEngineSingleton<PlayerAccount>.Instance.IsUserLoggedIn() == false)
        {
            OnReadyToStart();
            return;
        }
        ShowSpinner();
        // The spinner stays up until one of the three callbacks runs; the last one only hides it
        // and leaves this menu open.
        GameEngineSingleton<PlayerAccount>.Instance.StartFreeRide(selectedLevel, OnReadyToStart, OnInsufficientCoins, HideSpinner);
    }

    private void OnReadyToStart()
    {
        HideSpinner();
        PlayerProfile playerProfile = GameEngineSingleton<PlayerProfile>.Instance;
        playerProfile.selectedLevelDefinition = selectedLevel;
        // Cleared so that an event left from an earlier selection is not carried into this free
        // ride.
        playerProfile.selectedEventDefinition = null;
        playerProfile.SetLastPlayedLevel(selectedLevel.levelName);
        // The GameObject name of this menu, stored as the place to come back to after the game.
        playerProfile.returnToMenuAfterGame = name;
        menuManager.StartGame(this, selectedLevel.sceneName);
    }

    private void OnInsufficientCoins()
    {
        HideSpinner();
        menuManager.ShowMenu(menuItems);
        menuItems.ShowCurrency("CN", "Insufficient coins");
    }

    public void OnBackClicked()
    {
        GameEngineSingleton<GameEngineAudio>.Instance.Click();
        menuManager.ShowMenu(menuGameMode);
    }
}
