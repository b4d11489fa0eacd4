using UnityEngine;

/// <summary>
/// The outcome of a 1 vs 1 match with both players' scores and what the result screens show of
/// them. A give-up decides the match whatever the scores; otherwise the higher score wins and
/// equal scores are a draw (a MatchEnd at 0:0 is how a fee is refunded).
/// </summary>
public class MultiplayerResult
{
    public enum Reason { MatchEnd, GiveUpOpponent, GiveUpLocal, Simulate }

    public Reason                   reason;
    public bool                     win;
    public bool                     draw;
    public bool                     xpLoss;
    public bool                     resultHandled;
    public GameEngineValueSecure    score = new GameEngineValueSecure();
    public int                      opponentScore;

    public string                   name;
    public int                      rank;
    public Sprite                   profileImage;
    public string                   country;

    public string                   opponentName;
    public int                      opponentRank;
    public Sprite                   opponentProfileImage;
    public string                   opponentCountry;

    public MultiplayerResult(Reason reason, NetworkPlayer localPlayer, NetworkPlayer opponentPlayer, int score, int opponentScore, bool xpLoss = false)
    {
        this.reason = reason;
        this.score.Value = score;
        this.opponentScore = opponentScore;
        this.xpLoss = xpLoss;

        switch (reason)
        {
            case Reason.GiveUpOpponent:
                win = true;
                break;
            case Reason.GiveUpLocal:
                win = false;
                break;
            default:
                win = score > opponentScore;
                draw = score == opponentScore;
                break;
        }

        if (localPlayer != null)
        {
            name = localPlayer.name;
            rank = localPlayer.rank;
            profileImage = localPlayer.spriteProfilePicture;
            country = localPlayer.location;
        }
        else
        {
            PlayerAccountProfile profile = GameEngineSingleton<PlayerAccount>.Instance.userProfile;
            name = profile.userDisplayName;
            rank = profile.rank;
            profileImage = profile.userProfilePicture;
            country = profile.userCountryCode;
        }

        if (opponentPlayer != null)
        {
            opponentName = opponentPlayer.name;
            opponentRank = opponentPlayer.rank;
            opponentProfileImage = opponentPlayer.spriteProfilePicture;
            opponentCountry = opponentPlayer.location;
        }
    }
}
