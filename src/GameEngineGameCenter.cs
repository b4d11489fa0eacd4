/*
 * Passes the platform's sign-in state, avatar URL, achievement unlocks and score submissions
 * through to GameServices; Authenticate turns the sign-in answer's flag into a call of either
 * onSuccess or onError with the error text.
 */
using System;
using UnityEngine;
using Services;

/// <summary>
/// The platform's game services: sign-in, avatar, achievements and leaderboard scores.
/// </summary>
public class GameEngineGameCenter : GameEngineSingleton<GameEngineGameCenter>
{
    public bool IsAuthenticated()
    {
        return GameServices.IsSignedIn;
    }

    public void Authenticate(Action onSuccess, Action<string> onError)
    {
        GameServices.SignIn(delegate(bool signedIn, string error)
        {
            // Only one of the two callbacks runs for each answer, and it is called with no null
            // check, so both must be given.
            if (signedIn)
                onSuccess();
            else
                onError(error);
        });
    }

    // Null while not signed in.
    public string GetAvatarURL()
    {
        return GameServices.AvatarUrl;
    }

    public void UnlockAchievement(int achievementIndex)
    {
        GameServices.UnlockAchievement(achievementIndex);
    }

    public void SubmitScore(int score, int board)
    {
        GameServices.SubmitScore(score, board);
    }
}
