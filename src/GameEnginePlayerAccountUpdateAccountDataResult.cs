/*
 * Declares an empty serializable class, so each instance carries no data.
 */
using System;

[Serializable]
public class GameEnginePlayerAccountUpdateAccountDataResult
{
}
