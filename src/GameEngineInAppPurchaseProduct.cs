/// <summary>
/// A product the app store sells for real money, as the game's product list names it.
/// </summary>
[System.Serializable]
public class GameEngineInAppPurchaseProduct
{
    public string productId;
    public string formattedPrice;
}
