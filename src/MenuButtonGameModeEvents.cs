/*
 * After the base rules, the button stays disabled while the "HasVisitedRewardsMenu" flag is unset
 * and no product has been purchased.
 */
using UnityEngine;

public class MenuButtonGameModeEvents : MenuButtonGameMode
{
    public override void Start()
    {
        base.Start();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        if (GameEngineSingleton<GameEngineStorage>.Instance.plist.getBool("HasVisitedRewardsMenu") == false &&
            GameEngineSingleton<GameEngineInAppPurchase>.Instance.GetProductPurchaseCount() == 0)
        {
            this.DisableItem();
        }
    }
}
