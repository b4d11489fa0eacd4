using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A page of the menu system. GameEngineMenuManager shows and hides it through its GameObject's
/// active state and drives its lifecycle: OnMenuOpening, OnMenuOpen, OnMenuOpened when it opens,
/// OnMenuClosing, OnMenuClose, OnMenuClosed when it closes.
/// </summary>
public class GameEngineMenu : MonoBehaviour
{
    // Selected through GameEngineInput once the menu is open, for controller navigation.
    public GameObject initialSelectedGameObject;

    // Blocking overlay shown by ShowSpinner, with its optional text.
    public GameObject spinner;
    public Text labelSpinner;

    internal enum State { Closed, Opening, Open }

    // Kept by the manager: Opening from ShowMenu/PushMenu until the open steps run, Open until
    // closing starts.
    internal State state = State.Closed;
    // Counts the manager's open requests, so a deferred open of an earlier request is dropped.
    internal int openRequest;
    internal Action onOpen, onOpened, onClose, onClosed;

    private CanvasGroup canvasGroup_;
    private bool spinnerActive;

    /// <summary>
    /// True from the open until closing starts; false while opening and while closing.
    /// </summary>
    public bool IsOpen
    {
        get { return state == State.Open; }
    }

    internal CanvasGroup canvasGroup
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

    public virtual void Awake()
    {
        canvasGroup.interactable = true;
        HideSpinner();
    }

    public virtual void Start()
    {
    }

    public virtual void Update()
    {
    }

    public virtual void OnMenuOpening()
    {
    }

    public virtual void OnMenuOpen()
    {
    }

    public virtual void OnMenuOpened()
    {
    }

    public virtual void OnMenuClosing()
    {
    }

    public virtual void OnMenuClose()
    {
    }

    public virtual void OnMenuClosed()
    {
    }

    /// <summary>
    /// Called on the menu that is on top again after the menu above it was popped.
    /// </summary>
    public virtual void OnMenuPopped(GameEngineMenu menu)
    {
    }

    /// <summary>
    /// Open, not covered by a pushed menu, not blocked by the spinner and its CanvasGroup takes
    /// input.
    /// </summary>
    public bool IsInteractable()
    {
        return IsOpen && !spinnerActive && canvasGroup.interactable;
    }

    /// <summary>
    /// Shows the spinner with an optional text; a positive timeout hides it after that many
    /// seconds.
    /// </summary>
    public void ShowSpinner(string text = null, float timeout = -1)
    {
        spinnerActive = true;
        if (spinner != null)
        {
            spinner.SetActive(true);
        }
        if (labelSpinner != null)
        {
            labelSpinner.text = text ?? string.Empty;
            labelSpinner.gameObject.SetActive(true);
        }
        CancelInvoke("HideSpinner");
        if (timeout > 0)
        {
            Invoke("HideSpinner", timeout);
        }
    }

    public void HideSpinner()
    {
        spinnerActive = false;
        if (spinner != null)
        {
            spinner.SetActive(false);
        }
        if (labelSpinner != null)
        {
            labelSpinner.gameObject.SetActive(false);
        }
        CancelInvoke("HideSpinner");
    }

    public bool IsSpinnerActive()
    {
        return spinnerActive;
    }
}
