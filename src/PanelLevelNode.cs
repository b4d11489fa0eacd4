/// <summary>
/// Fills a UI tile for one free-ride level. Assigning levelDefinition sets the logo, name, unlock
/// rank and fee and hides the fee panel for free levels. isLocked shows the locked overlay only
/// while a user is logged in. OnWatchVideoClicked passes the click on to an optional callback.
/// </summary>
public class PanelLevelNode : UnityEngine.MonoBehaviour
{
	public UnityEngine.UI.Image imageLogo;

	public UnityEngine.UI.Text labelLevelName;

	public UnityEngine.UI.Text labelLockRank;

	public UnityEngine.UI.Text labelFee;

	public UnityEngine.RectTransform panelLocked;

	public System.Action onWatchVideoClicked;

	public UnityEngine.RectTransform panelFee;

	public GameModeDefinition gameMode;

	public EventDefinition eventDefinition;

	private LevelDefinition levelDefinition_;

	private bool isLocked_;

	public LevelDefinition levelDefinition
	{
		get
		{
			return levelDefinition_;
		}
		set
		{
			levelDefinition_ = value;
			if (levelDefinition_.logo != null)
			{
				imageLogo.sprite = levelDefinition_.logo;
			}
			labelLevelName.text = levelDefinition_.levelName;
			labelLockRank.text = "Rank " + levelDefinition.lockRankFreeRide;
			labelFee.text = levelDefinition.fee.ToString("N0");
			// A fee of 0 hides the fee panel; a fee of 500 shows it with "500".
			if (levelDefinition.fee == 0)
			{
				panelFee.gameObject.SetActive(false);
			}
			else
			{
				panelFee.gameObject.SetActive(true);
			}
			Refresh();
		}
	}

	public bool isLocked
	{
		get
		{
			// With no logged-in user the level always reads as unlocked, even if true was stored
			// earlier.
			if (!GameEngineSingleton<PlayerAccount>.Instance.IsUserLoggedIn())
			{
				return false;
			}
			return isLocked_;
		}
		set
		{
			// The same rule applies on write: a logged-out user never sees the locked overlay.
			if (!GameEngineSingleton<PlayerAccount>.Instance.IsUserLoggedIn())
			{
				value = false;
			}
			isLocked_ = value;
			panelLocked.gameObject.SetActive(isLocked_);
		}
	}

	public void TestRefreshProgress()
	{
		Refresh();
	}

	public void Refresh()
	{
	}

	public void Awake()
	{
	}

	public void OnWatchVideoClicked()
	{
		// The null check lets the button work when no handler is attached.
		if (onWatchVideoClicked != null)
		{
			onWatchVideoClicked();
		}
	}
}
