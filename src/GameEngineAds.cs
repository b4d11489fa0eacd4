using System;
using UnityEngine;
using Services;

/// <summary>
/// Rewarded videos and banners through the ad network, and the interstitial notifications that
/// pause the game while one shows.
/// </summary>
public class GameEngineAds : GameEngineSingleton<GameEngineAds>
{
    public static event Action OnShowInterstitial;
    public static event Action OnHideInterstitial;

    public DateTime lastInterstitialAd;

    // --------------------------------------------------
    public bool IsRewardedVideoAvailable()
    {
        return AdNetwork.IsRewardedVideoAvailable();
    }

    // onWatched runs only when the video has been watched to the end; false when none could show.
    public bool ShowRewardedVideo(Action onWatched)
    {
        return AdNetwork.ShowRewardedVideo(onWatched);
    }

    public void ForceHideBanner(bool hide)
    {
        AdNetwork.HideBanner(hide);
    }

    // --------------------------------------------------
    public void WillShowInterstitial()
    {
        if (OnShowInterstitial != null)
            OnShowInterstitial();
    }

    public void WillHideInterstitial()
    {
        if (OnHideInterstitial != null)
            OnHideInterstitial();
    }
}
