using System.Collections.Generic;
using UnityEngine;
using Services;

/// <summary>
/// Analytics events: design events, virtual currency gained and spent, custom dimensions.
/// </summary>
public class GameEngineAnalytics : GameEngineSingleton<GameEngineAnalytics>
{
    public void DesignEvent(string eventId)
    {
        AnalyticsService.DesignEvent(eventId, null);
    }

    public void DesignEvent(string eventId, float value)
    {
        AnalyticsService.DesignEvent(eventId, value);
    }

    // The currencies that the item grants, gained from source ("Offer") or else from the item.
    public void AddVirtualCurrency(GameEngineItemDefinition item, string source = null)
    {
        foreach (KeyValuePair<string, uint> currency in item.bundledVirtualCurrencies)
            AnalyticsService.ResourceEvent("Source", currency.Key, (int) currency.Value, source ?? "Item", item.itemID);
    }

    // A change of amount (negative when spent) of currency, for item or else for type and name.
    public void VirtualCurrencyChanged(int amount, string currency, GameEngineItemDefinition item, string type, string name)
    {
        AnalyticsService.ResourceEvent(amount < 0 ? "Sink" : "Source", currency, System.Math.Abs(amount), item != null ? "Item" : type, item != null ? item.itemID : name);
    }

    public void SetCustomDimension(int index, string value)
    {
        AnalyticsService.SetCustomDimension(index, value);
    }
}
