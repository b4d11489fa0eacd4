/// <summary>
/// Fills a UI tile for one event. Assigning eventDefinition copies the logo, names, prize, fee, XP
/// rewards and unlock rank into the labels and closes both info panels. isLocked shows or hides the
/// locked overlay, and OnInfoClicked toggles the info panel that fits the event's game mode.
/// </summary>
public class PanelEventNode : UnityEngine.MonoBehaviour
{
	public UnityEngine.UI.Image imageLogo;

	public UnityEngine.UI.Text labelEventName;

	public UnityEngine.UI.Text labelLevelName;

	public UnityEngine.UI.Text labelPrize;

	public UnityEngine.UI.Text labelFee;

	public UnityEngine.UI.Text labelPlayersOnline;

	public UnityEngine.UI.Text labelXPWin;

	public UnityEngine.UI.Text labelXPLose;

	public UnityEngine.UI.Text labelPlayers;

	public UnityEngine.UI.Text labelRegion;

	public UnityEngine.UI.Button buttonEventNode;

	public UnityEngine.UI.Button buttonInfo;

	public UnityEngine.RectTransform panelLocked;

	public UnityEngine.UI.Text labelRankLocked;

	public UnityEngine.UI.Image imageGameModeCTR;

	public UnityEngine.RectTransform panelInfoHighscore;

	public UnityEngine.RectTransform panelInfoDomination;

	public GameModeDefinition gameModeDefinition;

	private EventDefinition eventDefinition_;

	private bool isLocked_;

	public EventDefinition eventDefinition
	{
		get
		{
			return eventDefinition_;
		}
		set
		{
			// The value must not be null, because its members are read straight after this.
			eventDefinition_ = value;
			// A definition without a logo keeps whatever sprite the Image already holds.
			if (eventDefinition_.spriteLogo != null)
			{
				imageLogo.sprite = eventDefinition_.spriteLogo;
			}
			// The mode icon is hidden first and shown again only for Domination, so a node reused
			// for another mode keeps no stale icon.
			imageGameModeCTR.gameObject.SetActive(false);
			if (eventDefinition.eventGameMode == EventDefinition.EventGameMode.Domination)
			{
				imageGameModeCTR.gameObject.SetActive(true);
			}
			labelEventName.text = eventDefinition_.eventName;
			labelLevelName.text = eventDefinition.levelDefinition.levelName;
			// N0 adds group separators and drops decimals, e.g. a prize of 12500 shows as 12,500
			// in an en-US culture.
			labelPrize.text = eventDefinition.prize.ToString("N0");
			labelFee.text = eventDefinition.fee.ToString("N0");
			labelXPWin.text = "+" + eventDefinition.xpWin + " XP Win";
			labelXPLose.text = "+" + eventDefinition.xpLose + " XP Lose";
			labelPlayers.text = string.Empty;
			// The title data's network setting decides whether the player count label is visible;
			// its text is left empty here.
			labelPlayers.gameObject.SetActive(GameEngineSingleton<PlayerAccount>.Instance.titleData.Network.ShowPlayerCount);
			labelRankLocked.text = "Rank " + eventDefinition.lockRank;
			// Both info panels are closed on every assignment, so a reused node never shows info
			// for the previous event.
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
	/// Works as a toggle: if either info panel is open it closes; otherwise the Domination panel
	/// opens for Domination events and the highscore panel for any other mode. eventDefinition must
	/// have been assigned first.
	/// </summary>
	public void OnInfoClicked()
	{
		GameEngineSingleton<GameEngineAudio>.Instance.Click(false);
		if (panelInfoDomination.gameObject.activeSelf)
		{
			panelInfoDomination.gameObject.SetActive(false);
		}
		else if (panelInfoHighscore.gameObject.activeSelf)
		{
			panelInfoHighscore.gameObject.SetActive(false);
		}
		else if (eventDefinition_.eventGameMode == EventDefinition.EventGameMode.Domination)
		{
			panelInfoDomination.gameObject.SetActive(true);
		}
		else
		{
			panelInfoHighscore.gameObject.SetActive(true);
		}
	}
}
