/// <summary>
/// Shows a player's profile card, or a loading panel while one is not ready. ShowLoading swaps to
/// the loading panel, and Update spins its image while that panel is active. ShowProfile swaps back
/// and fills in the name, ID, rank, XP bar, coins, flag and win totals, then starts an avatar
/// download. currentProfile links that download and the share button to the card on screen.
/// </summary>
public class PanelProfile : UnityEngine.MonoBehaviour
{
	public UnityEngine.RectTransform panelProfile;

	public UnityEngine.RectTransform panelLoading;

	public UnityEngine.UI.Image imageSpinner;

	public UnityEngine.UI.Text labelUserName;

	public UnityEngine.UI.Text labelPlayerAccountID;

	public UnityEngine.UI.Text labelWonGames;

	public UnityEngine.UI.Text labelWonCoins;

	public UnityEngine.UI.Text labelLeague;

	public UnityEngine.UI.Text labelWonTournaments;

	public UnityEngine.UI.Text labelTouchToShare;

	public RankStatus rankStatus;

	public UnityEngine.RectTransform xpBarFill;

	public UnityEngine.RectTransform xpBarFrame;

	public UnityEngine.UI.Text labelXP;

	public UnityEngine.UI.Text labelCoins;

	public UnityEngine.UI.Image imageProfilePicture;

	public CountryFlags countryFlags;

	public UnityEngine.UI.Image imageCountry;

	public PlayerAccountProfile currentProfile;

	public void ShowProfile(PlayerAccountProfile profile)
	{
		// Set before the avatar request so a later ShowProfile replaces it and OnShareClicked
		// shares this profile's ID.
		currentProfile = profile;
		panelLoading.gameObject.SetActive(false);
		panelProfile.gameObject.SetActive(true);
		labelUserName.text = profile.userDisplayName;
		labelPlayerAccountID.text = "ID: " + profile.userPlayerAccountID;
		imageProfilePicture.sprite = profile.userProfilePicture;
		RankInfo rankInfo = GameEngineSingleton<PlayerProfile>.Instance.rankDefinition.GetRankInfo(profile.xp);
		rankStatus.SetRank(rankInfo);
		labelLeague.text = "League: " + rankInfo.league.name;
		// The fill width is the frame width minus 4, times the value, used as a fraction: 0.25 on
		// a frame 204 wide gives a fill 50 wide.
		xpBarFill.SetSizeWithCurrentAnchors(UnityEngine.RectTransform.Axis.Horizontal, (float)((xpBarFrame.rect.width - 4f) * rankInfo.xpRequiredForNextRankPercent));
		// Shows the XP gained within the current rank against the XP needed for the next, e.g.
		// "350 / 1000".
		labelXP.text = string.Concat(rankInfo.xpRelativeToRank, " / ", rankInfo.xpRequiredForNextRank);
		// Coins and the share hint appear only for the local user; labelTouchToShare may be
		// unassigned, so it is null-checked.
		if (profile.isLocalUser)
		{
			labelCoins.gameObject.SetActive(true);
			labelCoins.text = profile.coins.ToString("N0");
			if (labelTouchToShare != null)
			{
				labelTouchToShare.gameObject.SetActive(true);
			}
		}
		else
		{
			labelCoins.gameObject.SetActive(false);
			if (labelTouchToShare != null)
			{
				labelTouchToShare.gameObject.SetActive(false);
			}
		}
		// Runs after the local-user branch so builds without touch hide the share hint even for
		// the local user.
		if (!GameEngine.buildConfiguration.touchSupported && labelTouchToShare != null)
		{
			labelTouchToShare.gameObject.SetActive(false);
		}
		UnityEngine.Sprite flagForCountryCode = countryFlags.GetFlagForCountryCode(profile.userCountryCode);
		// A country code with no flag hides the image instead of showing an empty one.
		if (flagForCountryCode == null)
		{
			imageCountry.gameObject.SetActive(false);
		}
		else
		{
			imageCountry.gameObject.SetActive(true);
			imageCountry.sprite = flagForCountryCode;
		}
		// Reads e.g. "7 out of 10" for 7 wins and 3 losses.
		labelWonGames.text = string.Concat(profile.winsTotal, " out of ", profile.winsTotal + profile.losesTotal);
		labelWonCoins.text = profile.wonCoinsTotal.ToString("N0");
		// Concatenating with an empty string turns the summed tournament wins into text.
		labelWonTournaments.text = string.Empty + profile.wonTournaments;
		GameEnginePlayerAccount<PlayerAccount>.GetAvatarFromURL(profile.userAccountInfo.TitleInfo.AvatarUrl, delegate(UnityEngine.Sprite result)
		{
			// A failed download keeps the sprite already set from the profile, and a download for a
			// profile no longer shown is dropped.
			if (result != null && currentProfile == profile)
			{
				imageProfilePicture.sprite = result;
			}
		});
	}

	public void ShowLoading()
	{
		panelLoading.gameObject.SetActive(true);
		panelProfile.gameObject.SetActive(false);
	}

	public void Update()
	{
		// Turns -360 degrees times the frame time, one clockwise turn per second, only while the
		// loading panel's own active flag is set.
		if (panelLoading.gameObject.active)
		{
			imageSpinner.transform.Rotate(new UnityEngine.Vector3(0f, 0f, -360f * UnityEngine.Time.deltaTime));
		}
	}

	public void OnShareClicked()
	{
		// Sharing works only in touch builds and only for the local user's own profile;
		// ShowProfile must have run first so currentProfile is set.
		if (GameEngine.buildConfiguration.touchSupported && currentProfile.isLocalUser)
		{
			GameEngineSingleton<GameEngineAudio>.Instance.Click(false);
			GameEngineSingleton<GameEngineSharing>.Instance.ShareText("My " + GameEngine.buildConfiguration.appName + " Profile ID", currentProfile.userPlayerAccountID);
		}
	}
}
