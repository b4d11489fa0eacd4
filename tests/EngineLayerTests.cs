using System;
using System.IO;
using Services;
using UnityEngine;
using Xunit;

public class EngineLayerTests : EngineTest
{
    public override void Dispose()
    {
        AppStore.testApprovesPurchases = false;
        base.Dispose();
    }

    [Fact]
    public void PlistAnswersDefaultsAndStorageKeepsItThroughARestart()
    {
        GameEnginePlist plist = GameEngineSingleton<GameEngineStorage>.Instance.plist;
        Assert.Equal(100, plist.getInt("OfflineAccount_Currency_CN", 100));
        Assert.Null(plist.getString("GameModeLastPlayed"));
        Assert.False(plist.getBool("HasVisitedRewardsMenu"));
        Assert.Equal(DateTime.MinValue, plist.getDate("Chat_1_0", DateTime.MinValue));
        Assert.Equal("1.0", GameEngineSingleton<GameEnginePatch>.Instance.plist.getString("Global/LatestVersion_Android", "1.0"));

        DateTime read = DateTime.Now;
        plist.setInt("SelectedSkateboard", 2);
        plist.addInt("SelectedSkateboard", 3);
        plist.setString("Global/LatestVersion_Android", "1.2");
        plist.setBool("NewRewardAvailable", true);
        plist.setDate("NotificationRead_7", read);
        EngineLoop.Step(0.02f);

        EngineLoop.Reset();
        plist = GameEngineSingleton<GameEngineStorage>.Instance.plist;
        Assert.Equal(5, plist.getInt("SelectedSkateboard"));
        Assert.Equal("1.2", plist.GetValueForPath("Global/LatestVersion_Android"));
        Assert.True(plist.getBool("NewRewardAvailable"));
        Assert.Equal(read, plist.getDate("NotificationRead_7", DateTime.MinValue));
    }

    [Fact]
    public void MathMapsTheEndsOfTheSourceOntoTheEndsOfTheTarget()
    {
        Assert.Equal(0.5f, GameEngineMath.ScaleValueWithSource(320, 320, 640, 0.5f, 1));
        Assert.Equal(1f, GameEngineMath.ScaleValueWithSource(640, 320, 640, 0.5f, 1));
        Assert.Equal(1.75f, GameEngineMath.ScaleValueWithSourceClamped(99, 0f, 15f, 1f, 1.75f));
        Assert.Equal(1f, GameEngineMath.ScaleValueWithSourceClamped(-3, 0f, 15f, 1f, 1.75f));
        Assert.Equal(2f, GameEngineMath.ScaleValueInvertedWithSource(0.5f, 0.5f, 1f, 2f, 1f));
        Assert.Equal(1f, GameEngineMath.ScaleValueInvertedWithSource(1f, 0.5f, 1f, 2f, 1f));
        Assert.Equal(1f, GameEngineMath.ScaleValueInvertedWithSourceClamped(0.1f, 0.75f, 1.215f, 1f, 0.215f));
        Assert.Equal(0.215f, GameEngineMath.ScaleValueInvertedWithSourceClamped(5f, 0.75f, 1.215f, 1f, 0.215f), 5);
    }

    [Fact]
    public void SecureValueGivesBackWhatWasWritten()
    {
        GameEngineValueSecure value = new GameEngineValueSecure();
        Assert.Equal(0, value.Value);
        value.Value = int.MinValue;
        Assert.Equal(int.MinValue, value.Value);
        value.Value = 41;
        value.Value++;
        value.Value += 100;
        Assert.Equal(142, value.Value);
        Assert.Equal("142", value.ToString());
    }

    [Fact]
    public void UnpaidPurchaseFailsAndIsNotCounted()
    {
        GameEngineInAppPurchase store = GameEngineSingleton<GameEngineInAppPurchase>.Instance;
        string failed = null, purchased = null;
        Action<GameEngineInAppPurchaseProductResult> onFailed = r => failed = r.productId;
        Action<GameEngineInAppPurchaseProductResult> onPurchased = r => purchased = r.productId;
        GameEngineInAppPurchase.productFailedEvent += onFailed;
        GameEngineInAppPurchase.productPurchasedEvent += onPurchased;
        try
        {
            Assert.False(store.PurchaseProduct("unknown"));
            Assert.True(store.PurchaseProduct("cash_small"));
            EngineLoop.Step(0.02f);
            Assert.Equal("cash_small", failed);
            Assert.Null(purchased);
            Assert.Equal(0, store.GetProductPurchaseCount());

            AppStore.testApprovesPurchases = true;
            store.PurchaseProduct("cash_small");
            EngineLoop.Step(0.02f);
            Assert.Equal("cash_small", purchased);
            Assert.Equal(1, store.GetProductPurchaseCount());
        }
        finally
        {
            GameEngineInAppPurchase.productFailedEvent -= onFailed;
            GameEngineInAppPurchase.productPurchasedEvent -= onPurchased;
        }
    }
}
