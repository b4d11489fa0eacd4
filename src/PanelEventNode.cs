public class PanelEventNode : global::UnityEngine.MonoBehaviour
{
	public global::UnityEngine.UI.Image imageLogo;

	public global::UnityEngine.UI.Text labelEventName;

	public global::UnityEngine.UI.Text labelLevelName;

	public global::UnityEngine.UI.Text labelPrize;

	public global::UnityEngine.UI.Text labelFee;

	public global::UnityEngine.UI.Text labelPlayersOnline;

	public global::UnityEngine.UI.Text labelXPWin;

	public global::UnityEngine.UI.Text labelXPLose;

	public global::UnityEngine.UI.Text labelPlayers;

	public global::UnityEngine.UI.Text labelRegion;

	public global::UnityEngine.UI.Button buttonEventNode;

	public global::UnityEngine.UI.Button buttonInfo;

	public global::UnityEngine.RectTransform panelLocked;

	public global::UnityEngine.UI.Text labelRankLocked;

	public global::UnityEngine.UI.Image imageGameModeCTR;

	public global::UnityEngine.RectTransform panelInfoHighscore;

	public global::UnityEngine.RectTransform panelInfoDomination;

	public global::GameModeDefinition gameModeDefinition;

	private global::EventDefinition eventDefinition_;

	private bool isLocked_;

	/// <summary>
	/// Setting this fills every label from the definition, so the definition must have its level
	/// definition set.
	/// </summary>
	public global::EventDefinition eventDefinition
	{
		get
		{
			return eventDefinition_;
		}
		set
		{
			eventDefinition_ = value;
			// With no logo, the sprite from the previous definition is kept.
			if (eventDefinition_.spriteLogo != null)
			{
				imageLogo.sprite = eventDefinition_.spriteLogo;
			}
			// The mode badge is hidden first, so reusing the node for a non-Domination event
			// clears it.
			imageGameModeCTR.gameObject.SetActive(false);
			if (eventDefinition.eventGameMode == global::EventDefinition.EventGameMode.Domination)
			{
				imageGameModeCTR.gameObject.SetActive(true);
			}
			labelEventName.text = eventDefinition_.eventName;
			labelLevelName.text = eventDefinition.levelDefinition.levelName;
			labelPrize.text = eventDefinition.prize.ToString("N0");
			labelFee.text = eventDefinition.fee.ToString("N0");
			labelXPWin.text = "+" + eventDefinition.xpWin + " XP Win";
			labelXPLose.text = "+" + eventDefinition.xpLose + " XP Lose";
			labelPlayers.text = string.Empty;
			// The player count label is shown only when title data enables it, and its text starts
			// empty.
			labelPlayers.gameObject.SetActive(global::GameEngineSingleton<global::PlayerAccount>.Instance.titleData.Network.ShowPlayerCount);
			labelRankLocked.text = "Rank " + eventDefinition.lockRank;
			// Both info panels close on every assignment, so a reused node never shows a stale
			// panel.
			panelInfoHighscore.gameObject.SetActive(false);
			panelInfoDomination.gameObject.SetActive(false);
			Refresh();
		}
	}

	public bool isLocked
	{
		get
		{
			return isLocked_;
		}
		set
		{
			isLocked_ = value;
			panelLocked.gameObject.SetActive(isLocked_);
		}
	}

	public void Refresh()
	{
	}

	public void Awake()
	{
		labelRegion.text = string.Empty;
		labelPlayers.text = string.Empty;
		panelInfoHighscore.gameObject.SetActive(false);
		panelInfoDomination.gameObject.SetActive(false);
	}

	/// <summary>
	/// Acts as a toggle: an open panel is closed first, and only when both are closed does the
	/// panel for the event's mode open.
	/// </summary>
	public void OnInfoClicked()
	{
		global::GameEngineSingleton<global::GameEngineAudio>.Instance.Click(false);
		if (panelInfoDomination.gameObject.activeSelf)
		{
			panelInfoDomination.gameObject.SetActive(false);
		}
		else if (panelInfoHighscore.gameObject.activeSelf)
		{
			panelInfoHighscore.gameObject.SetActive(false);
		}
		else if (eventDefinition_.eventGameMode == global::EventDefinition.EventGameMode.Domination)
		{
			panelInfoDomination.gameObject.SetActive(true);
		}
		else
		{
			panelInfoHighscore.gameObject.SetActive(true);
		}
	}
}
