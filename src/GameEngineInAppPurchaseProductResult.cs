/// <summary>
/// The app store's answer to a purchase: the product and, when it was paid, the receipt to be
/// validated by the backend.
/// </summary>
public class GameEngineInAppPurchaseProductResult
{
    public string productId;
    public string receipt;
    public string signature;
}
