using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The social and settings menus as the host runs them: leaderboard, friends, profile, login,
// more games, quit and the version gate.
public class SocialJobTests : HostTest
{
	// Another player, Rider, with tournament scores of the current day and week; with a device id,
	// this start logs in as a player who already has Rider as a friend.
	void Seed(string deviceId = null)
	{
		DateTime day = DateTime.UtcNow.Date, week = day.AddDays(-(((int)day.DayOfWeek + 6) % 7));
		string d = day.ToString("yyyy-MM-dd"), w = week.ToString("yyyy-MM-dd");
		string me = deviceId == null ? "" : ",{\"PlayFabId\":\"ME00000000000001\",\"AndroidDeviceId\":\"" + deviceId + "\",\"Created\":\"2024-01-02T00:00:00Z\",\"Currencies\":{\"CN\":500,\"CA\":10,\"SF\":0},\"Friends\":[\"RIDER00000000001\"]}";
		File.WriteAllText(Path.Combine(dataPath, "playfab.json"), "{\"Accounts\":[{\"PlayFabId\":\"RIDER00000000001\",\"DisplayName\":\"Rider\",\"Username\":\"rider\",\"Created\":\"2024-01-01T00:00:00Z\","
			+ "\"Stats\":{\"DailyTournament\":{\"Value\":1234,\"Period\":\"" + d + "\"},\"WeeklyTournament\":{\"Value\":4200,\"Period\":\"" + w + "\"},\"LeagueRookie\":{\"Value\":900,\"Period\":\"" + w + "\"},\"Wins\":{\"Value\":3}}}" + me + "]}");
		if (deviceId != null)
			File.WriteAllText(Path.Combine(dataPath, "GameEngineStorage.json"), "{\"PlayFab_DeviceID\":\"" + deviceId + "\"}");
	}

	static GameEngineMenu Top { get { return GameEngineMenuManager.globalMenuManager().CurrentMenu; } }

	static bool Ready(string menu)
	{
		return Top != null && Top.name == menu && Top.IsOpen && !Top.IsSpinnerActive();
	}

	static void Press(string action)
	{
		Do((action == "UIVertical" ? "axis " : "button ") + action + (action == "UIVertical" ? " -1" : " 1"));
		Do((action == "UIVertical" ? "axis " : "button ") + action + " 0");
		EngineLoop.Step(Program.Frame);
	}

	[Fact]
	public void LeaderboardTabsCountdownAndARowOpensItsProfileOnce()
	{
		Seed();
		Boot();
		Do("send MenuHeader OnLeaderboardClicked");
		StepUntil(() => Ready("MenuLeaderboard") && Program.Show().Contains("labelName: Rider"));
		Assert.Contains("#1 will earn 2000", Program.Show());
		Assert.Contains("labelScore: 900", Program.Show());

		Do("send MenuLeaderboard OnWeeklyTournamentClicked");
		StepUntil(() => Program.Show().Contains("labelScore: 4,200"));
		// Weekly and daily pressed in one frame: the weekly answer, come after the switch, adds no rows.
		float wait;
		Program.Command("send MenuLeaderboard OnWeeklyTournamentClicked", out wait);
		Do("send MenuLeaderboard OnDailyTournamentClicked");
		StepUntil(() => Program.Show().Contains("labelScore: 1,234"));
		Step(1);
		Assert.DoesNotContain("labelScore: 4,200", Program.Show());
		Assert.Contains("#1 will earn 1000", Program.Show());
		// The countdown is refreshed every half second; the daily one is under a day.
		StepUntil(() => Program.Show().Contains("labelResetTime: Resets in "));
		Assert.Matches("labelResetTime: Resets in \\d\\d:\\d\\d:\\d\\d", Program.Show());

		// Rows made after each tab switch share nothing: a press of the row's button opens one popup.
		Press("UIVertical");
		Press("UISubmit");
		StepUntil(() => Ready("MenuPlayerProfilePopup"));
		string screen = Program.Show();
		Assert.Contains("labelUserName: Rider", screen);
		Assert.Contains("labelWonGames: 3 out of 3", screen);
		Assert.Single(screen.Split('\n'), l => l.StartsWith("[MenuPlayerProfilePopup]"));
	}

	[Fact]
	public void FriendsAddByNameUnknownNameAndInvite()
	{
		Seed();
		Boot();
		Do("send MenuHeader OnFriendsClicked");
		StepUntil(() => Ready("MenuFriends"));
		Do("send MenuFriends OnAddNewFriend");
		Do("text inputUsername Nobody");
		Do("send MenuFriends OnAddNewFriendSearch");
		StepUntil(() => Program.Show().Contains("labelMessage: User not found."));

		Do("text inputUsername rider");
		Do("send MenuFriends OnAddNewFriendSearch");
		// The closed panel's selection passes to the menu's back button.
		StepUntil(() => Program.Show().Contains("labelName: Rider") && Selected("buttonBack"));
		// Rider is not connected to the chat: offline, so the row offers an invite.
		Assert.Contains("labelChallenge: INVITE", Program.Show());

		// The invite asks Facebook with the game's link; the answer (cancelled, on the next frame) leaves the list as it was.
		string screen = Program.Show();
		StringWriter printed = new StringWriter();
		TextWriter stdout = Console.Out;
		Console.SetOut(printed);
		try { Do("send MenuFriends OnInviteFacebookFriends"); }
		finally { Console.SetOut(stdout); }
		Assert.Contains("FB: app invite https://example.com/skate/invite: cancelled", printed.ToString());
		Assert.True(Ready("MenuFriends"));
		Assert.Equal(screen, Program.Show());
	}

	[Fact]
	public void TheFriendRowsLeaveWithTheirPanelAndAnEventsRowStartsItsSearch()
	{
		Seed("test-device");
		Boot();
		StepUntil(() => NetworkManager.Instance.IsConnectedAndReady());
		Send("MenuMain OnPlayClicked");
		Send("MenuButtonGameModeOnline OnClicked");
		StepUntil(() => Ready("MenuOnlineChallenges"));
		Send("MenuOnlineChallenges OnNextClicked");
		Send("MenuOnlineChallenges OnPlayWithFriendClicked");
		StepUntil(() => Ready("MenuOnlineChallenges") && Program.Show().Contains("labelName: Rider"));

		// With the friends shown, Next is Back to the events.
		Send("MenuOnlineChallenges OnNextClicked");
		Assert.DoesNotContain("labelName: Rider", Program.Show());
		StepUntil(() => Program.Show().Contains("buttonLabelNext: PLAY"));
		Do("click buttonEventNode");
		StepUntil(() => Ready("MenuMatch"));
		Assert.Contains("labelHeaderSmall: LOOKING FOR OPPONENTS", Program.Show());
	}

	[Fact]
	public void OwnProfileShowsRankAndCoins()
	{
		Boot();
		Do("send MenuHeader OnProfileClicked");
		StepUntil(() => Ready("MenuPlayerProfilePopup"));
		string screen = Program.Show();
		Assert.Contains("labelPlayerAccountID: ID: " + PlayerAccount.Instance.userProfile.userPlayerAccountID, screen);
		Assert.Contains("labelLeague: League: Rookie", screen);
		Assert.Contains("labelCoins: 500", screen);
	}

	[Fact]
	public void LoginScreenRegistersMailsARecoveryLogsInAndShowsItsErrors()
	{
		Boot();
		Do("send MenuHeader OnFriendsClicked");
		StepUntil(() => Ready("MenuFriends"));
		Do("send MenuFriends OnConnectFacebook");
		StepUntil(() => Ready("MenuLogin"));
		Assert.Contains("labelStatusLogin: User cancelled facebook login", Program.Show());

		Do("send MenuLogin OnShowRegisterPanel");
		Do("text inputRegisterUserName skater1");
		Do("send MenuLogin OnRegister");
		StepUntil(() => Ready("MenuLogin") && Program.Show().Contains("labelStatusRegister: The password must be at least 6 characters"));
		Do("text inputRegisterPassword secret1");
		Do("text inputRegisterEMail sk@example.com");
		Do("send MenuLogin OnRegister");
		StepUntil(() => Ready("MenuLogin") && GameObject.Find("inputLoginUserName") != null);

		// The recovery mail goes to the registered address; a second later the panel is back at the login.
		Do("send MenuLogin OnShowForgotPasswordPaneFl");
		Do("text inputForgotPasswordEMail sk@example.com");
		Do("send MenuLogin OnSend");
		StepUntil(() => Program.Show().Contains("labelStatusForgotPassword: Recovery mail sent"));
		StepUntil(() => GameObject.Find("inputLoginUserName") != null);

		// A second device, sharing nothing but the account: its own guest logs in as skater1.
		Stop();
		string device2 = dataPath + "-2";
		Directory.CreateDirectory(device2);
		File.Copy(Path.Combine(dataPath, "playfab.json"), Path.Combine(device2, "playfab.json"));
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", device2);
		Boot();
		Do("send MenuHeader OnFriendsClicked");
		StepUntil(() => Ready("MenuFriends"));
		Do("send MenuFriends OnConnectFacebook");
		StepUntil(() => Ready("MenuLogin"));
		Do("text inputLoginUserName skater1");
		Do("text inputLoginPassword wrong");
		Do("send MenuLogin OnLogin");
		StepUntil(() => Ready("MenuLogin") && Program.Show().Contains("labelStatusLogin: Invalid username or password"));
		// The failed login leaves the live session as it was.
		EngineLoop.Step(1f);
		Assert.False(PlayerAccount.Instance.invalidSession);
		Do("text inputLoginPassword secret1");
		Do("send MenuLogin OnLogin");
		StepUntil(() => Ready("MenuFriends"));
		Assert.Equal("skater1", PlayerAccount.Instance.userProfile.userDisplayName);

		// The device stays on skater1 when the main menu logs in again and after a restart.
		string account = PlayerAccount.Instance.userProfile.userPlayerAccountID;
		Do("send MenuFriends OnBackClicked");
		StepUntil(() => Ready("MenuMain") && PlayerAccount.Instance.IsUserLoggedIn());
		Assert.Equal(account, PlayerAccount.Instance.userProfile.userPlayerAccountID);
		Stop();
		Boot();
		Assert.Equal(account, PlayerAccount.Instance.userProfile.userPlayerAccountID);
		// The first device, which registered skater1, keeps it beside the second.
		Stop();
		File.Copy(Path.Combine(device2, "playfab.json"), Path.Combine(dataPath, "playfab.json"), true);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
		Boot();
		Assert.Equal(account, PlayerAccount.Instance.userProfile.userPlayerAccountID);
	}

	[Fact]
	public void SoundOffIsKeptAcrossARestartAndMoreGamesAndTheQuitDialogRun()
	{
		Boot();
		Do("send MenuMain OnAudioClicked");
		Assert.Contains("imageSoundOn: (hidden)", Program.Show());
		// The restart: the menus leave the account's static events first, as in Dispose.
		Stop();
		Boot();
		Assert.Contains("imageSoundOn: (hidden)", Program.Show());

		Do("send MenuMain OnMoreGamesClicked");
		StepUntil(() => Ready("MenuMoreGames"));
		Assert.Contains("GAME ONE", Program.Show());
		Do("send MenuMoreGames OnCloseClicked");
		StepUntil(() => Ready("MenuMain"));

		Do("send MenuMain OnAskQuit");
		StepUntil(() => Top is Dialog);
		Assert.Contains("labelTitle: Exit Skate?", Program.Show());
		// QUIT ends the process for good (the singletons stay gone), so the test takes ABORT.
		Do("send prefabDialog(Clone) OnRightButtonClicked");
		StepUntil(() => Ready("MenuMain"));
		Assert.False(Application.quitRequested);
	}

	[Fact]
	public void ANewerVersionInThePatchBlocksTheLogin()
	{
		File.WriteAllText(Path.Combine(dataPath, "GameEnginePatch.json"), "{\"Global\":{\"LatestVersion_Android\":\"1.1\"}}");
		SceneManager.LoadScene("Menu");
		StepUntil(() => Top is Dialog && Top.IsOpen);
		Assert.Contains("labelHeader: NEW VERSION AVAILABLE", Program.Show());

		Do("send prefabDialog(Clone) OnRightButtonClicked");
		for (int i = 0; i < 120; i++) EngineLoop.Step(Program.Frame);
		Assert.True(Top is Dialog && Top.IsOpen);
		Assert.False(PlayerAccount.Instance.IsUserLoggedIn());
	}
}
