using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Message box with a header, a title, a text and up to two buttons. A button closes the dialog
/// (unless dontCloseOnButtonClick) and then calls its callback with the dialog. The left button
/// shows only when it has a callback.
/// </summary>
public class Dialog : Menu
{
    public Text labelHeader;
    public Text labelTitle;
    public Text labelText;
    public Text labelButtonLeft;
    public Text labelButtonRight;
    public GameObject panelButtonLeft;
    public GameObject panelButtonRight;
    public RectTransform contentRect;

    public Action<Dialog> onLeftButton;
    public Action<Dialog> onRightButton;

    // Closing the dialog (back key) counts as the right button.
    public bool onCloseIsRight;
    public bool dontCloseOnButtonClick;

    private MenuManager menuManager;

    public override void Awake()
    {
        base.Awake();
        menuManager = GameObject.Find("MenuManager").GetComponent<MenuManager>();
    }

    public override void OnMenuOpen()
    {
        base.OnMenuOpen();
        panelButtonLeft.SetActive(onLeftButton != null);
        panelButtonRight.SetActive(true);
    }

    public virtual void OnLeftButtonClicked()
    {
        GameEngineAudio.Instance.Click();
        Close();
        if (onLeftButton != null)
        {
            onLeftButton(this);
        }
    }

    /// <summary>
    /// Also invoked by name (MenuMain's autoplay), so the name must stay.
    /// </summary>
    public virtual void OnRightButtonClicked()
    {
        GameEngineAudio.Instance.Click();
        Close();
        if (onRightButton != null)
        {
            onRightButton(this);
        }
    }

    /// <summary>
    /// The back key: the right button when onCloseIsRight, else a plain close. A dialog that does
    /// not close on its buttons does not close this way either.
    /// </summary>
    public void OnBackClicked()
    {
        if (onCloseIsRight)
        {
            OnRightButtonClicked();
        }
        else if (!dontCloseOnButtonClick)
        {
            GameEngineAudio.Instance.Click();
            Close();
        }
    }

    public override void OnMenuClosed()
    {
        base.OnMenuClosed();
        // A dialog made from its prefab for one use is gone once closed; a dialog placed in the
        // scene (the level's DialogTutor) stays for its next show.
        if (name.EndsWith("(Clone)"))
        {
            Destroy(gameObject);
        }
    }

    private void Close()
    {
        if (!dontCloseOnButtonClick && menuManager.CurrentMenu == this)
        {
            menuManager.PopMenu(false);
        }
    }
}
