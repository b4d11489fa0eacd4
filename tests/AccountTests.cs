/*
 * Drives the player-account layer through the engine loop: each test starts a login, register,
 * grant, purchase or consume call on the PlayerAccount singleton, then steps the loop a sixtieth
 * of a second at a time until a callback or event has set a local, and finally checks the profile,
 * the title data and the item definitions. GuestLogin hears the result through the static login
 * event rather than a callback, so it subscribes before calling Login and unsubscribes in a
 * finally. It then waits a second time until the Items store has entries. StoreItem and the short
 * step helpers keep each test to its calls and assertions.
 */
using System;
using System.IO;
using PlayFab;
using UnityEngine;
using Xunit;

public class AccountTests : EngineTest
{
	/// <summary>
	/// Read on every use rather than cached, so a test that calls EngineLoop.Reset midway goes on
	/// with whatever Instance returns after the reset.
	/// </summary>
	static PlayerAccount Account { get { return PlayerAccount.Instance; } }

	/// <summary>
	/// done is checked before each step and once more after the loop, so a condition that is
	/// already true costs no frames; 600 steps of 1/60 s give ten simulated seconds before the
	/// "timed out" assertion fails.
	/// </summary>
	static void StepUntil(Func<bool> done)
	{
		for (int i = 0; i < 600 && !done(); i++)
			EngineLoop.Step(1f / 60f);
		Assert.True(done(), "timed out");
	}

	/// <summary>
	/// Runs a fixed count of frames with no condition, for checks that some later work has settled
	/// without changing a value.
	/// </summary>
	static void Steps(int frames)
	{
		for (int i = 0; i < frames; i++)
			EngineLoop.Step(1f / 60f);
	}

	/// <summary>
	/// Returns the result the static login event delivered, because Login takes no callback of its
	/// own.
	/// </summary>
	static GameEnginePlayerAccountLoginResult GuestLogin()
	{
		GameEnginePlayerAccountLoginResult result = null;
		Action<GameEnginePlayerAccountLoginResult> handler = r => result = r;
		// Subscribed before Login so a result raised during the call itself is not missed; the
		// finally removes the handler even when StepUntil throws, so it does not linger into later
		// tests.
		GameEnginePlayerAccount<PlayerAccount>.onPlayerLoginWithResult += handler;
		try
		{
			Account.Login();
			StepUntil(() => result != null);
		}
		finally
		{
			GameEnginePlayerAccount<PlayerAccount>.onPlayerLoginWithResult -= handler;
		}
		// The catalog and stores follow the login.
		StepUntil(() => Account.GetStore("Items") != null && Account.GetStore("Items").storeItems.Count > 0);
		return result;
	}

	/// <summary>
	/// The null assertion makes a missing item fail here by name rather than later inside the
	/// purchase call.
	/// </summary>
	static GameEngineStoreItem StoreItem(string store, string itemId)
	{
		GameEngineStoreItem item = Account.GetStore(store).GetStoreItem(itemId);
		Assert.NotNull(item);
		return item;
	}

	[Fact]
	public void GuestLoginEndsInLoginResultWithTheTitlesCoins()
	{
		// A fresh guest is expected to start with 500 coins, and trick_05's catalog purchase price
		// is expected to be that same 500.
		GameEnginePlayerAccountLoginResult result = GuestLogin();

		Assert.Null(result.error);
		Assert.True(result.newPlayerAccount);
		Assert.True(Account.IsUserLoggedIn());
		Assert.True(Account.IsGuest());
		Assert.Equal(500, Account.userProfile.coins);
		Assert.False(string.IsNullOrEmpty(Account.userProfile.userPlayerAccountID));
		Assert.NotEmpty(Account.titleData.Stores);
		Assert.NotNull(Items.Instance.GetItemDefinitionByID("trick_05").catalogPrices);
		Assert.Equal(500, Items.Instance.GetItemDefinitionByID("trick_05").catalogPrices.purchasePrice);
	}

	[Fact]
	public void AFailedLoginReportsItsError()
	{
		// The error callback and the static event are both waited for, so a failed login must
		// reach both, while the success callback fails the test if it is ever called.
		GameEnginePlayerAccountError error = null;
		GameEnginePlayerAccountLoginResult result = null;
		Action<GameEnginePlayerAccountLoginResult> handler = r => result = r;
		GameEnginePlayerAccount<PlayerAccount>.onPlayerLoginWithResult += handler;
		try
		{
			Account.LoginWithZendatorID("nobody", "secret1", r => Assert.Fail("logged in"), e => error = e);
			StepUntil(() => error != null && result != null);
		}
		finally
		{
			GameEnginePlayerAccount<PlayerAccount>.onPlayerLoginWithResult -= handler;
		}

		Assert.Equal(PlayFabErrorCode.AccountNotFound, error.playFabError.Error);
		Assert.False(string.IsNullOrEmpty(error.errorMessage));
		Assert.NotNull(result.error);
		Assert.False(Account.IsUserLoggedIn());
	}

	[Fact]
	public void RegisteredAccountIsFoundByUsernameOnAFreshStart()
	{
		GuestLogin();
		string playerID = Account.userProfile.userPlayerAccountID;
		bool registered = false;
		// Registering the guest under a username is expected to make it a non-guest before the
		// restart.
		Account.AddZendatorID("skater1", "secret1", "skater1@example.com", r => registered = true, e => Assert.Fail(e.errorMessage));
		StepUntil(() => registered);
		Assert.False(Account.IsGuest());

		// After the reset, logging in by that username must bring back the same player ID the
		// guest had, with newPlayerAccount false.
		EngineLoop.Reset();

		GameEnginePlayerAccountLoginResult result = null;
		Account.LoginWithZendatorID("skater1", "secret1", r => result = r, e => Assert.Fail(e.errorMessage));
		// The result alone is not enough to read the profile: the wait also requires
		// userAccountInfo, so the ID comparison below reads a filled profile.
		StepUntil(() => result != null && Account.userProfile.userAccountInfo != null);

		Assert.Equal(playerID, Account.userProfile.userPlayerAccountID);
		Assert.False(result.newPlayerAccount);
		Assert.False(Account.IsGuest());
	}

	[Fact]
	public void GrantAndConsumeItems()
	{
		GuestLogin();
		// Granting reward_tutorial is expected to unlock it and take the coins from 500 to 600.
		GameEngineItemDefinition reward = Items.Instance.GetItemDefinitionByID("reward_tutorial");
		bool granted = false;
		Account.GrantItem(reward, r => granted = true, e => Assert.Fail(e.errorMessage));
		StepUntil(() => granted);
		Assert.True(reward.unlocked);
		Assert.Equal(600, Account.userProfile.coins);

		GameEngineItemDefinition extraTime = Items.Instance.GetItemDefinitionByID("extra_time");
		bool bought = false;
		// Buying extra_time from the Items store leaves one use; consuming its first instance
		// leaves zero.
		Account.PurchaseItem(StoreItem("Items", "extra_time"), r => bought = true, e => Assert.Fail(e.errorMessage));
		StepUntil(() => bought);
		Assert.Equal(1, extraTime.RemainingUses());

		bool consumed = false;
		Account.ConsumeItem(extraTime.instances[0], () => consumed = true, e => Assert.Fail(e.errorMessage));
		StepUntil(() => consumed);
		Assert.Equal(0, extraTime.RemainingUses());

		// UpdateUserInventory takes no callback, so ten frames are stepped instead of a StepUntil,
		// and the consumed use must not come back from the refreshed inventory.
		Account.UpdateUserInventory();
		Steps(10);
		Assert.Equal(0, extraTime.RemainingUses());
	}
}
