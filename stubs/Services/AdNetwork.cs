// Stand-in for the ad network's SDK (rewarded videos, banner): not its code.
using System;
using UnityEngine;

namespace Services
{
    // A rewarded video is always available; showing one reports it watched on the next frame.
    public static class AdNetwork
    {
        public static bool IsRewardedVideoAvailable()
        {
            return true;
        }

        public static bool ShowRewardedVideo(Action onWatched)
        {
            Debug.Log("AdNetwork: rewarded video shown");
            EngineLoop.Post(() => {
                Debug.Log("AdNetwork: rewarded video watched");
                onWatched();
            });
            return true;
        }

        public static void HideBanner(bool hide)
        {
            Debug.Log("AdNetwork: banner " + (hide ? "hidden" : "shown"));
        }
    }
}
