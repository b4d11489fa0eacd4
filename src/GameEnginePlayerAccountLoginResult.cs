/*
 * Declares three serializable result classes, each empty, so they carry no data.
 */
using System;

[Serializable]
public class GameEnginePlayerAccountAddZendatorIDResult
{
}

[Serializable]
public class GameEnginePlayerAccountLogOutResult
{
}

[Serializable]
public class GameEnginePlayerAccountSendRecoveryMailResult
{
}
