using PlayFab;
using System;

/// <summary>
/// An account error: the message shown to the player and the backend error it came from, if any.
/// </summary>
[Serializable]
public class GameEnginePlayerAccountError
{
    public string errorMessage;
    public PlayFabError playFabError;
}
