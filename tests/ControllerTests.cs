using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

// The menus by the controller alone, as the host runs them: moves, submit and cancel, and the
// selection the screen shows.
public class ControllerTests : HostTest
{
	// An axis pushed (1 is up or right, -1 down or left) and let go.
	static void Move(string axis, int value)
	{
		Do("axis " + axis + " " + value);
		Do("axis " + axis + " 0");
	}

	static void Press(string button)
	{
		Do("button " + button + " 1");
		Do("button " + button + " 0");
	}

	[Fact]
	public void MainMenuHeaderShopGameModesAndATrainingRunByController()
	{
		CharacterDefinition second = GameEngineSingleton<PlayerProfile>.Instance.characterDefinitions[1];
		GameEngineItemDefinition.ItemType type = second.itemType;
		second.itemType = GameEngineItemDefinition.ItemType.AlwaysUnlocked;
		try
		{
			MainMenuToATrainingRun();
		}
		finally
		{
			second.itemType = type;
		}
	}

	void MainMenuToATrainingRun()
	{
		Boot();
		StepUntil(() => Selected("buttonPlay"));
		Move("UIVertical", -1);
		Move("UIVertical", -1);
		Move("UIVertical", -1);
		Assert.True(Selected("buttonQuit"));
		// The quit dialog, a copy of the scene's, selects ABORT; QUIT is on its left.
		Press("UISubmit");
		StepUntil(() => Open("prefabDialog(Clone)") && Selected("panelButtonRight"));
		Move("UIHorizontal", -1);
		Assert.True(Selected("panelButtonLeft"));
		Move("UIHorizontal", 1);
		Press("UISubmit");
		StepUntil(() => Open("MenuMain") && Selected("buttonPlay"));
		Assert.False(Application.quitRequested);

		// Before the tutorial the other modes are locked: dimmed, passed over by a move, deaf to a tap.
		Press("UISubmit");
		StepUntil(() => Open("MenuGameMode") && Selected("MenuButtonGameModeTutorial"));
		Assert.Contains("MenuButtonGameModeQuickGame: (not interactable)", Program.Show());
		Move("UIHorizontal", 1);
		Assert.True(Selected("MenuButtonGameModeTutorial"));
		Do("click MenuButtonGameModeQuickGame");
		Assert.True(Open("MenuGameMode"));
		Press("UICancel");
		StepUntil(() => Open("MenuMain"));
		// Shown again, the main menu switches to its normal backdrop, which stays.
		Assert.NotNull(GameObject.Find("Background"));

		// The header above the main menu: up from its top button, along its row and back down.
		StepUntil(() => Selected("buttonPlay"));
		Move("UIVertical", 1);
		Assert.True(Selected("buttonShop"));
		Move("UIHorizontal", 1);
		Assert.True(Selected("buttonFriends"));
		Move("UIHorizontal", -1);
		Move("UIVertical", -1);
		Assert.True(Selected("buttonPlay"));

		// A visit to the shop, from the header, unlocks training. Its tabs, down to the first row and back up.
		Move("UIVertical", 1);
		Press("UISubmit");
		StepUntil(() => Open("MenuShop") && Selected("shopTabs/shopItems") && Program.Show().Contains("STREET BOARD"));
		Move("UIVertical", -1);
		Assert.True(Selected("Skateboards_Street Board/buttonPurchaseVirtual"));
		Move("UIVertical", 1);
		Assert.True(Selected("shopTabs/shopItems"));
		// Too little cash for the gold board (the third row): the cash tab opens with its first pack selected.
		for (int i = 0; i < 3; i++)
			Move("UIVertical", -1);
		Press("UISubmit");
		StepUntil(() => Program.Show().Contains("labelMessage: Insufficient cash") && Selected("Cash_20 Cash/buttonPurchaseReal"));
		Press("UICancel");
		StepUntil(() => Open("MenuMain"));
		// The varial flip (the seventh row) bought: its row shows no buy button, and the way down passes it.
		Move("UIVertical", 1);
		Press("UISubmit");
		StepUntil(() => Open("MenuShop") && Selected("shopTabs/shopItems") && Program.Show().Contains("STREET BOARD"));
		for (int i = 0; i < 7; i++)
			Move("UIVertical", -1);
		Press("UISubmit");
		StepUntil(() => Open("DialogItemPurchased(Clone)") && Selected("buttonAction"));
		Press("UISubmit");
		StepUntil(() => Open("MenuShop") && Selected("shopTabs/shopItems"));
		for (int i = 0; i < 8; i++)
			Move("UIVertical", -1);
		Assert.True(Selected("Tricks_Hardflip/buttonPurchaseVirtual"));
		Press("UICancel");
		StepUntil(() => Open("MenuMain"));

		Press("UISubmit");
		StepUntil(() => Open("MenuGameMode") && Selected("MenuButtonGameModeTutorial"));
		Move("UIHorizontal", 1);
		Assert.True(Selected("MenuButtonGameModeQuickGame"));
		Press("UISubmit");
		StepUntil(() => Open("MenuQuickGame") && Selected("contentLevels/LevelSkatePark"));
		Move("UIHorizontal", 1);
		Assert.True(Selected("contentLevels/LevelHarbour"));
		Press("UICancel");
		StepUntil(() => Open("MenuGameMode") && Selected("MenuButtonGameModeTutorial"));
		Move("UIHorizontal", 1);
		Press("UISubmit");
		StepUntil(() => Open("MenuQuickGame") && Selected("contentLevels/LevelSkatePark"));
		Press("UISubmit");
		StepUntil(() => SceneManager.GetActiveScene().name == "Level_SkatePark" && Open("MenuPrepare") && Selected("buttonSkip"));
		// A level holds no header: its menus show no coins.
		Assert.DoesNotContain("labelCoins", Program.Show());

		// Skip gives way to start; below it the player's skater and board buttons: the next skater, then start.
		Press("UISubmit");
		StepUntil(() => Selected("buttonStart"));
		Move("UIVertical", -1);
		Move("UIHorizontal", 1);
		Assert.True(Selected("panelConfigureLeft/buttonSkaterNext"));
		Press("UISubmit");
		Assert.Equal(1, Global.global.game.skater.skaterIndex);
		Move("UIVertical", 1);
		Press("UISubmit");
		StepUntil(() => GameEngineMenuManager.globalMenuManager().CurrentMenu == null && Global.global.playersReady);

		// A trick landed scores.
		Do("button Ollie 1");
		for (int i = 0; i < 24; i++)
			EngineLoop.Step(Program.Frame);
		Do("button Ollie 0");
		StepUntil(() => Global.global.game.skateboard.inAir);
		Do("axis TrickVertical 1");
		StepUntil(() => Global.global.game.GetActiveMessagePoints() > 0);
		Do("axis TrickVertical 0");
		StepUntil(() => Global.global.game.score.Value > 0);

		// The pause menu: resume, walked to and pressed; back leaves it for the run, not for the prepare menu.
		Send("HUD OnPauseClicked");
		StepUntil(() => Open("MenuPause") && Selected("buttonResume"));
		Move("UIVertical", -1);
		Assert.True(Selected("buttonRestart"));
		Move("UIVertical", 1);
		Press("UISubmit");
		StepUntil(() => GameEngineMenuManager.globalMenuManager().CurrentMenu == null);
		Send("HUD OnPauseClicked");
		StepUntil(() => Open("MenuPause"));
		Press("UICancel");
		float time = Global.global.game.time;
		StepUntil(() => Global.global.game.time < time - 1);
		Assert.Null(GameEngineMenuManager.globalMenuManager().CurrentMenu);

		// Time up: the summary's continue is selected and goes back to the training levels.
		StepUntil(() => Program.Show().Contains("labelSummaryResult: TIME UP"), 130);
		Assert.True(Selected("panelSummary/buttonSummaryContinue"));
		Press("UISubmit");
		StepUntil(() => SceneManager.GetActiveScene().name == "Menu" && Open("MenuQuickGame"));

		// After the scenes' loads a joystick plugged in is announced once.
		int connected = 0;
		System.Action count = () => connected++;
		GameEngineInput.onControllerConnected += count;
		Rewired.ReInput.SetJoystickConnected(true);
		GameEngineInput.onControllerConnected -= count;
		Rewired.ReInput.SetJoystickConnected(false);
		Assert.Equal(1, connected);
	}

	[Fact]
	public void DownAFriendsListOfThreeToTheThirdFriendsProfileAndBack()
	{
		string friends = string.Join(",", Enumerable.Range(1, 3).Select(i => "{\"PlayFabId\":\"RIDER0000000000" + i + "\",\"DisplayName\":\"Rider" + i + "\",\"Created\":\"2024-01-01T00:00:00Z\"}"));
		File.WriteAllText(Path.Combine(dataPath, "playfab.json"), "{\"Accounts\":[" + friends + ",{\"PlayFabId\":\"ME00000000000001\",\"AndroidDeviceId\":\"pad\",\"Created\":\"2024-01-02T00:00:00Z\","
			+ "\"Currencies\":{\"CN\":500,\"CA\":10,\"SF\":0},\"Friends\":[\"RIDER00000000001\",\"RIDER00000000002\",\"RIDER00000000003\"]}]}");
		File.WriteAllText(Path.Combine(dataPath, "GameEngineStorage.json"), "{\"PlayFab_DeviceID\":\"pad\"}");
		Boot();
		StepUntil(() => Selected("buttonPlay"));
		Move("UIVertical", 1);
		Move("UIHorizontal", 1);
		Press("UISubmit");
		StepUntil(() => Open("MenuFriends") && Selected("buttonBack") && Program.Show().Contains("labelName: Rider3"));

		Move("UIVertical", -1);
		Move("UIVertical", -1);
		Move("UIVertical", -1);
		Transform row = EventSystem.current.currentSelectedGameObject.transform.parent;
		Assert.Equal(2, row.GetSiblingIndex());
		string name = row.GetComponent<FriendEntry>().labelName.text;
		Press("UISubmit");
		StepUntil(() => Open("MenuPlayerProfilePopup") && Program.Show().Contains("labelPlayerAccountID: ID: RIDER0000000000" + name.Substring(5)));

		Press("UICancel");
		StepUntil(() => Open("MenuFriends") && Selected("buttonBack"));
		for (int i = 0; i < 4; i++)
			Move("UIVertical", -1);
		Assert.True(Selected("buttonAdd"));
		// The add panel opens on its back button; below it the search.
		Press("UISubmit");
		StepUntil(() => Selected("panelAddFriend/buttonBackAddFriendPanel"));
		Do("text inputUsername Nobody");
		Move("UIVertical", -1);
		Assert.True(Selected("panelAddFriend/buttonAddFriendSearch"));
		Press("UISubmit");
		StepUntil(() => Program.Show().Contains("labelMessage: User not found."));
		Press("UICancel");

		// The header's Friends pressed on Friends, then its Shop: back leads through the menus shown, to the main menu.
		Send("MenuHeader OnFriendsClicked");
		StepUntil(() => Open("MenuFriends") && !GameEngineMenuManager.globalMenuManager().CurrentMenu.IsSpinnerActive());
		Send("MenuHeader OnShopClicked");
		StepUntil(() => Open("MenuShop"));
		Press("UICancel");
		StepUntil(() => Open("MenuFriends") && !GameEngineMenuManager.globalMenuManager().CurrentMenu.IsSpinnerActive());
		Press("UICancel");
		StepUntil(() => Open("MenuMain"));
	}

	[Fact]
	public void TheEventsFriendsButtonOpensManageFriendsAndBackOnTheEventsTheThirdEventIsPickedAndItsSearchStarted()
	{
		Boot();
		StepUntil(() => NetworkManager.Instance.IsConnectedAndReady());
		Send("MenuMain OnPlayClicked");
		Send("MenuButtonGameModeOnline OnClicked");
		StepUntil(() => Open("MenuOnlineChallenges") && Program.Show().Contains("buttonLabelNext: CONTINUE"));
		Press("UISubmit");
		StepUntil(() => Program.Show().Contains("buttonLabelNext: PLAY"));
		// Below PLAY the friends button; the friends panel takes the event buttons' place, with Manage Friends below its header.
		Move("UIVertical", -1);
		Assert.True(Selected("panelPlay/buttonNextFriends"));
		Press("UISubmit");
		StepUntil(() => Program.Show().Contains("buttonLabelNext: BACK") && Selected("panelFriends/focusableHeaderFriends"));
		Move("UIVertical", -1);
		Press("UISubmit");
		StepUntil(() => Open("MenuFriends"));
		Press("UICancel");

		// Back on the events, which select nothing themselves while their lobby is joined, the selection passes to the event
		// buttons: a next, two presses for the third event, and down from them its PLAY.
		StepUntil(() => Open("MenuOnlineChallenges") && Selected("panelEventSelect/buttonPreviousEvent"));
		Move("UIHorizontal", 1);
		Press("UISubmit");
		Press("UISubmit");
		StepUntil(() => Program.Show().Contains("buttonLabelNext: PLAY"));
		Move("UIVertical", -1);
		Assert.True(Selected("panelPlay/buttonNext"));
		Press("UISubmit");
		StepUntil(() => Open("MenuMatch") && Program.Show().Contains("LOOKING FOR OPPONENTS"));
		Assert.Equal("event_park_domination", PlayerProfile.Instance.selectedEventDefinition.eventID);
	}
}
