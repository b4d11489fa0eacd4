/*
 * Checks the key-value plist reached through GameEngineStorage: keys that were never set give the
 * default passed in, or null and false when none is passed, and values written are expected to be
 * read back the same after EngineLoop.Reset. One frame is stepped between the writes and the
 * reset, and the plist is fetched again afterwards so the checks read from the restarted storage.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class EngineLayerTests : EngineTest
{
    [Fact]
    public void PlistAnswersDefaultsAndStorageKeepsItThroughARestart()
    {
        GameEnginePlist plist = GameEngineSingleton<GameEngineStorage>.Instance.plist;
        Assert.Equal(100, plist.getInt("OfflineAccount_Currency_CN", 100));
        Assert.Null(plist.getString("GameModeLastPlayed"));
        Assert.False(plist.getBool("HasVisitedRewardsMenu"));
        Assert.Equal(DateTime.MinValue, plist.getDate("Chat_1_0", DateTime.MinValue));
        // Read from GameEnginePatch's plist, before the storage plist writes this same key below.
        Assert.Equal("1.0", GameEngineSingleton<GameEnginePatch>.Instance.plist.getString("Global/LatestVersion_Android", "1.0"));

        DateTime read = DateTime.Now;
        // setInt then addInt on the same key: 2 + 3 gives the 5 checked after the reset.
        plist.setInt("SelectedSkateboard", 2);
        plist.addInt("SelectedSkateboard", 3);
        plist.setString("Global/LatestVersion_Android", "1.2");
        plist.setBool("NewRewardAvailable", true);
        // read comes from DateTime.Now with its full tick precision, and Assert.Equal compares
        // ticks, so the stored date must come back exact, not rounded to seconds.
        plist.setDate("NotificationRead_7", read);
        EngineLoop.Step(0.02f);

        EngineLoop.Reset();
        // Looked up again rather than reusing the reference taken before the reset, so the checks
        // read what the restarted storage holds.
        plist = GameEngineSingleton<GameEngineStorage>.Instance.plist;
        Assert.Equal(5, plist.getInt("SelectedSkateboard"));
        // Written with setString but read back with GetValueForPath, slash included, so both are
        // expected to reach the same entry.
        Assert.Equal("1.2", plist.GetValueForPath("Global/LatestVersion_Android"));
        Assert.True(plist.getBool("NewRewardAvailable"));
        Assert.Equal(read, plist.getDate("NotificationRead_7", DateTime.MinValue));
    }
}
