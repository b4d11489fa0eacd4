using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// The level's overlay: both players' panels, scores and clocks, whose turn it is, the pause and
/// taunt buttons with the chat panel, the tutorial dialog and the summary at the end of a run.
/// </summary>
public class HUD : MonoBehaviour
{
    public PlayerInfo playerInfoLocal;
    public PlayerInfo playerInfoOpponent;

    public Text labelScore;
    public Text labelTime;
    public Text labelOpponentScore;
    public Text labelOpponentTime;
    public Text labelTurn;
    public GameObject opponentConnectionIssue;

    public Button buttonPause;
    public Button buttonTaunt;

    /// <summary>
    /// The taunt chats; one copy of buttonChatTemplate (with a Text below it) a chat.
    /// </summary>
    public GameObject panelChat;
    public Button buttonChatTemplate;

    public GameObject panelSummary;
    public Text labelSummaryResult;
    public Text labelSummaryScore;
    public Text labelSummaryOpponentScore;
    public Button buttonSummaryContinue;

    public MenuPrepare menuPrepare;
    public MenuPause menuPause;
    public DialogTutor dialogTutor;

    /// <summary>
    /// Seconds the match summary shows before the game goes on to the match result.
    /// </summary>
    public float multiplayerSummaryTime = 6f;

    [HideInInspector]
    public bool isOpponentTurn;
    [HideInInspector]
    public int opponentTime;

    private bool isMultiplayer = true;
    private bool isMultiplayerSummary;
    private bool opponentTimeInvalid;
    private List<Chat> chats = new List<Chat>();
    private List<Button> chatButtons = new List<Button>();

    private void Awake()
    {
        buttonPause.onClick.AddListener(OnPauseClicked);
        buttonTaunt.onClick.AddListener(OnTauntClicked);
        buttonSummaryContinue.onClick.AddListener(OnSummaryContinueClicked);

        playerInfoLocal.speechBubble.Hide();
        playerInfoOpponent.speechBubble.Hide();
        labelTurn.gameObject.SetActive(false);
        opponentConnectionIssue.SetActive(false);
        panelChat.SetActive(false);
        buttonChatTemplate.gameObject.SetActive(false);
        panelSummary.SetActive(false);
    }

    private void Update()
    {
        Game game = Global.global.game;
        if (game != null)
        {
            labelTime.text = FormatTime((int)Mathf.Ceil(game.time));
            labelScore.text = game.score.Value.ToString();
        }
    }

    private static string FormatTime(int seconds)
    {
        if (seconds < 0)
            seconds = 0;
        return (seconds / 60) + ":" + (seconds % 60).ToString("00");
    }

    /// <summary>
    /// The prepare menu (intro, skater and board choice, start) opens the level; both scores show from the start.
    /// </summary>
    public void ShowStartMenu()
    {
        ScoreChanged();
        labelOpponentScore.text = OpponentScore();
        Global.global.menuManager.ShowMenu(menuPrepare);
    }

    public void SetIsMultiplayer(bool multiplayer)
    {
        isMultiplayer = multiplayer;
        playerInfoOpponent.gameObject.SetActive(multiplayer);
        labelOpponentScore.gameObject.SetActive(multiplayer);
        labelOpponentTime.gameObject.SetActive(multiplayer);
    }

    /// <summary>
    /// The match has started: the players' pictures and ranks give way to the game.
    /// </summary>
    public void HideProfile()
    {
        playerInfoLocal.HideProfile();
        playerInfoOpponent.HideProfile();
    }

    public void ScoreChanged()
    {
        labelScore.text = Global.global.game.score.Value.ToString();
    }

    public void SetOpponentScore(int score)
    {
        labelOpponentScore.text = score.ToString();
    }

    public void SetOpponentTime(int time)
    {
        opponentTime = time;
        if (!opponentTimeInvalid)
            labelOpponentTime.text = FormatTime(time);
    }

    public void AddOpponentExtraTime()
    {
        SetOpponentTime(opponentTime + (int)Defs.kExtraTime);
    }

    /// <summary>
    /// The opponent's clock stops counting (the opponent left): it shows no time from now on, and
    /// the label stays only if visible.
    /// </summary>
    public void SetInvalidOpponentTime(bool visible)
    {
        opponentTimeInvalid = true;
        labelOpponentTime.text = "-:--";
        labelOpponentTime.gameObject.SetActive(visible);
    }

    /// <summary>
    /// In a match, tells for two seconds whose turn it is.
    /// </summary>
    public void ShowTurn()
    {
        if (!isMultiplayer)
            return;

        labelTurn.text = isOpponentTurn ? "OPPONENT'S TURN" : "YOUR TURN";
        labelTurn.gameObject.SetActive(true);
        CancelInvoke("HideTurn");
        Invoke("HideTurn", 2f);
    }

    private void HideTurn()
    {
        labelTurn.gameObject.SetActive(false);
    }

    public void ShowOpponentConnectionIssue(bool show)
    {
        opponentConnectionIssue.SetActive(show);
    }

    /// <summary>
    /// There is no recording or camera choice in this game, so only the pause button is left.
    /// </summary>
    public void ShowPauseRecordCameraButtons(bool show)
    {
        buttonPause.gameObject.SetActive(show);
    }

    public void OnPauseClicked()
    {
        if (!buttonPause.interactable || Global.global.isPaused)
            return;

        panelChat.SetActive(false);
        Global.global.Pause();
        Global.global.menuManager.PushMenu(menuPause);
    }

    /// <summary>
    /// Opens or closes the chat panel with the taunt chats of the packs the player has, most
    /// recently used first.
    /// </summary>
    public void OnTauntClicked()
    {
        if (panelChat.activeSelf)
        {
            panelChat.SetActive(false);
            return;
        }
        if (!buttonTaunt.interactable)
            return;

        chats.Clear();
        foreach (Chat chat in GameEngineSingleton<PlayerProfile>.Instance.chatDefinitions)
        {
            ChatDefinition pack = chat.itemPackDefinition as ChatDefinition;
            if (pack == null || !pack.unlockedOrOfflineCacheUnlocked)
                continue;
            chat.index = pack.chats.IndexOf(chat);
            chat.Load();
            chats.Add(chat);
        }
        // A stable sort, so chats never used keep the profile's alphabetical order.
        List<Chat> sorted = new List<Chat>(chats);
        chats.Sort((x, y) =>
        {
            int result = y.lastUsed.CompareTo(x.lastUsed);
            return result != 0 ? result : sorted.IndexOf(x).CompareTo(sorted.IndexOf(y));
        });

        for (int i = 0; i < chats.Count; i++)
        {
            if (i == chatButtons.Count)
            {
                Button button = Instantiate(buttonChatTemplate, panelChat.transform);
                int index = i;
                button.onClick.AddListener(() => OnChatClicked(index));
                chatButtons.Add(button);
            }
            chatButtons[i].name = "Chat" + i;
            chatButtons[i].gameObject.SetActive(true);
            Text label = chatButtons[i].GetComponentInChildren<Text>(true);
            if (label != null)
                label.text = chats[i].text;
        }
        for (int i = chats.Count; i < chatButtons.Count; i++)
            chatButtons[i].gameObject.SetActive(false);

        panelChat.SetActive(true);
    }

    /// <summary>
    /// Says the index-th chat of the open chat panel.
    /// </summary>
    public void OnChatClicked(int index)
    {
        if (!panelChat.activeSelf || index < 0 || index >= chats.Count)
            return;

        panelChat.SetActive(false);
        Chat chat = chats[index];
        chat.Save();
        Global.global.game.PerformChatMessage(chat);
    }

    /// <summary>
    /// Fills the tutorial dialog and pushes it. With backToMenu its left button leaves the level.
    /// </summary>
    public void ShowDialog(string title, List<string> lines, bool noAnim, string buttonText, bool backToMenu = false)
    {
        dialogTutor.labelTitle.text = title;
        dialogTutor.texts = lines;
        dialogTutor.alreadyShown = noAnim;
        dialogTutor.rightButtonText = buttonText;
        dialogTutor.labelButtonRight.text = buttonText;
        dialogTutor.enableBackToMenuButton = backToMenu;
        if (backToMenu)
            dialogTutor.onLeftButton = dialog => BackToMenu();
        else
            dialogTutor.onLeftButton = null;

        Global.global.menuManager.PushMenu(dialogTutor);
    }

    /// <summary>
    /// The end of a run. Alone: the score, until the player goes on to the menu. In a match: the
    /// result and both scores, then the game leaves for the menus, which open the match result.
    /// </summary>
    public void ShowSummary()
    {
        if (IsSummaryOpen())
            return;

        panelChat.SetActive(false);
        Game game = Global.global.game;
        labelSummaryScore.text = game.score.Value.ToString();

        NetworkManager networkManager = GameEngineSingleton<NetworkManager>.Instance;
        isMultiplayerSummary = networkManager.IsMultiPlayer(false);
        if (isMultiplayerSummary)
        {
            MultiplayerResult result = GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult;
            if (result == null)
                labelSummaryResult.text = "MATCH OVER";
            else if (result.draw)
                labelSummaryResult.text = "DRAW";
            else
                labelSummaryResult.text = result.win ? "YOU WIN" : "YOU LOSE";
            labelSummaryOpponentScore.text = OpponentScore();
            labelSummaryOpponentScore.gameObject.SetActive(true);
            Invoke("OnSummaryContinueClicked", multiplayerSummaryTime);
        }
        else
        {
            labelSummaryResult.text = "TIME UP";
            labelSummaryOpponentScore.gameObject.SetActive(false);
            GameEngineSingleton<GameEngineInput>.Instance.Select(buttonSummaryContinue.gameObject);
            if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay)
                Invoke("OnSummaryContinueClicked", multiplayerSummaryTime);
        }
        panelSummary.SetActive(true);
    }

    private static string OpponentScore()
    {
        NetworkPlayer opponent = GameEngineSingleton<NetworkManager>.Instance.opponentPlayer;
        return opponent != null ? opponent.score.Value.ToString() : "0";
    }

    public bool IsSummaryOpen()
    {
        return panelSummary.activeSelf;
    }

    public bool IsMultiplayerSummaryOpen()
    {
        return IsSummaryOpen() && isMultiplayerSummary;
    }

    public void OnSummaryContinueClicked()
    {
        if (!IsSummaryOpen())
            return;

        CancelInvoke("OnSummaryContinueClicked");
        if (isMultiplayerSummary)
            Global.global.gameSynchronizer.LeaveGame(0f, false);
        else
            BackToMenu();
    }

    private void BackToMenu()
    {
        Time.timeScale = 1f;
        UnregisterCallbacks();
        Global.global.game.RemoveDelegates();
        SceneManager.LoadScene("Menu");
    }

    /// <summary>
    /// Before the level unloads: the buttons' listeners and the pending calls go, so nothing acts
    /// on the game while it is torn down.
    /// </summary>
    public void UnregisterCallbacks()
    {
        CancelInvoke();
        buttonPause.onClick.RemoveAllListeners();
        buttonTaunt.onClick.RemoveAllListeners();
        buttonSummaryContinue.onClick.RemoveAllListeners();
        foreach (Button button in chatButtons)
            button.onClick.RemoveAllListeners();
    }
}
