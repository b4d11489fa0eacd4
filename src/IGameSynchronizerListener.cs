using UnityEngine;

/// <summary>
/// Told by the GameSynchronizer of the match's start, countdown, leaving and the opponent's taunts.
/// </summary>
public interface IGameSynchronizerListener
{
    void OnStartMatch();
    void OnLeaveGame();
    /// <summary>Returns true when the listener has lowered the music for the taunt itself.</summary>
    bool OnTauntSound(AudioClip clip);
    void OnStartCountdown();
}
