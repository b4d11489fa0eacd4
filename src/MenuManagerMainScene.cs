/*
 * Menu manager for the main scene. StartGame records the calling menu, shows the loading canvas,
 * frees unused assets, fades the caller's header, marks the chat status as playing and starts
 * loading the scene asynchronously.
 */
using System;
using UnityEngine;

public class MenuManagerMainScene : MenuManager
{
	public GameObject canvasLoading;
	public GameEngineItemDefinition rewardItemQuickgame;
	public MenuNotificationPopup menuNotificationPopup;
	public Menu menuOptions;
	public Menu menuPlayerProfile;
	public Menu menuLeaderboard;
	public Menu menuFriends;
	public Menu menuWheel;
	public MenuShop menuItems;
	public Menu menuMain;
	private AsyncOperation async;

	public GameEngineMenu caller;

	public MenuChallengeRequest menuChallengeRequest;

	public MenuLoginZendator menuLoginZendator;

	public override void Awake()
	{
		base.Awake();
		NetworkManager.Instance.SetChatOnlineStatus(USER_STATUS.ONLINE,"Online");
		if(canvasLoading != null)
		{
			canvasLoading.gameObject.SetActive(false);
		}
	}

	public void StartGame(GameEngineMenu caller_, string sceneName)
	{
		caller = caller_;

		if(canvasLoading != null)
		{
			canvasLoading.gameObject.SetActive(true);
		}
		Resources.UnloadUnusedAssets();
		GC.Collect();
		((Menu)caller).menuHeader.FadeOutPanel(0);
		NetworkManager.Instance.SetChatOnlineStatus(USER_STATUS.PLAYING, "Playing");
		StartCoroutine(LoadLevel(sceneName));
	}

	private System.Collections.IEnumerator LoadLevel(string sceneName)
	{
		async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);
		// With activation turned off, Unity's asynchronous load stops at 0.9 progress. The loop
		// waits for that point and then allows the scene to switch.
		async.allowSceneActivation = false;
		while (async.progress < 0.9f) 
		{
			yield return null;
		}

		async.allowSceneActivation = true;
	}

}
