using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The shop, the free coins and offers, the wheel, the rewards for playing and the notifications, as
// the host's "Menu" scene runs them: the buttons' messages and the screen the host shows.
public class ShopJobTests : HostTest
{
	static GameEngineMenuManager Manager { get { return GameEngineMenuManager.globalMenuManager(); } }
	static int Coins { get { return PlayerAccount.Instance.userProfile.coins; } }
	static int Cash { get { return PlayerAccount.Instance.userProfile.cash; } }
	static GameEngineItemDefinition Item(string id) { return Items.Instance.GetItemDefinitionByID(id); }

	static void Play()
	{
		Send("MenuMain OnPlayClicked");
		StepUntil(() => Open("MenuGameMode"));
	}

	// A new player's way to the notifications: the tutorial started and left from the pause menu,
	// then the shop seen from the rewards button; the way back leads to the game modes.
	static void TutorialAndShop()
	{
		Send("MenuButtonGameModeTutorial OnClicked");
		StepUntil(() => SceneManager.GetActiveScene().name == "Level_Tutorial" && Open("MenuPrepare"));
		Send("MenuPrepare OnSkipClicked");
		StepUntil(() => Open("DialogTutor"));
		Send("DialogTutor OnRightButtonClicked");
		Send("HUD OnPauseClicked");
		StepUntil(() => Open("MenuPause"));
		Send("MenuPause OnBackToMenuClicked");
		StepUntil(() => SceneManager.GetActiveScene().name == "Menu" && Open("MenuGameMode"));
		Send("MenuButtonGameModeReward OnClicked");
		StepUntil(() => Open("MenuShop"));
		Send("MenuShop OnBackClicked");
	}

	// Training runs on the skate park, each until the clock runs out, back to the quick game menu.
	static void TrainingRuns(int runs)
	{
		Play();
		Send("MenuButtonGameModeQuickGame OnClicked");
		StepUntil(() => Open("MenuQuickGame"));
		for (int run = 0; run < runs; run++)
		{
			Send("MenuQuickGame OnLevelClicked SkatePark");
			StepUntil(() => SceneManager.GetActiveScene().name == "Level_SkatePark" && Open("MenuPrepare"));
			Send("MenuPrepare OnSkipClicked");
			Send("MenuPrepare StartClicked");
			StepUntil(() => Global.global.hud.IsSummaryOpen(), 130);
			Send("HUD OnSummaryContinueClicked");
			StepUntil(() => SceneManager.GetActiveScene().name == "Menu" && Open("MenuQuickGame"));
		}
	}

	[Fact]
	public void TheShopSellsForCoinsAndARealMoneyPackFailsUnpaid()
	{
		Boot();
		Send("MenuHeader OnShopClicked");
		StepUntil(() => Open("MenuShop") && Program.Show().Contains("labelName: VARIAL FLIP") && Item("reward_rewards_menu").unlocked);
		Assert.Contains("labelLockedText: Rank 2", Program.Show());

		int coins = Coins;
		Send("Tricks_Varial Flip OnPurchaseVirtualCurrencyClicked");
		StepUntil(() => Open("DialogItemPurchased(Clone)"));
		Assert.Equal(coins - 500, Coins);
		Assert.True(Item("trick_05").unlocked);
		string screen = Program.Show();
		Assert.Contains("labelHeader: Varial Flip", screen);
		Assert.Contains("labelCoins: " + Coins.ToString("N0"), screen);
		Send("DialogItemPurchased(Clone) OnActionClicked");

		// Ten cash buys no board of forty: the cash tab opens.
		Send("Skateboards_Gold Board OnPurchaseVirtualCurrencyClicked");
		StepUntil(() => Program.Show().Contains("Insufficient cash"));
		Assert.Contains("labelName: 20 CASH", Program.Show());

		// The ten cash buy a pack of coins, which stays on offer.
		coins = Coins;
		Send("MenuShop OnCoinsClicked");
		Send("Coins_1,500 Coins OnPurchaseVirtualCurrencyClicked");
		StepUntil(() => Open("DialogItemPurchased(Clone)"));
		Assert.Equal(coins + 1500, Coins);
		Send("DialogItemPurchased(Clone) OnActionClicked");
		Assert.Contains("labelName: 1,500 COINS\n  labelPurchaseVirtualPrice: 10", Program.Show());

		coins = Coins;
		Send("Coins_1,000 Coins OnPurchaseRealCurrencyClicked");
		StepUntil(() => !Manager.CurrentMenu.IsSpinnerActive());
		EngineLoop.Step(1f);
		Assert.True(Open("MenuShop"));
		Assert.Equal(coins, Coins);
		Assert.False(Item("coins_small").unlocked);

		// Left on the coins tab, the shop opens again on its items.
		Send("MenuShop OnBackClicked");
		StepUntil(() => Open("MenuMain"));
		Send("MenuHeader OnShopClicked");
		StepUntil(() => Open("MenuShop") && Program.Show().Contains("labelName: VARIAL FLIP"));
	}

	[Fact]
	public void FreeCoinsAndOffersAreGrantedAndTheCounterMoves()
	{
		Boot();
		Play();
		int coins = Coins;
		Send("MenuButtonGameModeFreeCoins OnClicked");
		StepUntil(() => Coins == coins + 50 && Program.Show().Contains("labelCoins: " + Coins.ToString("N0")));

		Send("MenuHeader OnShopClicked");
		StepUntil(() => Open("MenuShop") && Item("reward_rewards_menu").unlocked && Coins == coins + 150);
		Send("MenuShop OnCoinsClicked");
		StepUntil(() => Program.Show().Contains("LIKE US ON FACEBOOK"));
		Send("Offers_Like us on Facebook OnFacebookLikeClicked");
		StepUntil(() => Coins == coins + 400 && !Program.Show().Contains("LIKE US ON FACEBOOK"));

		Send("Offers_Free Coins OnGrantableItemClicked");
		StepUntil(() => Coins == coins + 500 && Program.Show().Contains("labelGrantable: NEXT IN"));
		// Recharging: a second collect before the time is up gives nothing.
		Send("Offers_Free Coins OnGrantableItemClicked");
		EngineLoop.Step(1f);
		Assert.Equal(coins + 500, Coins);
	}

	[Fact]
	public void TheWheelPaysTheFreeSpinThenSellsAndPaysAPremiumOne()
	{
		// A player for whom the title has picked the free spin's win: its twelfth pie, 125 coins.
		File.WriteAllText(Path.Combine(dataPath, "playfab.json"), "{\"Accounts\":[{\"PlayFabId\":\"ME00000000000001\",\"AndroidDeviceId\":\"wheel\","
			+ "\"Currencies\":{\"CN\":500,\"CA\":10,\"SF\":1},\"SpinTargets\":{\"Free\":11}}]}");
		File.WriteAllText(Path.Combine(dataPath, "GameEngineStorage.json"), "{\"PlayFab_DeviceID\":\"wheel\"}");
		Boot();

		// Once every notification is seen, the game modes show the wheel.
		Play();
		TutorialAndShop();
		while (!Open("MenuWheelFortune"))
		{
			StepUntil(() => Open("MenuNotificationPopup") || Open("MenuWheelFortune"));
			if (Open("MenuNotificationPopup"))
				Send("MenuNotificationPopup OnBackClicked");
		}
		// The spin button is selected: the controller's submit spins, as a tap does.
		StepUntil(() => Program.Show().Contains("FREE SPIN") && Selected("wheelOfFortune/buttonSpin"));

		for (int spin = 0; spin < 2; spin++)
		{
			PlayerAccountSpinConfiguration config = PlayerAccount.Instance.SpinGetSpinnable();
			PlayerAccountSpinConfigurationPie pie = config.Pies[config.Target];
			int coins = Coins, cash = Cash;
			Do("button UISubmit 1");
			Do("button UISubmit 0");
			StepUntil(() => Program.Show().Contains("GET A PREMIUM SPIN"), 30);
			Assert.Equal(coins + (pie.Type == "CN" ? pie.Value : 0), Coins);
			Assert.Equal(cash + (pie.Type == "CA" ? pie.Value : 0), Cash);
			Assert.Contains("labelCoins: " + Coins.ToString("N0"), Program.Show());
			Assert.Contains("labelCash: " + Cash.ToString("N0"), Program.Show());
			if (spin == 1)
				break;

			// No free spin left: the button buys a premium spin from the "Wheel" store.
			Assert.False(PlayerAccount.Instance.spinConfigurations.Free.CanSpin);
			cash = Cash;
			Do("button UISubmit 1");
			Do("button UISubmit 0");
			StepUntil(() => Program.Show().Contains("PREMIUM SPIN") && !Program.Show().Contains("GET A"));
			Assert.Equal(cash - 5, Cash);
			Assert.True(PlayerAccount.Instance.SpinGetSpinnable().Premium);
		}
	}

	[Fact]
	public void PlayedGamesUnlockTheirRewardAcrossARestartAndTheRewardsButtonSaysSo()
	{
		Boot();
		int coins = Coins;
		TrainingRuns(2);
		Assert.False(Item("reward_games_played").unlocked);

		// The count is kept with the account: after a restart the third game unlocks the reward.
		Stop();
		Boot();
		TrainingRuns(1);
		StepUntil(() => Item("reward_games_played").unlocked && Coins == coins + 300);
		Assert.Equal("3 / 10 games played", Items.Instance.GetUnlockTextForItem(Item("skateboard_reward")));

		Send("MenuQuickGame OnBackClicked");
		StepUntil(() => Open("MenuGameMode"));
		Assert.Contains("YOU EARNED A NEW REWARD", Program.Show());
	}

	[Fact]
	public void NotificationsWaitForTheTutorialAndShopThenActAndStayReadAfterARestart()
	{
		Boot();
		Play();
		EngineLoop.Step(1f);
		Assert.True(Open("MenuGameMode"));

		TutorialAndShop();
		StepUntil(() => Open("MenuNotificationPopup"));
		Assert.Contains("labelAction: COLLECT 250", Program.Show());

		int coins = Coins;
		Send("MenuNotificationPopup OnActionClicked");
		StepUntil(() => Coins == coins + 250 && Program.Show().Contains("labelAction: WATCH 100"));
		Send("MenuNotificationPopup OnActionClicked");
		StepUntil(() => Coins == coins + 350 && Program.Show().Contains("labelAction: BUY 300"));
		// The next notification takes the popup while the purchase is on its way.
		Send("MenuNotificationPopup OnActionClicked");
		StepUntil(() => Open("DialogItemPurchased(Clone)"));
		Assert.Contains("labelHeader: Extra Time", Program.Show());
		Assert.Equal(coins + 50, Coins);

		Stop();
		Boot();
		Send("MenuMain OnPlayClicked");
		StepUntil(() => Open("MenuNotificationPopup"));
		Assert.Contains("labelHeader: SAVE YOUR PROGRESS", Program.Show());
		// A login action: the next notification follows once the login screen is left.
		Send("MenuNotificationPopup OnActionClicked");
		StepUntil(() => Open("MenuLogin"));
		Send("MenuLogin OnBackClicked");
		StepUntil(() => Program.Show().Contains("labelHeader: OUR WEBSITE"));
		Send("MenuNotificationPopup OnBackClicked");
		StepUntil(() => Program.Show().Contains("labelHeader: CASH PACKS"));
		// A store action: the next notification waits for the way back from the shop.
		Send("MenuNotificationPopup OnActionClicked");
		StepUntil(() => Open("MenuShop") && Program.Show().Contains("labelName: 20 CASH"));
		Send("MenuShop OnBackClicked");
		StepUntil(() => Open("MenuNotificationPopup"));
		Assert.Contains("labelHeader: COIN PACKS", Program.Show());
	}
}
