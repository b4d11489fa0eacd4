// The start: does the Unity player's part. Registers the scene builders, loads "Menu", runs frames at
// 60 a second of game time and applies typed commands in place of the touch screen and the controller.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program {
	public const float Frame = 1f / 60f;

	// The "Menu" scene: name | components | parent | "off" when it starts inactive, "own" when its
	// references are children of its own (as a prefab holds them), not scene objects of the same name.
	// The menus start inactive: the menu manager shows them.
	static readonly string[] MenuObjects = new[] {
		"MenuManager|MenuManagerMainScene",
		"EventSystem|EventSystem,Rewired.Integration.UnityUI.RewiredStandaloneInputModule",
		"Background|Background", "backgroundBlurred|RectTransform|Background",
		// The canvas holds the header above every menu: up from a menu's top button reaches the header's buttons, down from them the open menu.
		"Canvas|VerticalLayoutGroup",
		"MenuHeader|MenuHeader,HorizontalLayoutGroup|Canvas",
		"buttonShop|Button|MenuHeader", "buttonFriends|Button|MenuHeader", "buttonLeaderboards|Button|MenuHeader", "buttonProfile|Button|MenuHeader", "buttonHome|Button|MenuHeader",
		// A VerticalLayoutGroup or HorizontalLayoutGroup makes its children a column or a row, which the controller walks.
		"MenuMain|MenuMain,VerticalLayoutGroup|Canvas|off",
		"buttonPlay|Button|MenuMain", "buttonMoreGames|Button|MenuMain", "buttonAudio|Button|MenuMain", "buttonQuit|Button|MenuMain",
		"prefabDialog|Dialog,HorizontalLayoutGroup|MenuMain|off", "panelButtonLeft|Button|prefabDialog", "panelButtonRight|Button|prefabDialog",
		"MenuGameMode|MenuGameMode,HorizontalLayoutGroup|Canvas|off",
		"MenuButtonGameModeTutorial|MenuButtonGameModeTutorial,Button,CanvasGroup|MenuGameMode",
		"MenuButtonGameModeQuickGame|MenuButtonGameModeQuickGame,Button,CanvasGroup|MenuGameMode",
		"MenuButtonGameModeOnline|MenuButtonGameModeOnline,Button,CanvasGroup|MenuGameMode",
		"MenuButtonGameModeEvents|MenuButtonGameModeEvents,Button,CanvasGroup|MenuGameMode",
		"MenuButtonGameModeReward|MenuButtonGameModeReward,Button,CanvasGroup|MenuGameMode",
		"MenuButtonGameModeFreeCoins|MenuButtonGameModeFreeCoins,Button,CanvasGroup|MenuGameMode",
		"MenuQuickGame|MenuQuickGame|Canvas|off",
		"contentLevels|RectTransform,HorizontalLayoutGroup|MenuQuickGame", "prefabLevelNode|PanelLevelNode,Button|MenuQuickGame",
		"MenuOnlineChallenges|MenuOnlineChallenges|Canvas|off",
		// The events page's buttons are a column: the previous and next event and the rewards (in the panel the menu hides on the
		// welcome page and with the friends), PLAY, the friends button, then the friends panel the menu shows in their place: its
		// header, the friend rows (a column) and Manage Friends. The events' own rows stay out of it.
		"panelPlay|RectTransform,VerticalLayoutGroup|MenuOnlineChallenges",
		"panelEventSelect|RectTransform,HorizontalLayoutGroup|panelPlay", "buttonPreviousEvent|Button|panelEventSelect", "buttonNextEvent|Button|panelEventSelect",
		"buttonShowRewards|Button|panelEventSelect",
		"buttonNext|Button|panelPlay", "buttonNextFriends|Button|panelPlay",
		"panelFriends|RectTransform,VerticalLayoutGroup|panelPlay", "focusableHeaderFriends|Button,GameEngineFocusable|panelFriends",
		"scrollRectFriends|ScrollRect,GameEngineScrollView|panelFriends", "friendsList|RectTransform,VerticalLayoutGroup|scrollRectFriends",
		"focusableManageFriends|Button,GameEngineFocusable|panelFriends",
		"scrollViewEvents|GameEngineSnapScrollView|MenuOnlineChallenges",
		// The row templates are kept switched off, under an inactive holder.
		"rowTemplates|RectTransform|MenuOnlineChallenges|off",
		"prefabGameModeNode|PanelGameModeNode|rowTemplates", "prefabEventNode|PanelEventNode|rowTemplates",
		// The event's rank label sits in the panel that a locked event shows (the level nodes' panelLocked is not this one).
		"prefabEventNode.panelLocked|RectTransform|prefabEventNode", "labelRankLocked|Text|prefabEventNode.panelLocked",
		// The search and the result screen have a Back of their own, which they hide while a match starts or its pot is counted.
		"MenuMatch|MenuMatch|Canvas|off", "buttonBack|Button|MenuMatch",
		"MenuMatchResult|MenuMatchResult,HorizontalLayoutGroup|Canvas|off", "buttonRevenge|Button|MenuMatchResult", "buttonBack|Button|MenuMatchResult",
		"playerPreviewNodeOwn1vs1|PlayerMatchPreviewNode|MenuMatch|own", "playerPreviewNodeOther1vs1|PlayerMatchPreviewNode|MenuMatch|own",
		"previewOwn|PlayerMatchPreviewNode|MenuMatchResult|own", "previewOther|PlayerMatchPreviewNode|MenuMatchResult|own",
		"MenuLeaderboard|MenuLeaderboard|Canvas|off",
		"leaderboardTabs|RectTransform,HorizontalLayoutGroup|MenuLeaderboard",
		"leaderboardBack|Button,GameEngineFocusable|leaderboardTabs",
		"buttonTournamentDaily|Button,Image,GameEngineFocusable|leaderboardTabs",
		"buttonTournamentWeekly|Button,Image,GameEngineFocusable|leaderboardTabs",
		"buttonTournamentLeague|Button,Image,GameEngineFocusable|leaderboardTabs",
		"leaderboardScroll|ScrollRect|MenuLeaderboard", "leaderboardList|RectTransform,VerticalLayoutGroup|leaderboardScroll",
		// Below the friends: Add, then the panel to connect an account (a guest's) or to invite friends.
		"MenuFriends|MenuFriends,VerticalLayoutGroup|Canvas|off",
		"buttonBack|Button,GameEngineFocusable|MenuFriends",
		"friendsScroll|ScrollRect|MenuFriends", "friendsList|RectTransform,VerticalLayoutGroup|friendsScroll",
		"buttonAdd|Button,GameEngineFocusable|MenuFriends", "panelFacebook|RectTransform,Button|MenuFriends", "panelFacebookInvite|RectTransform,Button|MenuFriends",
		"panelAddFriend|RectTransform,VerticalLayoutGroup|MenuFriends",
		"inputUsername|InputField|panelAddFriend", "buttonBackAddFriendPanel|Button|panelAddFriend", "buttonAddFriendSearch|Button|panelAddFriend",
		"MenuNotificationPopup|MenuNotificationPopup|Canvas|off", "notificationAction|Button|MenuNotificationPopup",
		"MenuChallengeRequest|MenuChallengeRequest,HorizontalLayoutGroup|Canvas|off", "buttonIgnore|Button|MenuChallengeRequest", "buttonAccept|Button|MenuChallengeRequest",
		// Each panel of the login screen is a column: its fields, then its buttons (the login's social panels are buttons too).
		"MenuLogin|MenuLoginZendator|Canvas|off",
		"panelLogin|RectTransform,VerticalLayoutGroup|MenuLogin", "panelRegister|RectTransform,VerticalLayoutGroup|MenuLogin",
		"panelForgotPassword|RectTransform,VerticalLayoutGroup|MenuLogin",
		"inputLoginUserName|InputField|panelLogin", "inputLoginPassword|InputField|panelLogin", "labelStatusLogin|Text|panelLogin",
		"buttonLogin|Button|panelLogin", "buttonShowRegister|Button|panelLogin", "buttonForgotPassword|Button|panelLogin",
		"panelLoginFacebook|RectTransform,Button|panelLogin", "panelLoginGooglePlay|RectTransform,Button|panelLogin", "panelLoginGameCenter|RectTransform|panelLogin",
		"buttonCancel|Button|panelLogin",
		"inputRegisterUserName|InputField|panelRegister", "inputRegisterPassword|InputField|panelRegister",
		"inputRegisterEMail|InputField|panelRegister", "labelStatusRegister|Text|panelRegister", "buttonRegister|Button|panelRegister", "buttonCancel|Button|panelRegister",
		"inputForgotPasswordEMail|InputField|panelForgotPassword", "labelStatusForgotPassword|Text|panelForgotPassword",
		"buttonSend|Button|panelForgotPassword", "buttonCancel|Button|panelForgotPassword",
		"MenuShop|MenuShop,VerticalLayoutGroup|Canvas|off",
		"shopTabs|RectTransform,HorizontalLayoutGroup|MenuShop", "shopItems|Button|shopTabs", "shopCoins|Button|shopTabs", "shopCash|Button|shopTabs",
		"showPanelItems|GameEngineShopPanel|MenuShop",
		"shopPanelCurrency|GameEngineShopPanel|MenuShop",
		"MenuWheelFortune|MenuWheelFortune,VerticalLayoutGroup|Canvas|off",
		"wheelOfFortune|WheelOfFortune|MenuWheelFortune", "buttonSpin|Button|wheelOfFortune", "buttonVideoSpin|Button|MenuWheelFortune", "wheelBack|Button|MenuWheelFortune",
		"MenuMoreGames|GameEngineMoreGamesMenu,AudioSource|Canvas|off",
		"moreGamesScroll|ScrollRect,GameEngineSnapScrollView|MenuMoreGames",
		"entriesList|RectTransform,GridLayoutGroup|moreGamesScroll",
		"moreGamesEntry|GameEngineMoreGamesEntry|entriesList",
		// The profile panel is its share button.
		"MenuPlayerProfilePopup|MenuPlayerProfilePopup|Canvas|off", "panelProfile|PanelProfile,Button|MenuPlayerProfilePopup",
		"coinMoverCoins|CoinMover|wheelOfFortune", "coinMoverCash|CoinMover|wheelOfFortune",
	}.Concat(Enumerable.Range(1, 12).Select(i => "pie" + i + "|WheelPie|wheelOfFortune")).ToArray();
	// Object.field = objects by name (components of the field's type), @resource, * (a blank art placeholder), or ~ (left empty);
	// Button.onClick = Object.Method [argument]: the click the scene holds for that button (kept by a copy of it).
	static readonly string[] MenuLinks = {
		"MenuManager.initialMenu=MenuMain",
		"MenuManager.menuItems=MenuShop",
		"MenuManager.menuWheel=MenuWheelFortune",
		"MenuManager.menuPlayerProfile=MenuPlayerProfilePopup",
		"MenuManager.caller=~",
		"MenuManager.menuOptions=~",
		"Background.background=backgroundBlurred",
		// The first selection of each menu and the clicks of the scene's buttons.
		"MenuMain.initialSelectedGameObject=buttonPlay",
		"buttonPlay.onClick=MenuMain.OnPlayClicked", "buttonMoreGames.onClick=MenuMain.OnMoreGamesClicked",
		"buttonAudio.onClick=MenuMain.OnAudioClicked", "buttonQuit.onClick=MenuMain.OnAskQuit",
		"panelButtonLeft.onClick=prefabDialog.OnLeftButtonClicked", "panelButtonRight.onClick=prefabDialog.OnRightButtonClicked",
		"MenuGameMode.initialSelectedGameObject=MenuButtonGameModeTutorial",
		"MenuNotificationPopup.initialSelectedGameObject=notificationAction", "notificationAction.onClick=MenuNotificationPopup.OnActionClicked",
		"MenuShop.initialSelectedGameObject=shopItems",
		"buttonShop.onClick=MenuHeader.OnShopClicked", "buttonFriends.onClick=MenuHeader.OnFriendsClicked", "buttonLeaderboards.onClick=MenuHeader.OnLeaderboardClicked",
		"buttonProfile.onClick=MenuHeader.OnProfileClicked", "buttonHome.onClick=MenuHeader.OnHomeClicked",
		"buttonNext.onClick=MenuOnlineChallenges.OnNextClicked", "buttonNextFriends.onClick=MenuOnlineChallenges.OnPlayWithFriendClicked",
		"buttonShowRewards.onClick=MenuOnlineChallenges.OnShowRewardsClicked", "focusableManageFriends.onClick=MenuOnlineChallenges.OnManageFriendsClicked",
		"scrollRectFriends.content=scrollRectFriends/friendsList",
		"MenuChallengeRequest.initialSelectedGameObject=buttonAccept",
		"buttonAccept.onClick=MenuChallengeRequest.OnAcceptClicked", "buttonIgnore.onClick=MenuChallengeRequest.OnIgnoreClicked",
		"MenuMatch/buttonBack.onClick=MenuMatch.OnBackClicked",
		"MenuMatchResult/buttonBack.onClick=MenuMatchResult.OnBackClicked", "buttonRevenge.onClick=MenuMatchResult.OnRevengeClicked",
		"buttonVideoSpin.onClick=MenuWheelFortune.OnVideoSpinClicked",
		"MenuPlayerProfilePopup.initialSelectedGameObject=panelProfile", "panelProfile.onClick=panelProfile.OnShareClicked",
		"MenuLogin.initialSelectedGameObject=inputLoginUserName",
		"buttonLogin.onClick=MenuLogin.OnLogin", "buttonShowRegister.onClick=MenuLogin.OnShowRegisterPanel",
		"buttonForgotPassword.onClick=MenuLogin.OnShowForgotPasswordPaneFl", "panelLoginFacebook.onClick=MenuLogin.OnLoginFacebook",
		"panelLoginGooglePlay.onClick=MenuLogin.OnLoginGooglePlay", "buttonRegister.onClick=MenuLogin.OnRegister", "buttonSend.onClick=MenuLogin.OnSend",
		"panelLogin/buttonCancel.onClick=MenuLogin.OnCancel", "panelRegister/buttonCancel.onClick=MenuLogin.OnCancel",
		"panelForgotPassword/buttonCancel.onClick=MenuLogin.OnCancel",
		"panelFacebook.onClick=MenuFriends.OnConnectFacebook", "panelFacebookInvite.onClick=MenuFriends.OnInviteFacebookFriends",
		"buttonPreviousEvent.onClick=scrollViewEvents.Previous", "buttonNextEvent.onClick=scrollViewEvents.Next",
		"MenuWheelFortune.initialSelectedGameObject=buttonSpin", "buttonSpin.onClick=wheelOfFortune.PushClicked false",
		"MenuWheelFortune.buttonBack=wheelBack", "wheelBack.onClick=MenuWheelFortune.OnBackClicked",
		"shopItems.onClick=MenuShop.OnItemsClicked", "shopCoins.onClick=MenuShop.OnCoinsClicked", "shopCash.onClick=MenuShop.OnCashClicked",
		"MenuFriends/buttonBack.onClick=MenuFriends.OnBackClicked", "buttonAdd.onClick=MenuFriends.OnAddNewFriend",
		"buttonBackAddFriendPanel.onClick=MenuFriends.OnAddNewFriendClose", "buttonAddFriendSearch.onClick=MenuFriends.OnAddNewFriendSearch",
		"leaderboardBack.onClick=MenuLeaderboard.OnBackClicked", "buttonTournamentDaily.onClick=MenuLeaderboard.OnDailyTournamentClicked",
		"buttonTournamentWeekly.onClick=MenuLeaderboard.OnWeeklyTournamentClicked", "buttonTournamentLeague.onClick=MenuLeaderboard.OnLeagueTournamentClicked",
		"MenuFriends.scrollRect=friendsScroll", "friendsScroll.content=friendsScroll/friendsList",
		"MenuLeaderboard.scrollRect=leaderboardScroll", "leaderboardScroll.content=leaderboardList",
		"wheelOfFortune.menuWheel=MenuWheelFortune",
		"MenuFriends.menuLogin=MenuLogin",
		"MenuFriends.initialSelectedGameObject=MenuFriends/buttonBack",
		"MenuLeaderboard.initialSelectedGameObject=leaderboardBack",
		"MenuManager.menuLoginZendator=MenuLogin",
		"MenuFriends.menuProfilePopup=MenuPlayerProfilePopup",
		"MenuLeaderboard.menuProfilePopup=MenuPlayerProfilePopup",
		"MenuLeaderboard.prefabLeaderboardEntry=@LeaderboardEntry",
		"MenuLeaderboard.buttonBack=leaderboardBack",
		"MenuMoreGames.scrollRect=moreGamesScroll", "moreGamesScroll.content=entriesList", "MenuMoreGames.gridLayoutGroup=entriesList",
		"MenuMoreGames.prefabGameEngineMoreGames=@GameEngineMoreGames", "MenuMoreGames.sourceEntry=moreGamesEntry",
		"MenuFriends.prefabFriendEntry=@FriendEntry",
		"MenuMatchResult.menuGameModeSelect=MenuGameMode",
		"MenuOnlineChallenges.menuGameModeSelect=MenuGameMode",
		"MenuOnlineChallenges.menuItems=MenuShop",
		"MenuOnlineChallenges.prefabFriendEntry=@FriendEntry",
		"MenuOnlineChallenges.scrollViewFriends=scrollRectFriends",
		"prefabEventNode.panelLocked=prefabEventNode.panelLocked",
		// A challenge popup may open over the events (MenuChallengeRequest.OnAcceptClicked hands it to this menu when it is the current one).
		"MenuOnlineChallenges.notificationsAllowed=Challenge",
		"MenuMatch.menuGameModeSelect=MenuGameMode",
		"MenuMatch.searchPics=*",
		"previewOwn.labelWinner.text=WINNER", "previewOther.labelWinner.text=WINNER",
		"MenuMain.backToMenus=MenuGameMode,MenuQuickGame,MenuMatchResult",
		"MenuQuickGame.menuItems=MenuShop",
		"MenuGameMode.menuButtonGameModes=MenuButtonGameModeTutorial,MenuButtonGameModeQuickGame,MenuButtonGameModeOnline,MenuButtonGameModeEvents,MenuButtonGameModeReward,MenuButtonGameModeFreeCoins",
		// A locked mode is dimmed and takes no press.
		"MenuButtonGameModeTutorial.disableIfLocked=true", "MenuButtonGameModeQuickGame.disableIfLocked=true", "MenuButtonGameModeOnline.disableIfLocked=true",
		"MenuButtonGameModeEvents.disableIfLocked=true", "MenuButtonGameModeReward.disableIfLocked=true", "MenuButtonGameModeFreeCoins.disableIfLocked=true",
		"MenuButtonGameModeTutorial.gameModeDefinition=@GameModeTutorial",
		"MenuButtonGameModeTutorial.levelDefinitionTutorial=@LevelTutorial",
		"MenuButtonGameModeTutorial.menuToOpen=~",
		"MenuButtonGameModeQuickGame.gameModeDefinition=@GameModeFreeRide",
		"MenuButtonGameModeQuickGame.menuToOpen=MenuQuickGame",
		"MenuButtonGameModeOnline.gameModeDefinition=@GameModeOneVsOne",
		"MenuButtonGameModeOnline.menuToOpen=MenuOnlineChallenges",
		"MenuButtonGameModeEvents.gameModeDefinition=@GameModeOneVsOne",
		"MenuButtonGameModeEvents.menuToOpen=MenuOnlineChallenges",
		"MenuButtonGameModeReward.menuToOpen=MenuShop",
		"MenuShop.prefabDialogItemPurchased=@DialogItemPurchased",
		"showPanelItems.prefabNodeItem=@ShopItemPurchaseVirtual",
		"shopPanelCurrency.prefabNodeItem=@ShopItemPurchaseVirtual",
		"MenuButtonGameModeFreeCoins.menuToOpen=~",
		"MenuGameMode.notificationsAllowed=Notification,Reward,Offer,Wheel,News,Challenge",
		// The wheel's coins fly for the ten ticks of its count-up (one each 0.2 s), which stops them at the tenth.
		"coinMoverCoins.interval=0.2", "coinMoverCash.interval=0.2",
		"MenuNotificationPopup.prefabDialogItemPurchased=@DialogItemPurchased",
		"wheelOfFortune.wheelPies=" + string.Join(",", Enumerable.Range(1, 12).Select(i => "pie" + i)),
	};

	// The skater and board buttons of a player's panel, with the prepare menu's method each calls.
	static readonly string[] PanelButtons = { "buttonSkaterPrev=OnPrevSkaterClicked", "buttonSkaterNext=OnNextSkaterClicked", "buttonBoardPrev=OnPrevBoardClicked", "buttonBoardNext=OnNextBoardClicked" };
	// A level scene ("Level_..."): the same objects for every level.
	static readonly string[] LevelObjects = new[] {
		"MenuManager|MenuManager",
		"EventSystem|EventSystem,Rewired.Integration.UnityUI.RewiredStandaloneInputModule",
		"Global|Global",
		"Recorder|Recorder",
		"Game|Game,AudioListener",
		"MainCamera|Camera,CameraMove",
		"HUD|HUD",
		"panelSummary||HUD", "buttonSummaryContinue|Button|panelSummary",
		"buttonChatTemplate|Button|HUD", "labelChatLine|Text|buttonChatTemplate",
		"playerInfoLocal|PlayerInfo|HUD|own", "playerInfoOpponent|PlayerInfo|HUD|own",
		"Joypad|Joypad",
		"Messages|Messages",
		"GameSynchronizer|GameSynchronizer,PhotonView",
		"StartPositionPlayer1|StartPosition|||0,1,0",
		"StartPositionPlayer2|StartPosition|||0,1,0",
		"SpawnPoints|",
		"SpawnPointController|SpawnPointController|SpawnPoints",
		// The level designer's area, 70 from the start each way: EditorSpawnPoints rings it with spawn points on the ground.
		"SpawnArea|MeshRenderer,MeshFilter,EditorSpawnPoints|SpawnPointController||0,1,0|140,1,140",
		// The level's menus: a column of buttons (the prepare menu's skip and start, then each player's row of skater and board
		// buttons), a dialog's two buttons in a row.
		"MenuPause|MenuPause,VerticalLayoutGroup||off",
		"buttonResume|Button|MenuPause", "buttonRestart|Button|MenuPause", "buttonBack|Button|MenuPause",
		"MenuPrepare|MenuPrepare,VerticalLayoutGroup||off",
		"buttonSkip|Button|MenuPrepare", "buttonStart|Button|MenuPrepare",
		"panelConfigureLeft|PanelConfigure,HorizontalLayoutGroup|MenuPrepare", "panelConfigureRight|PanelConfigure,HorizontalLayoutGroup|MenuPrepare",
		"DialogTutor|DialogTutor,HorizontalLayoutGroup||off",
		"panelButtonLeft|Button|DialogTutor", "panelButtonRight|Button|DialogTutor",
		"contentRect||DialogTutor",
		"Line1|TutorialText|contentRect", "Line2|TutorialText|contentRect", "Line3|TutorialText|contentRect", "Line4|TutorialText|contentRect",
		"Text1|Text|Line1", "Text2|Text|Line2", "Text3|Text|Line3", "Text4|Text|Line4",
		"Step1|", "Step2|", "Step3|", "Step4|", "Step5|", "Step6|",
		"Glitter|ParticleSystem|Step1", "Glitter|ParticleSystem|Step2", "Glitter|ParticleSystem|Step3",
		"Glitter|ParticleSystem|Step4", "Glitter|ParticleSystem|Step5", "Glitter|ParticleSystem|Step6",
		"TutorFinger|Image,Animator",
		"TutorStickman|Animator",
		"CameraRotate (Lookat)|", "CameraRotate (1)|Camera", "CameraRotate (2)|Camera",
		// The geometry, blank boxes: name (also the physic material's, unless given) | ... | position | size [| physic material].
		// The start is on the ground's top at (0, 1, 0) (at the origin it would read as "reset in place"), heading +x; ahead
		// lies the rail, to the left (+z) the multiplier, to the right (-z) and behind the ramps (set in the ground, their tops level
		// with it, ridden as ground; EditorDomination gives each its DominationData and trigger); the fall-off triggers ring the ground's edge.
		"Ground|MeshCollider|||0,0.5,0|160,1,160",
		"Ramp1|MeshRenderer,MeshFilter,MeshCollider|||0,0.7,-22|12,0.6,20|Ground", "Ramp2|MeshRenderer,MeshFilter,MeshCollider|||-22,0.7,0|20,0.6,12|Ground",
		"DominationMaterialReplace|DominationMaterialReplace",
		// The board is a point: the rail is as wide as RailController counts a board over it (overDistance, 0.3 either side of its
		// line), so a board locked onto it lands on its top.
		"Rail|MeshCollider|||48,1.2,1|16,0.4,0.6",
		"Multiplier|Multiplier,MeshCollider||trigger|0,2,16|3,2,3",
		"FallOffCube|MeshCollider||trigger|90,1,0|20,40,200", "FallOffCube|MeshCollider||trigger|-90,1,0|20,40,200",
		"FallOffCube|MeshCollider||trigger|0,1,90|200,40,20", "FallOffCube|MeshCollider||trigger|0,1,-90|200,40,20",
		// The tutorial's lessons: ride to 2; ollie at 2, on to 3; ollie at 2, a trick, landed before 3; grind; pass 2 and 3.
		"TutorialTrigger2|MeshCollider|Step1|trigger|12,2,0|2,4,10",
		"TutorialTrigger2|MeshCollider|Step2|trigger|8,2,0|4,4,10", "TutorialTrigger3|MeshCollider|Step2|trigger|20,2,0|2,4,10",
		"TutorialTrigger2|MeshCollider|Step3|trigger|8,2,0|4,4,10", "TutorialTrigger3|MeshCollider|Step3|trigger|36,2,0|4,4,10",
		"TutorialTrigger2|MeshCollider|Step5|trigger|10,2,0|2,4,10", "TutorialTrigger3|MeshCollider|Step5|trigger|20,2,0|2,4,10",
	}.Concat(from side in new[] { "Left", "Right" } from button in PanelButtons select button.Split('=')[0] + "|Button|panelConfigure" + side).ToArray();
	static readonly string[] LevelLinks = new[] {
		"MenuManager.initialMenu=~",
		// A level holds no header: its menus' header stays empty.
		"MenuPause.menuHeader=~", "MenuPrepare.menuHeader=~", "DialogTutor.menuHeader=~",
		"Game.mainCamera=MainCamera",
		"Line1.labelText=Text1", "Line2.labelText=Text2", "Line3.labelText=Text3", "Line4.labelText=Text4",
		"Game.prefabPlayer=@PlayerSkater",
		"Game.skater=~", "Game.skateboard=~", "Game.localPlayerSkater=~", "Game.opponentPlayerSkater=~",
		"StartPositionPlayer2.secondPlayer=true",
		"GameSynchronizer.networkManager=~",
		// OnSkipClicked chooses the prepare menu's panels.
		"MenuPrepare.panelLocalPlayer=~", "MenuPrepare.panelOpponentPlayer=~",
		"MenuPrepare.initialSelectedGameObject=buttonSkip", "buttonSkip.onClick=MenuPrepare.OnSkipClicked", "buttonStart.onClick=MenuPrepare.StartClicked",
		"MenuPause.initialSelectedGameObject=buttonResume", "buttonResume.onClick=MenuPause.OnResumeClicked",
		"buttonRestart.onClick=MenuPause.OnRestartClicked", "buttonBack.onClick=MenuPause.OnBackToMenuClicked",
		"DialogTutor.initialSelectedGameObject=panelButtonRight",
		"panelButtonLeft.onClick=DialogTutor.OnLeftButtonClicked", "panelButtonRight.onClick=DialogTutor.OnRightButtonClicked",
	}.Concat(from side in new[] { "Left", "Right" } from button in PanelButtons
		select "panelConfigure" + side + "/" + button.Replace("=", ".onClick=MenuPrepare.")).ToArray();

	static readonly List<Tuple<FieldInfo, object, object>> leftEmpty = new List<Tuple<FieldInfo, object, object>>();
	static readonly List<GameObject> holders = new List<GameObject>();

	/// <summary>Registers the builders of "Menu" and of the three level scenes (the levels of the data), all built alike.</summary>
	public static void RegisterScenes() {
		EngineLoop.RegisterScene("Menu", () => Build(MenuObjects, MenuLinks));
		foreach (string level in new[] { "Level_Tutorial", "Level_SkatePark", "Level_Harbour" })
			EngineLoop.RegisterScene(level, () => {
				Build(LevelObjects, LevelLinks);
				new GameObject("EditorMarkRails").AddComponent<EditorMarkRails>().CreateMarkers();
				UnityEngine.Object.FindObjectOfType<EditorSpawnPoints>().CreateSpawnPoints();
				var domination = new GameObject("EditorDomination").AddComponent<EditorDomination>();
				domination.material = new PhysicMaterial("DominationTrigger");
				domination.CreateDominationTriggers();
			});
		SceneManager.sceneLoaded -= ClearLeftEmpty;
		SceneManager.sceneLoaded += ClearLeftEmpty;
	}

	static Type TypeNamed(string name) {
		foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
			Type t = a.GetType(name) ?? a.GetType("UnityEngine." + name) ?? a.GetType("UnityEngine.UI." + name) ?? a.GetType("UnityEngine.EventSystems." + name);
			if (t != null) return t;
		}
		return Type.GetType(name + ", Game");
	}

	static void Build(string[] objects, string[] links) {
		var made = new Dictionary<string, GameObject>();
		foreach (string row in objects) {
			string[] c = (row + "||||||").Split('|');
			var go = new GameObject(c[0]);
			if (c[2] != "") go.transform.SetParent(made[c[2]].transform, false);
			foreach (string type in c[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) {
				Type t = TypeNamed(type);
				if (t == null) { UnityEngine.Debug.LogError("host: no component type " + type); continue; }
				if (go.GetComponent(t) == null) go.AddComponent(t);
				// A menu selects nothing on opening unless a link names its first selection.
				if (typeof(GameEngineMenu).IsAssignableFrom(t)) SceneWiring.LeaveNone(go.GetComponent(t), "initialSelectedGameObject");
			}
			if (c[4] != "") go.transform.position = Vec(c[4]);
			// A size without a collider is the mesh alone (an area that marks a place).
			if (c[5] != "" && go.GetComponent<MeshCollider>() == null) go.GetComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, Vec(c[5])) };
			else if (c[5] != "") {
				var box = go.GetComponent<MeshCollider>();
				box.sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, Vec(c[5])) };
				box.sharedMaterial = new PhysicMaterial(c[6] != "" ? c[6] : c[0]);
				box.isTrigger = c[3] == "trigger";
				if (go.GetComponent<MeshFilter>() != null) go.GetComponent<MeshFilter>().sharedMesh = box.sharedMesh;
			}
			if (c[3] == "off") go.SetActive(false);
			if (!made.ContainsKey(c[0])) made[c[0]] = go;
			// A name that comes again under another parent is linked as PARENT/NAME.
			if (c[2] != "") made[c[2] + "/" + c[0]] = go;
			if (c[3] == "own") Own(go, c[0], made, 0);
		}
		foreach (string link in links) {
			int eq = link.IndexOf('='), dot = link.LastIndexOf('.', eq);
			string obj = link.Substring(0, dot), field = link.Substring(dot + 1, eq - dot - 1), value = link.Substring(eq + 1);
			if (field == "onClick") {
				string[] call = value.Split(' ');
				int m = call[0].LastIndexOf('.');
				made[obj].GetComponent<UnityEngine.UI.Button>().onClick.persistentCalls.Add(new UnityEngine.Events.UnityEvent.PersistentCall { target = made[call[0].Substring(0, m)], methodName = call[0].Substring(m + 1), argument = call.Length > 1 ? call[1] : null });
				continue;
			}
			foreach (Component comp in made[obj].GetComponents<Component>()) {
				FieldInfo f = comp.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (f != null) { f.SetValue(comp, Value(comp, f, value, made)); break; }
				PropertyInfo text = comp.GetType().GetProperty(field);
				if (text != null && text.PropertyType == typeof(string)) { text.SetValue(comp, value); break; }
			}
		}
	}

	static Vector3 Vec(string xyz) {
		float[] v = xyz.Split(',').Select(n => float.Parse(n, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
		return new Vector3(v[0], v[1], v[2]);
	}

	// A node's component references become children of its own, named NODE.FIELD (a plain field name
	// would draw the scene wiring of other objects to them), two levels deep.
	static void Own(GameObject go, string path, Dictionary<string, GameObject> made, int depth) {
		foreach (Component comp in go.GetComponents<Component>())
			foreach (FieldInfo f in comp.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
				if (!typeof(Component).IsAssignableFrom(f.FieldType) || f.FieldType.IsAbstract || f.GetValue(comp) != null) continue;
				var child = new GameObject(path + "." + f.Name);
				child.transform.SetParent(go.transform, false);
				made[child.name] = child;
				f.SetValue(comp, child.GetComponent(f.FieldType) ?? child.AddComponent(f.FieldType));
				if (depth == 0) Own(child, child.name, made, 1);
			}
	}

	static object Value(Component comp, FieldInfo f, string value, Dictionary<string, GameObject> made) {
		Type t = f.FieldType;
		if (value == "~") {
			// Left empty: the scene wiring fills every null reference, so the field holds a
			// component of an inactive holder until the scene is built, and is cleared then.
			var holder = new GameObject("(empty " + f.Name + ")");
			holder.SetActive(false);
			holders.Add(holder);
			object hold = t == typeof(GameObject) ? holder : (object)holder.AddComponent(t);
			leftEmpty.Add(Tuple.Create(f, (object)comp, hold));
			return hold;
		}
		if (t.IsEnum) return Enum.Parse(t, value);
		if (!typeof(UnityEngine.Object).IsAssignableFrom(t) && !t.IsArray) return Convert.ChangeType(value, t);
		Type et = t.IsArray ? t.GetElementType() : t;
		object[] items = value.Split(',').Select(v => v == "*" ? Activator.CreateInstance(et) : v.StartsWith("@") ? Resources.Load(v.Substring(1), et)
			: et == typeof(GameObject) ? made[v] : (object)made[v].GetComponent(et)).ToArray();
		if (!t.IsArray) return items[0];
		Array a = Array.CreateInstance(et, items.Length);
		for (int i = 0; i < items.Length; i++) a.SetValue(items[i], i);
		return a;
	}

	// After the wiring and Awake: the fields meant to stay empty that still hold their holder are emptied.
	static void ClearLeftEmpty(Scene scene, LoadSceneMode mode) {
		foreach (GameObject holder in holders) UnityEngine.Object.DestroyImmediate(holder);
		holders.Clear();
		foreach (var e in leftEmpty) if (ReferenceEquals(e.Item1.GetValue(e.Item2), e.Item3)) e.Item1.SetValue(e.Item2, null);
		leftEmpty.Clear();
	}

	// ---- commands ----

	/// <summary>Applies one typed command; returns false on quit.</summary>
	public static bool Command(string line, out float wait) {
		wait = 0;
		string[] w = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || w[0].StartsWith("#")) return true;
		switch (w[0]) {
			case "send": {
				if (w.Length < 3) { Console.WriteLine("usage: send OBJECT METHOD [ARG]"); return true; }
				string[] ma = w[2].Split(new[] { ' ' }, 2);
				GameObject go = GameObject.Find(w[1]);
				// A name with spaces (a shop row such as "Tricks_Varial Flip"): the words are joined until an object is found.
				for (string name = w[1]; go == null && ma.Length > 1; go = GameObject.Find(name)) { name += " " + ma[0]; ma = ma[1].Split(new[] { ' ' }, 2); }
				if (go == null) Console.WriteLine("no active object " + w[1]);
				else if (ma.Length > 1) go.SendMessage(ma[0], ma[1]);
				else go.SendMessage(ma[0]);
				return true;
			}
			case "click": {
				// A tap on a Button (a list row's button that no menu method stands for): its onClick, unless it takes no input.
				GameObject go = w.Length > 1 ? GameObject.Find(w[1]) : null;
				var button = go == null ? null : go.GetComponent<UnityEngine.UI.Button>();
				if (button == null) Console.WriteLine("no button " + (w.Length > 1 ? w[1] : "?"));
				else if (!button.IsInteractable()) Console.WriteLine("button " + w[1] + " is not interactable");
				else button.onClick.Invoke();
				return true;
			}
			case "text": {
				GameObject go = w.Length > 1 ? GameObject.Find(w[1]) : null;
				var field = go == null ? null : go.GetComponent<UnityEngine.UI.InputField>();
				if (field == null) Console.WriteLine("no input field on " + (w.Length > 1 ? w[1] : "?"));
				else field.text = w.Length > 2 ? w[2] : "";
				return true;
			}
			case "axis":
			case "button": {
				float v;
				if (w.Length < 3 || !float.TryParse(w[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v)) { Console.WriteLine("usage: " + w[0] + " NAME VALUE"); return true; }
				if (w[0] == "axis") Rewired.ReInput.SetAxis(w[1], v); else Rewired.ReInput.SetButton(w[1], v != 0);
				return true;
			}
			case "wait":
				if (w.Length < 2 || !float.TryParse(w[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out wait)) Console.WriteLine("usage: wait SECONDS");
				return true;
			case "show": Console.Write(Show()); return true;
			case "quit": Application.Quit(); return false;
		}
		Console.WriteLine("unknown command: " + w[0] + " (send, click, text, axis, button, wait, show, quit)");
		return true;
	}

	/// <summary>The screen: the open menus, bottom first, with the text of every active Text under them, then the header and the HUD.</summary>
	public static string Show() {
		var sb = new StringBuilder();
		var open = new List<Component>();
		GameEngineMenuManager manager = GameEngineMenuManager.globalMenuManager();
		FieldInfo stack = typeof(GameEngineMenuManager).GetField("stack", BindingFlags.Instance | BindingFlags.NonPublic);
		if (manager != null && stack != null) open.AddRange(((IEnumerable)stack.GetValue(manager)).Cast<Component>());
		foreach (string overlay in new[] { "MenuHeader", "HUD" }) {
			Type t = TypeNamed(overlay);
			if (t != null) open.AddRange(UnityEngine.Object.FindObjectsOfType(t).Cast<Component>());
		}
		sb.AppendLine("scene " + SceneManager.GetActiveScene().name + (open.Count == 0 ? ": no menu open" : ""));
		GameObject selected = UnityEngine.EventSystems.EventSystem.current == null ? null : UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
		foreach (Component c in open) {
			if (c == null || !c.gameObject.activeInHierarchy) continue;
			sb.AppendLine("[" + c.name + "]" + (c is GameEngineMenu m && m.IsSpinnerActive() ? " (spinner)" : ""));
			// The selection, with its parent's name when that is not the menu (a list row's button: "row/button").
			Transform sel = selected != null && selected.activeInHierarchy && selected.transform.IsChildOf(c.transform) ? selected.transform : null;
			if (sel != null) sb.AppendLine("  (selected " + (sel == c.transform || sel.parent == c.transform ? "" : sel.parent.name + "/") + sel.name + ")");
			Texts(c.transform, c.transform, sb);
		}
		// A domination match's ramps show their owner's colour (the player's blue, the opponent's red) once taken.
		Game game = UnityEngine.Object.FindObjectOfType<Game>();
		if (game != null && game.isDomination) {
			sb.AppendLine("[Ramps]");
			foreach (DominationData ramp in UnityEngine.Object.FindObjectsOfType<DominationData>().OrderBy(r => r.name)) {
				Material m = ramp.GetComponent<MeshRenderer>().sharedMaterial;
				Color32 c = m == null ? default(Color32) : m.color;
				sb.AppendLine("  " + ramp.name + ": " + (m == null ? "not taken" : c.r + "," + c.g + "," + c.b));
			}
		}
		return sb.ToString();
	}
	static void Texts(Transform t, Transform root, StringBuilder sb) {
		if (!t.gameObject.activeInHierarchy || t != root && t.GetComponent<GameEngineMenu>() != null) return;
		foreach (Component c in t.GetComponents<Component>()) {
			string s = c is UnityEngine.UI.Text x ? x.text : c is TMPro.TMP_Text y ? y.text : null;
			if (!string.IsNullOrEmpty(s) && ((Behaviour)c).enabled) sb.AppendLine("  " + t.name + ": " + s.Replace("\n", " / "));
			else if (c is UnityEngine.UI.Image image && !image.enabled) sb.AppendLine("  " + t.name + ": (hidden)");
			else if (c is CanvasGroup group && t != root && !group.interactable) sb.AppendLine("  " + t.name + ": (not interactable)");
		}
		foreach (Transform ch in t) Texts(ch, root, sb);
	}

	// ---- the loop ----

	public static void Main(string[] args) {
		bool quit = false;
		EngineLoop.QuitRequested += () => quit = true;
		RegisterScenes();
		SceneManager.LoadScene("Menu");

		bool piped = Console.IsInputRedirected, eof = false;
		var typed = new BlockingCollection<string>();
		if (!piped) new Thread(() => { string l; while ((l = Console.In.ReadLine()) != null) typed.Add(l); typed.CompleteAdding(); }) { IsBackground = true }.Start();

		var clock = Stopwatch.StartNew();
		double gameTime = 0;
		float wait = 0;
		while (!quit && !Application.quitRequested) {
			if (wait <= 0 && !eof) {
				string line;
				if (piped) { line = Console.In.ReadLine(); eof = line == null; }
				else typed.TryTake(out line);
				if (line != null && !Command(line, out wait)) break;
			}
			EngineLoop.Step(Frame);
			wait -= Frame;
			gameTime += Frame;
			// Piped commands run as fast as the frames go; a typing player and a game left running
			// without input go at real time.
			if (!piped || eof) {
				double ahead = gameTime - clock.Elapsed.TotalSeconds;
				if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
				else if (ahead < -1) gameTime = clock.Elapsed.TotalSeconds;
			}
		}
		Console.Out.Flush();
		Environment.Exit(0);
	}
}
