/*
 * Base behaviour for the game-mode buttons on the mode-selection menu. Start wires the click
 * handler, and clicking stores the mode on the player profile and shows menuToOpen. OnUpdate,
 * called by the owning menu, refreshes the sliding text and then locks or unlocks the button.
 * Subclasses call base.OnUpdate and then DisableItem for their own unlock rules, so their rules
 * override the base unlock.
 */
using UnityEngine;
using UnityEngine.UI;




public class MenuButtonGameMode : MonoBehaviour
{
    protected PlayerProfile playerProfile;
    

    protected Button button;
    protected MenuManagerMainScene menuManager;

    public MenuGameMode menuGameMode;
    
    public Menu menuToOpen;
    public GameModeDefinition gameModeDefinition;
    public bool hideIfLocked;
    public bool disableIfLocked;
    public bool lockIfOffline;

    public string slidingTextOnline;
    public string slidingTextOffline;
    public Text labelSlidingText;

    /// <summary>
    /// Stays false until Start runs, then follows the last EnableItem or DisableItem; autoplay
    /// clicks only buttons with it set.
    /// </summary>
    public bool isEnabled = false;

    CanvasGroup canvasGroup = null;

    public virtual void Start()
    {
        playerProfile = GameEngineSingleton<PlayerProfile>.Instance;        
        menuManager = GameObject.Find("MenuManager").GetComponent<MenuManagerMainScene>();        
        button = this.GetComponent<Button>();        
        button.onClick.AddListener(OnClicked);
        // Optional; without a CanvasGroup the dimming mode changes nothing but isEnabled.
        canvasGroup = this.GetComponent<CanvasGroup>();
        isEnabled = true;
    }

    public virtual void UpdateSlidingText()
    {
        if (GameEngineSingleton<PlayerAccount>.Instance.IsUserLoggedIn())
        {
            if (labelSlidingText != null)
            {
                labelSlidingText.text = slidingTextOnline;
            }
        }
        else
        {
            if (labelSlidingText != null)
            {
                labelSlidingText.text = slidingTextOffline;
            }
        }
    }

    public virtual void OnClicked()
    {
        if (menuToOpen != null)
        {
            playerProfile.selectedGameModeDefinition = gameModeDefinition;
            GameEngineSingleton<GameEngineAudio>.Instance.Click();            
            menuManager.ShowMenu(menuToOpen);
        }
    }

    public virtual void OnUpdate()
    {
        //update text
        UpdateSlidingText();

        if (GameEngineSingleton<PlayerAccount>.Instance.IsUserLoggedIn() == false && lockIfOffline == true)
        {
            DisableItem();
            return;
        }

        EnableItem();
    }

    /// <summary>
    /// With hideIfLocked the object is deactivated, and its CanvasGroup is reset to full opacity
    /// and interactivity so it looks normal when shown again. With disableIfLocked it is dimmed to
    /// 0.3 alpha and blocks input. With neither flag, only isEnabled changes.
    /// </summary>
    public void DisableItem()
    {
        if (hideIfLocked == true)
        {
            this.gameObject.SetActive(false);
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 1.0f;
                canvasGroup.interactable = true;
            }
        }
        else
        {
            if (disableIfLocked == true)
            {
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 0.3f;
                    canvasGroup.interactable = false;
                    this.gameObject.SetActive(true);
                }
            }
        }
        isEnabled = false;
    }

    public void EnableItem()
    {
        if (hideIfLocked == true)
        {
            this.gameObject.SetActive(true);
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 1.0f;
                canvasGroup.interactable = true;
            }
        }
        else
        {
            if (disableIfLocked == true)
            {
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 1.0f;
                    canvasGroup.interactable = true;
                }
                this.gameObject.SetActive(true);
            }
        }
        isEnabled = true;
    }

    /// <summary>
    /// Used by autoplay; clicks only a button that is enabled and active.
    /// </summary>
    public void TryAutoplay()
    {
        if (isEnabled == true && this.gameObject.GetActive() == true)
        {            
            OnClicked();
        }
    }

    public virtual void OnClose()
    {

    }
}
