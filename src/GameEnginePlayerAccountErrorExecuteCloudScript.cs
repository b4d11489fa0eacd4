/*
 * Serializable subclass of GameEnginePlayerAccountError that adds no fields or behaviour of its
 * own.
 */
using System;

[Serializable]
public class GameEnginePlayerAccountErrorExecuteCloudScript : GameEnginePlayerAccountError
{
}
