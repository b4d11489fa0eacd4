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

	static bool Selected(string name)
	{
		return Program.Show().Contains("(selected " + name + ")");
	}

	[Fact]
	public void MainMenuShopGameModesAndATrainingLevelByController()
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

		// A visit to the shop unlocks training. Its tabs, down to the first row and back up.
		Send("MenuHeader OnShopClicked");
		StepUntil(() => Open("MenuShop") && Selected("shopTabs/shopItems") && Program.Show().Contains("STREET BOARD"));
		Move("UIVertical", -1);
		Assert.True(Selected("Skateboards_Street Board/buttonPurchaseVirtual"));
		Move("UIVertical", 1);
		Assert.True(Selected("shopTabs/shopItems"));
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
		StepUntil(() => SceneManager.GetActiveScene().name == "Level_SkatePark" && Open("MenuPrepare"));
		// A level holds no header: its menus show no coins.
		Assert.DoesNotContain("labelCoins", Program.Show());
	}

	[Fact]
	public void DownAFriendsListOfThreeToTheThirdFriendsProfileAndBack()
	{
		string friends = string.Join(",", Enumerable.Range(1, 3).Select(i => "{\"PlayFabId\":\"RIDER0000000000" + i + "\",\"DisplayName\":\"Rider" + i + "\",\"Created\":\"2024-01-01T00:00:00Z\"}"));
		File.WriteAllText(Path.Combine(dataPath, "playfab.json"), "{\"Accounts\":[" + friends + ",{\"PlayFabId\":\"ME00000000000001\",\"AndroidDeviceId\":\"pad\",\"Created\":\"2024-01-02T00:00:00Z\","
			+ "\"Currencies\":{\"CN\":500,\"CA\":10,\"SF\":0},\"Friends\":[\"RIDER00000000001\",\"RIDER00000000002\",\"RIDER00000000003\"]}]}");
		File.WriteAllText(Path.Combine(dataPath, "GameEngineStorage.json"), "{\"PlayFab_DeviceID\":\"pad\"}");
		Boot();
		Send("MenuHeader OnFriendsClicked");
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

		// The header's Friends pressed on Friends: back still leads where the player came from.
		Send("MenuHeader OnFriendsClicked");
		StepUntil(() => Open("MenuFriends") && !GameEngineMenuManager.globalMenuManager().CurrentMenu.IsSpinnerActive());
		Press("UICancel");
		StepUntil(() => Open("MenuMain"));
	}
}
