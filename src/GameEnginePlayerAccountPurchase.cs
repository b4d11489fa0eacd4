/*
 * Serializable types for an item purchase: a request bundling the item with success and failure
 * callbacks, a success result carrying the item, and an error that adds an insufficient-funds
 * flag.
 */
using PlayFab;
using PlayFab.ClientModels;
using System;

[Serializable]
public class GameEnginePurchaseItemResult
{
    public GameEngineItemDefinition item;
}

[Serializable]
public class GameEnginePlayerAccountErrorPurchase : GameEnginePlayerAccountError
{
    public bool insufficientFunds;
}

[Serializable]
public class GameEnginePlayerAccountPurchase
{
    public GameEngineItemDefinition item;
    public Action<GameEnginePurchaseItemResult> result;
    public Action<GameEnginePlayerAccountErrorPurchase> error;
}
