/*
 * Shows a tournament leaderboard with daily, weekly and league tabs. Opening selects the player's
 * league tournament, or the daily one when there is none, then `Rebuild` clears the rows, marks
 * the active tab, shows the reward labels and requests entries by the tournament's statistic name.
 * The callback fills the player's own row, the list rows, the top-player label and the navigation,
 * and stores the next reset time. From open to close, `UpdateTime` repeats every 0.5 s to show a
 * countdown to that reset.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class MenuLeaderboard : Menu
{
	/// <summary>
	/// Swapped onto the tab buttons' images so that only the active tab shows the active
	/// background.
	/// </summary>
	public Sprite buttonTournamentBackgroundActive;
	public Sprite buttonTournamentBackgroundInActive;

	public Text labelYourLeagueHeader;

	/// <summary>
	/// Read from title data on each open; the tab handlers pick their tournament from it.
	/// </summary>
	public PlayerAccountTitleDataTournamentsConfiguration tournaments;
	/// <summary>
	/// The tournament currently shown; `Rebuild` and its callback compare it by reference against
	/// the `tournaments` entries.
	/// </summary>
	public PlayerAccountTitleDataTournamentConfiguration activeTournament;

	public Button buttonTournamentDaily;
	public Button buttonTournamentWeekly;
	public Button buttonTournamentLeague;
	public Button buttonBack;

	MenuManagerMainScene menuManager;

	public LeaderboardEntry prefabLeaderboardEntry;
	public LeaderboardEntry playerEntry;

	public GameEngineScrollView scrollView;
	public ScrollRect scrollRect;

	public MenuPlayerProfilePopup menuProfilePopup;

	public Text labelRank1;
	public Text labelRank2;
	public Text labelRank3;
	public Text labelResetTime;
	public Text labelBestPlayer;

	public Image imageYourLeague;

	/// <summary>
	/// Stays null until a response arrives, and is cleared at each `Rebuild`. While it is null,
	/// `UpdateTime` writes nothing, so no countdown from an earlier tab carries over.
	/// </summary>
	public DateTime? nextReset = null;

	public override void Awake ()
	{
		base.Awake ();
		menuManager = GameObject.Find ("MenuManager").GetComponent<MenuManagerMainScene> ();		

		// Empty sprites at start make `Rebuild` hide the player's country and profile images until
		// a sprite is set.
		playerEntry.imageCountry.sprite = null;
		playerEntry.imageProfile.sprite = null;
		playerEntry.labelName.text = string.Empty;
	}

	public override void OnMenuOpened ()
	{
		base.OnMenuOpened ();
	}

	public override void OnMenuOpen ()
	{
		base.OnMenuOpen ();

		this.labelBestPlayer.text = string.Empty;
		this.labelRank1.text = string.Empty;
		this.labelRank2.text = string.Empty;
		this.labelRank3.text = string.Empty;
		this.labelResetTime.text = string.Empty;

		menuHeader.buttonLeaderboards.interactable = false;
		tournaments = GameEngineSingleton<PlayerAccount>.Instance.titleData.Tournaments;

		// Falls back to the daily tournament when the rank definition gives no league tournament.
		activeTournament = GameEngineSingleton<PlayerProfile>.Instance.rankDefinition.GetTournamentForLeague ();
		if (activeTournament == null) {
			activeTournament = tournaments.DailyTournament;
		}

		this.Rebuild ();
		// Called by method name as a string; `CancelInvoke` in `OnMenuClose` uses the same name,
		// so both must change together with the method.
		this.InvokeRepeating ("UpdateTime", 0.5f, 0.5f);

		// The league is derived from the account's XP and sets the header text and icon.
		RankInfo rankInfo = GameEngineSingleton<PlayerProfile>.Instance.rankDefinition.GetRankInfo (GameEngineSingleton<PlayerAccount>.Instance.userProfile.xp);
		labelYourLeagueHeader.text = "YOUR LEAGUE TOURNAMENT\n" + rankInfo.league.name;
		imageYourLeague.sprite = rankInfo.league.sprite;		
	}

	public virtual void Rebuild ()
	{
		this.nextReset = null;
		this.labelResetTime.text = string.Empty;

		// Any tournament that is neither the weekly nor the daily one is shown as the league tab.
		if (activeTournament == this.tournaments.WeeklyTournament) {
			buttonTournamentDaily.GetComponent<Image> ().sprite = buttonTournamentBackgroundInActive;
			buttonTournamentLeague.GetComponent<Image> ().sprite = buttonTournamentBackgroundInActive;
			buttonTournamentWeekly.GetComponent<Image> ().sprite = buttonTournamentBackgroundActive;
		} else if (activeTournament == this.tournaments.DailyTournament) {
			buttonTournamentDaily.GetComponent<Image> ().sprite = buttonTournamentBackgroundActive;
			buttonTournamentWeekly.GetComponent<Image> ().sprite = buttonTournamentBackgroundInActive;
			buttonTournamentLeague.GetComponent<Image> ().sprite = buttonTournamentBackgroundInActive;
		} else {
			buttonTournamentLeague.GetComponent<Image> ().sprite = buttonTournamentBackgroundActive;
			buttonTournamentWeekly.GetComponent<Image> ().sprite = buttonTournamentBackgroundInActive;
			buttonTournamentDaily.GetComponent<Image> ().sprite = buttonTournamentBackgroundInActive;
		}

		GameEngineMisc.DestroyChildGameObjects (scrollRect.content.transform, true, true, true);

		// Down navigation is cleared so focus cannot move into the destroyed rows; the callback
		// sets it again when rows arrive.
		buttonBack.GetComponent<GameEngineFocusable> ().SetNavigationDown (null);
		buttonTournamentDaily.GetComponent<GameEngineFocusable> ().SetNavigationDown (null);
		buttonTournamentWeekly.GetComponent<GameEngineFocusable> ().SetNavigationDown (null);
		buttonTournamentLeague.GetComponent<GameEngineFocusable> ().SetNavigationDown (null);

		labelRank1.gameObject.SetActive (false);
		labelRank2.gameObject.SetActive (false);
		labelRank3.gameObject.SetActive (false);

		// Reward labels appear only when there are at least three ranks; `Ranks[0]` is the reward
		// for #1, and further ranks are not shown.
		if (activeTournament.Ranks != null && activeTournament.Ranks.Length >= 3) {
			labelRank1.text = "#1 will earn " + activeTournament.Ranks [0];
			labelRank2.text = "#2 will earn " + activeTournament.Ranks [1];
			labelRank3.text = "#3 will earn " + activeTournament.Ranks [2];
			labelRank1.gameObject.SetActive (true);
			labelRank2.gameObject.SetActive (true);
			labelRank3.gameObject.SetActive (true);
		}

		playerEntry.labelRank.text = "---";
		playerEntry.labelScore.text = string.Empty;
		// Each image is hidden while its sprite is null; this method does not show it again.
		if (playerEntry.imageCountry.sprite == null) {
			playerEntry.imageCountry.gameObject.SetActive (false);
		}
		if (playerEntry.imageProfile.sprite == null) {
			playerEntry.imageProfile.gameObject.SetActive (false);
		}

		labelBestPlayer.text = string.Empty;

		// Called at once so the label follows the cleared `nextReset`; with it null, nothing is
		// written.
		this.UpdateTime ();
		this.ShowSpinner ();
		// A local copy of the tab this request is for, since the field can change before the
		// callback runs.
		PlayerAccountTitleDataTournamentConfiguration requestedTournament = activeTournament;
		GameEngineSingleton<PlayerAccount>.Instance.GetLeaderboardEntries (activeTournament.StatisticName, delegate(GameEnginePlayerAccountLeaderboardResults result) {
			// The answer for a tab left before it came is dropped; the tab shown has its own.
			if (requestedTournament != activeTournament) {
				// Returning here skips `HideSpinner`, leaving it to the newer request's callback.
				return;
			}
			this.HideSpinner ();
			this.nextReset = result.nextReset;

			// Without a player entry in the response, the rank keeps "---" and the score stays
			// empty.
			if (result.playerEntry != null) {
				playerEntry.labelRank.text = string.Empty + result.playerEntry.position;
				playerEntry.labelName.text = string.Empty + result.playerEntry.userDisplayName;
				// "N0" rounds to a whole number with group separators in the current culture, for
				// example 1234567 becomes "1,234,567" in en-US.
				playerEntry.labelScore.text = result.playerEntry.value.ToString("N0");
				playerEntry.country = result.playerEntry.countryCode;
				playerEntry.avatarURL = result.playerEntry.avatarURL;
				playerEntry.UpdateProfile();
			}

			foreach (GameEnginePlayerAccountLeaderboardEntry leaderboardEntry in result.entries) {
				LeaderboardEntry entry = Instantiate (prefabLeaderboardEntry.gameObject, Vector3.zero, Quaternion.identity).GetComponent<LeaderboardEntry> ();
				entry.labelRank.text = string.Empty + leaderboardEntry.position;
				entry.labelName.text = string.Empty + leaderboardEntry.userDisplayName;
				entry.labelScore.text = leaderboardEntry.value.ToString ("N0");
				entry.transform.SetParent (scrollRect.content, false);
				entry.avatarURL = leaderboardEntry.avatarURL;
				entry.country = leaderboardEntry.countryCode;
				entry.UpdateProfile ();

				// The top-player label is set only if a row with position 1 is among the returned
				// entries; otherwise it stays empty.
				if (leaderboardEntry.position == 1) {
					this.labelBestPlayer.text = "Top Player: " + leaderboardEntry.userDisplayName;
				}

				entry.onClicked += () => {
					this.menuProfilePopup.playerID = leaderboardEntry.playerID;
					this.menuManager.PushMenu (this.menuProfilePopup);
				};
			}

			// Every tab and the back button point down to the first row, and only that row points
			// back up, to the back button.
			if (scrollRect.content.childCount > 0) {
				buttonBack.GetComponent<GameEngineFocusable> ().SetNavigationDown (scrollRect.content.GetChild (0).GetComponent<Selectable> ());
				buttonTournamentWeekly.GetComponent<GameEngineFocusable> ().SetNavigationDown (scrollRect.content.GetChild (0).GetComponent<Selectable> ());
				buttonTournamentDaily.GetComponent<GameEngineFocusable> ().SetNavigationDown (scrollRect.content.GetChild (0).GetComponent<Selectable> ());
				buttonTournamentLeague.GetComponent<GameEngineFocusable> ().SetNavigationDown (scrollRect.content.GetChild (0).GetComponent<Selectable> ());
				scrollRect.content.GetChild (0).GetComponent<GameEngineFocusable> ().SetNavigationUp (buttonBack);
			}

			scrollView.Reset ();
			// Forces layout so the content size is current before the scroll is set to 1, the top.
			Canvas.ForceUpdateCanvases ();
			scrollView.verticalNormalizedPosition = 1;	

		}, delegate(GameEnginePlayerAccountError error) {
			// On error the list stays empty and `nextReset` stays null, so no countdown appears.
			this.HideSpinner ();
		});
	}

	public override void OnMenuClose ()
	{
		base.OnMenuClose ();
		// Stops the repeating countdown started in `OnMenuOpen`.
		this.CancelInvoke ("UpdateTime");
	}

	public override void Update ()
	{
	}

	public void UpdateTime ()
	{
		if (this.nextReset == null || this.activeTournament == null) {
			return;
		}

		// Compared with `DateTime.UtcNow`, so the countdown is right only when `nextReset` is in
		// UTC.
		TimeSpan remaining = (DateTime)this.nextReset - DateTime.UtcNow;
		// Under a day, 3 h 5 min 9 s shows "Resets in 03:05:09"; with 2 days more, it shows
		// "Resets in 2 days and 03:05:09". "D1" still prints every digit, so 12 days shows as
		// "12".
		if (remaining.Days == 0) {
			labelResetTime.text = "Resets in " + remaining.Hours.ToString ("D2") + ":" + remaining.Minutes.ToString ("D2") + ":" + remaining.Seconds.ToString ("D2");
		} else {
			labelResetTime.text = "Resets in " + remaining.Days.ToString ("D1") + " days and " + remaining.Hours.ToString ("D2") + ":" + remaining.Minutes.ToString ("D2") + ":" + remaining.Seconds.ToString ("D2");
		}
	}

	public void OnBackClicked ()
	{
		GameEngineSingleton<GameEngineAudio>.Instance.Click (true);
		this.menuManager.BackMenu ();
	}

	public void OnWeeklyTournamentClicked ()
	{
		GameEngineSingleton<GameEngineAudio>.Instance.Click (true);
		// Switching tabs sends a new request; a response still pending for the old tab is dropped
		// by the check in the callback.
		this.activeTournament = this.tournaments.WeeklyTournament;
		this.Rebuild ();
	}

	public void OnDailyTournamentClicked ()
	{
		GameEngineSingleton<GameEngineAudio>.Instance.Click (true);
		this.activeTournament = this.tournaments.DailyTournament;
		this.Rebuild ();
	}

	public void OnLeagueTournamentClicked ()
	{
		GameEngineSingleton<GameEngineAudio>.Instance.Click (true);
		var leagueTournament = GameEngineSingleton<PlayerProfile>.Instance.rankDefinition.GetTournamentForLeague ();
		// When there is no league tournament, the click keeps the current tab and sends no
		// request.
		if (leagueTournament != null) {
			this.activeTournament = leagueTournament;
			this.Rebuild();
		}
	}
}
