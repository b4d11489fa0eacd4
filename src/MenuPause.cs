/*
 * Runs the pause overlay for a game in progress. When it opens, it picks the back button's wording
 * from the match state and fills the trick labels from the player profile. Its buttons resume the
 * game, reload the current scene, or leave. Opening disables the HUD pause button; closing
 * re-enables it, and OnMenuClosed then calls Global.global.Resume. Leaving in multiplayer records
 * a MultiplayerResult and asks the game synchronizer to leave, while in single player a coroutine
 * loads the "Menu" scene. With autoPlay set, Update presses these buttons at random.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MenuPause : Menu
{
  public Button buttonResume;
  public Button buttonBack;
  public Text labelPause;
  public Text labelBack;
  public Text joyUp;
  public Text joyUpRight;
  public Text joyRight;
  public Text joyDownRight;
  public Text joyDown;
  public Text joyDownLeft;
  public Text joyLeft;
  public Text joyUpLeft;
  public Text joyUpThenUpLeft;
  public Text joyUpThenUpRight;
  public Text joyDownThenDownRight;
  public Text joyDownThenDownLeft;
  public Text labelAbortHint;

  /// <summary>
  /// OnBackToMenuClicked compares labelBack.text against this constant to set the result's last
  /// argument, so both places must use it rather than a copied literal.
  /// </summary>
  private const string kGiveUp = "* GIVE UP" ;
    
  public override void Start()
  {
    base.Start();

  }
  public override void OnMenuOpen()
  {
    base.OnMenuOpen();

    NetworkManager networkManager = GameEngineSingleton<NetworkManager>.Instance;

    // The hint is hidden first so it stays off unless the contested branch below turns it on; in
    // single player labelBack keeps whatever text it already had.
    labelAbortHint.gameObject.SetActive(false);
    if(networkManager.IsMultiPlayer(false))
    {
      labelPause.gameObject.SetActive(false);
      // The button reads "LEAVE" when there is no opponent, the opponent has left or disconnected,
      // or both players have finished; in every other case the match is still contested and it
      // reads as giving up.
      if(networkManager.opponentPlayer == null || networkManager.opponentPlayer.leftGame || networkManager.opponentPlayer.connectionState == GameEngineNetworkPlayer.ConnectionState.Disconnected || (networkManager.localPlayer.hasFinished && networkManager.opponentPlayer.hasFinished))
      {
        labelBack.text = "LEAVE" ;
      }
      else
      {
        labelAbortHint.gameObject.SetActive(true);
        labelBack.text = kGiveUp ;
      }
    }

    // The eight single-direction tricks are read without null checks; white marks an unlocked
    // trick and gray a locked one.
    PlayerProfile playerProfile = GameEngineSingleton<PlayerProfile>.Instance;
    joyUp.text = playerProfile.trickUp.trickName;
    joyUp.color = playerProfile.trickUp.unlocked ? Color.white : Color.gray;
    joyUpRight.text = playerProfile.trickUpRight.trickName;
    joyUpRight.color = playerProfile.trickUpRight.unlocked ? Color.white : Color.gray;
    joyRight.text = playerProfile.trickRight.trickName;
    joyRight.color = playerProfile.trickRight.unlocked ? Color.white : Color.gray;
    joyDownRight.text = playerProfile.trickDownRight.trickName;
    joyDownRight.color = playerProfile.trickDownRight.unlocked ? Color.white : Color.gray;
    joyDown.text = playerProfile.trickDown.trickName;
    joyDown.color = playerProfile.trickDown.unlocked ? Color.white : Color.gray;
    joyDownLeft.text = playerProfile.trickDownLeft.trickName;
    joyDownLeft.color = playerProfile.trickDownLeft.unlocked ? Color.white : Color.gray;
    joyLeft.text = playerProfile.trickLeft.trickName;
    joyLeft.color = playerProfile.trickLeft.unlocked ? Color.white : Color.gray;
    joyUpLeft.text = playerProfile.trickUpLeft.trickName;
    joyUpLeft.color = playerProfile.trickUpLeft.unlocked ? Color.white : Color.gray;
    // The four combo tricks may be null, and their labels then keep their previous text and color.
    if (playerProfile.trickUpThenUpLeft != null)
    {
        joyUpThenUpLeft.text = playerProfile.trickUpThenUpLeft.trickName;
        joyUpThenUpLeft.color = playerProfile.trickUpThenUpLeft.unlocked ? Color.white : Color.gray;
    }
    if (playerProfile.trickUpThenUpRight != null)
    {
        joyUpThenUpRight.text = playerProfile.trickUpThenUpRight.trickName;
        joyUpThenUpRight.color = playerProfile.trickUpThenUpRight.unlocked ? Color.white : Color.gray;
    }
    if (playerProfile.trickDownThenDownLeft != null)
    {
        joyDownThenDownLeft.text = playerProfile.trickDownThenDownLeft.trickName;
        joyDownThenDownLeft.color = playerProfile.trickDownThenDownLeft.unlocked ? Color.white : Color.gray;
    }
    if (playerProfile.trickDownThenDownRight != null)
    {
        joyDownThenDownRight.text = playerProfile.trickDownThenDownRight.trickName;
        joyDownThenDownRight.color = playerProfile.trickDownThenDownRight.unlocked ? Color.white : Color.gray;
    }


    // Stays disabled while this menu is open; OnMenuClosing turns it back on.
    Global.global.hud.buttonPause.interactable = false;
  }

  public override void Update()
  {
      base.Update();

      // With autoPlay each frame has a 1-in-500 chance to force a disconnect while open, then
      // separate 1-in-300 chances of back or resume; Random.Range(0, 300) draws 0 to 299, so only
      // 1 and 2 act.
      if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay)
      {
          if (Random.Range(0, 500) == 1 && this.IsOpen)
          {
              GameEngineSingleton<NetworkManager>.Instance.Disconnect();
          }

          switch(Random.Range(0, 300))
          {
              case 1:
                  this.OnBackToMenuClicked();
                  break;
              case 2:
                  this.OnResumeClicked();
                  break;
          }
      }
  }

  public void OnBackToMenuClicked()
  {
      if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay)
      {
          Debug.Log("MenuPause::OnBackToMenuClicked");
      }
      GameEngineSingleton<GameEngineAudio>.Instance.Click();

      CancelInvoke();

      NetworkManager networkManager = GameEngineSingleton<NetworkManager>.Instance;

      if(networkManager.IsMultiPlayer(false))
      {
        // A result that already exists is kept and only its score is refreshed. A new one is
        // tagged GiveUpLocal and takes 0 as the opponent score when there is no opponent; its last
        // flag is true only when the button showed kGiveUp.
        if(GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult == null)
        {
          GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult = new MultiplayerResult(MultiplayerResult.Reason.GiveUpLocal, networkManager.localPlayer, networkManager.opponentPlayer, Global.global.game.score.Value, networkManager.opponentPlayer == null ? 0 : networkManager.opponentPlayer.score.Value, labelBack.text == kGiveUp) ;
          GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent("Match:Done:Giveup") ;
        }
        else
        {
          GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult.score = Global.global.game.score;
        }

        Global.global.gameSynchronizer.LeaveGame(0.0f, true);
      }
      else
      {
        // Single player goes through LoadMenu, which waits one frame before tearing down and
        // loading.
        StartCoroutine(this.LoadMenu());
      }
  }

  public void OnResumeClicked()
  {
      if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay)
      {
          Debug.Log("MenuPause::OnResumeClicked");
      }
      GameEngineSingleton<GameEngineAudio>.Instance.Click();
      CancelInvoke();

      // Resuming the game happens in OnMenuClosed, not here.
      Global.global.menuManager.PopMenu();
  }

  public override void OnMenuClosing()
  {
    base.OnMenuClosing();
    Global.global.hud.buttonPause.interactable = true;
  }

  public override void OnMenuClosed()
  {
    base.OnMenuClosed();
    Global.global.Resume();
  }

  /// <summary>
  /// The time scale is forced back to 1 and the HUD and game callbacks are detached before the
  /// active scene reloads, the same teardown that LoadMenu performs.
  /// </summary>
  public void OnRestartClicked()
  {
    GameEngineSingleton<GameEngineAudio>.Instance.Click();
    Time.timeScale = 1f;
    Global.global.hud.UnregisterCallbacks();
    Global.global.game.RemoveDelegates();
    SceneManager.LoadScene(SceneManagerHelper.ActiveSceneName);
  }

  /// <summary>
  /// Yields one frame, then does the same teardown as OnRestartClicked and loads the scene named
  /// "Menu".
  /// </summary>
  private IEnumerator LoadMenu()
  {
    yield return null;
    Time.timeScale = 1f;
    Global.global.hud.UnregisterCallbacks();
    Global.global.game.RemoveDelegates();
    SceneManager.LoadScene("Menu");
  }
}
