/*
 * Keeps the menu top bar in step with the player's account and fades it in and out. OnMenuOpen
 * subscribes UpdateHeader to the account's currency and account-info events, and OnMenuClose
 * unsubscribes it, so the labels, rank and picture refresh while a menu is open. UpdateHeader
 * reads the PlayerAccount profile again on every call and keeps no copy. Fade only records a
 * target alpha and a speed, and Update moves the CanvasGroup alpha toward that target each frame.
 * The navigation buttons play a click and pass the switch to the MenuManagerMainScene found in
 * Awake, so an object named MenuManager must exist when the header wakes.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Top bar of the menus: coins, cash, name, rank and avatar of the player, and the buttons to the
/// leaderboard, friends, profile, shop and main menu. It can fade out and in.
/// </summary>
public class MenuHeader : MonoBehaviour
{
    public Text labelCoins;
    public Text labelCash;
    public Text labelName;
    public Image imageProfile;
    public RankStatus rankStatus;
    public Button buttonLeaderboards;
    public Button buttonHome;

    private MenuManagerMainScene menuManager;
    private CanvasGroup canvasGroup_;
    private float alphaTarget = 1f;
    /// <summary>
    /// Alpha units per second, set to 1/seconds by a timed fade. It keeps its last value after a
    /// fade ends, and a zero-second fade leaves it unchanged.
    /// </summary>
    private float fadeSpeed;

    void Awake()
    {
        menuManager = GameObject.Find("MenuManager").GetComponent<MenuManagerMainScene>();
    }

    /// <summary>
    /// Looked up on first use, and a CanvasGroup is added when the object has none, so fading works
    /// even if the scene sets none up.
    /// </summary>
    private CanvasGroup canvasGroup
    {
        get
        {
            if (canvasGroup_ == null)
            {
                canvasGroup_ = GetComponent<CanvasGroup>();
                if (canvasGroup_ == null)
                {
                    canvasGroup_ = gameObject.AddComponent<CanvasGroup>();
                }
            }
            return canvasGroup_;
        }
    }

    void Update()
    {
        if (canvasGroup.alpha != alphaTarget)
        {
            // Unscaled time keeps the fade running while Time.timeScale is 0. Example:
            // FadeOutPanel(0.5f) sets fadeSpeed to 2, so alpha drops from 1 to 0 in half a second.
            canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, alphaTarget, fadeSpeed * Time.unscaledDeltaTime);
        }
    }

    public void UpdateHeader()
    {
        PlayerAccountProfile profile = GameEngineSingleton<PlayerAccount>.Instance.userProfile;
        SetCoinsLabel(profile.coins);
        SetCashLabel(profile.cash);
        labelName.text = profile.userDisplayName;
        rankStatus.SetRank(GameEngineSingleton<PlayerProfile>.Instance.rankDefinition.GetRankInfo(profile.xp));
        // When the profile has no picture, the previous sprite stays on screen.
        if (profile.userProfilePicture != null)
        {
            imageProfile.sprite = profile.userProfilePicture;
        }
    }

    public void OnMenuOpen()
    {
        // Pairs with OnMenuClose; removed first so a header shared by stacked menus subscribes once.
        GameEnginePlayerAccount<PlayerAccount>.onVirtualCurrencyChanged -= UpdateHeader;
        GameEnginePlayerAccount<PlayerAccount>.onAccountInfoUpdated -= UpdateHeader;
        GameEnginePlayerAccount<PlayerAccount>.onVirtualCurrencyChanged += UpdateHeader;
        GameEnginePlayerAccount<PlayerAccount>.onAccountInfoUpdated += UpdateHeader;
        // MenuLeaderboard turns its button off while it is open.
        buttonLeaderboards.interactable = true;
        ShowPanel();
    }

    public void OnMenuClose()
    {
        GameEnginePlayerAccount<PlayerAccount>.onVirtualCurrencyChanged -= UpdateHeader;
        GameEnginePlayerAccount<PlayerAccount>.onAccountInfoUpdated -= UpdateHeader;
    }

    public void SetCoinsLabel(int coins)
    {
        // N0 adds the current culture's group separators and no decimals; for example, 12500
        // becomes 12,500 under an English culture.
        labelCoins.text = coins.ToString("N0");
    }

    public void SetCashLabel(int cash)
    {
        labelCash.text = cash.ToString("N0");
    }

    public void ShowPanel()
    {
        FadeInPanel(0);
    }

    public void FadeInPanel(float seconds)
    {
        Fade(1f, seconds);
    }

    public void FadeOutPanel(float seconds)
    {
        Fade(0f, seconds);
    }

    private void Fade(float alpha, float seconds)
    {
        alphaTarget = alpha;
        // Interactability changes at once, not when the fade ends, so a header that is fading out
        // stops taking clicks immediately.
        canvasGroup.interactable = alpha > 0f;
        if (seconds <= 0f)
        {
            canvasGroup.alpha = alpha;
        }
        else
        {
            fadeSpeed = 1f / seconds;
        }
    }

    public void OnLeaderboardClicked()
    {
        GameEngineSingleton<GameEngineAudio>.Instance.Click();
        menuManager.ShowMenu(menuManager.menuLeaderboard);
    }

    public void OnFriendsClicked()
    {
        GameEngineSingleton<GameEngineAudio>.Instance.Click();
        menuManager.ShowMenu(menuManager.menuFriends);
    }

    public void OnProfileClicked()
    {
        GameEngineSingleton<GameEngineAudio>.Instance.Click();
        MenuPlayerProfilePopup popup = menuManager.menuPlayerProfile as MenuPlayerProfilePopup;
        if (popup != null)
        {
            // The local ID sends the popup down its no-fetch branch, which shows the profile
            // already held.
            popup.playerID = GameEngineSingleton<PlayerAccount>.Instance.userProfile.userPlayerAccountID;
        }
        // Opened with PushMenu, and MenuPlayerProfilePopup closes itself with PopMenu.
        menuManager.PushMenu(menuManager.menuPlayerProfile);
    }

    public void OnShopClicked()
    {
        GameEngineSingleton<GameEngineAudio>.Instance.Click();
        menuManager.ShowMenu(menuManager.menuItems);
        menuManager.menuItems.ShowItems();
    }

    public void OnHomeClicked()
    {
        GameEngineSingleton<GameEngineAudio>.Instance.Click();
        menuManager.ShowMenu(menuManager.menuMain);
    }
}
