// Stand-in for the platform's game services (sign-in, achievements, leaderboards): not their code.
using System;
using UnityEngine;

namespace Services
{
    // Nobody is signed in: a sign-in answers cancelled on the next frame, there is no avatar, and
    // achievements and scores are not taken.
    public static class GameServices
    {
        public static bool IsSignedIn
        {
            get { return false; }
        }

        public static void SignIn(Action<bool, string> onResult)
        {
            Debug.Log("GameServices: sign-in cancelled");
            EngineLoop.Post(() => onResult(false, "Sign-in cancelled"));
        }

        public static string AvatarUrl
        {
            get { return null; }
        }

        public static void UnlockAchievement(int achievementIndex)
        {
            Debug.Log("GameServices: achievement " + achievementIndex + " not sent: not signed in");
        }

        public static void SubmitScore(int score, int board)
        {
            Debug.Log("GameServices: score " + score + " for board " + board + " not sent: not signed in");
        }
    }
}
