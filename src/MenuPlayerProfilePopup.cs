/*
 * Shows the local player's profile at once and fetches any other player's profile through
 * PlayerAccount.GetPlayerProfile, with a loading state in between. A reply is ignored if it
 * arrives after the popup has closed or after playerID has changed. A failed fetch closes the
 * popup, but only while it is the top menu.
 */
using UnityEngine;

/// <summary>
/// Popup with a player's profile: the local one at once, another one once the account has
/// fetched it.
/// </summary>
public class MenuPlayerProfilePopup : Menu
{
    public string playerID;
    public PanelProfile panelProfile;

    private MenuManager menuManager;

    public override void Awake()
    {
        base.Awake();
        menuManager = GameObject.Find("MenuManager").GetComponent<MenuManager>();
    }

    public override void OnMenuOpen()
    {
        base.OnMenuOpen();

        PlayerAccount account = GameEngineSingleton<PlayerAccount>.Instance;
        if (playerID == account.userProfile.userPlayerAccountID)
        {
            panelProfile.ShowProfile(account.userProfile);
            return;
        }

        panelProfile.ShowLoading();
        // Copied so that both callbacks compare against the ID this request was made for, not a
        // later value of playerID.
        string requestedID = playerID;
        account.GetPlayerProfile(requestedID, (PlayerAccountProfile profile) =>
        {
            if (IsOpen && requestedID == playerID)
            {
                panelProfile.ShowProfile(profile);
            }
        }, (GameEnginePlayerAccountError error) =>
        {
            Debug.LogWarning("MenuPlayerProfilePopup: profile of " + requestedID + " not loaded: " + error.errorMessage);
            if (IsOpen && menuManager.CurrentMenu == this)
            {
                menuManager.PopMenu(false);
            }
        });
    }

    public void OnBackClicked()
    {
        GameEngineSingleton<GameEngineAudio>.Instance.Click();
        if (menuManager.CurrentMenu == this)
        {
            menuManager.PopMenu(false);
        }
    }
}
