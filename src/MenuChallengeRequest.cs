/*
 * Popup for an incoming challenge request, filled in by Menu.NotificationShowChallengeRequest
 * before it is pushed. Ignore pops the popup; accept pops it and passes the request on to the
 * online challenges menu.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MenuChallengeRequest : Menu
{
    public Button buttonIgnore;
    public Button buttonAccept;
    public Text labelName;
    public Text labelPrice;
    public Text labelEvent;
    public Image imageProfile;
    public Image imageEvent;

    public MenuOnlineChallenges menuOnlineChallenges;

    public GameEngineChallengeRequest challengeRequest;

    public void OnIgnoreClicked()
    {
        if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay == true)
        {
            Debug.Log("PanelChallenge::OnIgnoreClicked");
        }
        GameEngineSingleton<GameEngineAudio>.Instance.Click();

        var menuManager = GameObject.Find("MenuManager").GetComponent<MenuManager>();
        menuManager.PopMenu(false);
    }

    public void OnAcceptClicked()
    {
        if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay == true)
        {
            Debug.Log("PanelChallenge::OnAcceptClicked");
        }
        GameEngineSingleton<GameEngineAudio>.Instance.Click();

        var menuManager = GameObject.Find("MenuManager").GetComponent<MenuManager>();
        menuManager.PopMenu(false);
        // PopMenu runs first, so CurrentMenu is the menu underneath. If that is already the online
        // challenges menu, the request is handed over and processed at once; otherwise that menu
        // is shown and then given the request.
        if (menuManager.CurrentMenu == this.menuOnlineChallenges)
        {
            menuOnlineChallenges.challengeRequest = this.challengeRequest;
            menuOnlineChallenges.ChallengeRequest();
        }
        else
        {
            menuManager.ShowMenu(menuOnlineChallenges);
            menuOnlineChallenges.challengeRequest = this.challengeRequest;
        }        
    }
}
