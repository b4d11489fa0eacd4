/*
 * Shows a full-screen interstitial overlay. Awake remembers the current UI selection, stamps the
 * last interstitial time, mutes audio, tells the ads singleton it will show and blocks input on
 * the current menu's CanvasGroup. OnClick restores the selection and the menu's interactable
 * state, unmutes, stamps the time again, tells the ads singleton it will hide and destroys the
 * overlay.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class GameEngineInterstitialCanvas : MonoBehaviour
{
    // State
    private GameObject lastSelectedGameObject = null;
    private bool wasInteractable = false;

    // --------------------------------------------------
    public void Awake()
    {
        lastSelectedGameObject = GameEngineSingleton<GameEngineInput>.Instance.selectedGameObject;

        Debug.Log("GameEngineInterstitialCanvas: Show debug interstitial");

        GameEngineSingleton<GameEngineAds>.Instance.lastInterstitialAd = DateTime.Now;

        AudioListener.volume = 0.0f;
        GameEngineSingleton<GameEngineAds>.Instance.WillShowInterstitial();

        // No input on the menu
        wasInteractable = GameEngineMenuManager.globalMenuManager().CurrentMenu.GetComponent<CanvasGroup>().interactable;
        // wasInteractable is read first so OnClick can put the menu back as it was rather than
        // forcing it on. Awake expects a current menu with a CanvasGroup to exist.
        GameEngineMenuManager.globalMenuManager().CurrentMenu.GetComponent<CanvasGroup>().interactable = false;
    }

    // --------------------------------------------------
    public void OnClick()
    {
        // Goes through GameEngineInput.Select, which clears the EventSystem selection and then
        // sets this one in the same frame.
        GameEngineSingleton<GameEngineInput>.Instance.selectedGameObject = lastSelectedGameObject;

        if (null != GameEngineMenuManager.globalMenuManager() &&
            null != GameEngineMenuManager.globalMenuManager().CurrentMenu &&
            null != GameEngineMenuManager.globalMenuManager().CurrentMenu.GetComponent<CanvasGroup>())
        {
            GameEngineMenuManager.globalMenuManager().CurrentMenu.GetComponent<CanvasGroup>().interactable = wasInteractable;
        }

        AudioListener.volume = 1.0f;
        GameEngineSingleton<GameEngineAds>.Instance.lastInterstitialAd = DateTime.Now;

        GameEngineSingleton<GameEngineAds>.Instance.WillHideInterstitial();

        Destroy(gameObject);
    }
}
