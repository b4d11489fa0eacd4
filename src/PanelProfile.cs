public class PanelProfile : global::UnityEngine.MonoBehaviour
{
	public global::UnityEngine.RectTransform panelProfile;

	public global::UnityEngine.RectTransform panelLoading;

	public global::UnityEngine.UI.Image imageSpinner;

	public global::UnityEngine.UI.Text labelUserName;

	public global::UnityEngine.UI.Text labelPlayerAccountID;

	public global::UnityEngine.UI.Text labelWonGames;

	public global::UnityEngine.UI.Text labelWonCoins;

	public global::UnityEngine.UI.Text labelLeague;

	public global::UnityEngine.UI.Text labelWonTournaments;

	public global::UnityEngine.UI.Text labelTouchToShare;

	public global::RankStatus rankStatus;

	public global::UnityEngine.RectTransform xpBarFill;

	public global::UnityEngine.RectTransform xpBarFrame;

	public global::UnityEngine.UI.Text labelXP;

	public global::UnityEngine.UI.Text labelCoins;

	public global::UnityEngine.UI.Image imageProfilePicture;

	public global::CountryFlags countryFlags;

	public global::UnityEngine.UI.Image imageCountry;

	public global::PlayerAccountProfile currentProfile;

	/// <summary>
	/// Fills every field at once and then starts an avatar download whose result may arrive after
	/// this returns.
	/// </summary>
	public void ShowProfile(global::PlayerAccountProfile profile)
	{
		currentProfile = profile;
		panelLoading.gameObject.SetActive(false);
		panelProfile.gameObject.SetActive(true);
		labelUserName.text = profile.userDisplayName;
		labelPlayerAccountID.text = "ID: " + profile.userPlayerAccountID;
		imageProfilePicture.sprite = profile.userProfilePicture;
		global::RankInfo rankInfo = global::GameEngineSingleton<global::PlayerProfile>.Instance.rankDefinition.GetRankInfo(profile.xp);
		rankStatus.SetRank(rankInfo);
		labelLeague.text = "League: " + rankInfo.league.name;
		// The 4 units subtracted keep the fill inside the frame's border. For example, a 204-wide
		// frame at 50% gives a 100-wide fill.
		xpBarFill.SetSizeWithCurrentAnchors(global::UnityEngine.RectTransform.Axis.Horizontal, (float)((xpBarFrame.rect.width - 4f) * rankInfo.xpRequiredForNextRankPercent));
		labelXP.text = string.Concat(string.Empty, rankInfo.xpRelativeToRank, " / ", rankInfo.xpRequiredForNextRank);
		// Only the local user's coins are shown, and only the local user sees the share hint.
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
		// Builds without touch support always hide the share hint, even for the local user.
		if (!global::GameEngine.buildConfiguration.touchSupported && labelTouchToShare != null)
		{
			labelTouchToShare.gameObject.SetActive(false);
		}
		global::UnityEngine.Sprite flagForCountryCode = countryFlags.GetFlagForCountryCode(profile.userCountryCode);
		// An unknown country code hides the flag rather than showing an empty image.
		if (flagForCountryCode == null)
		{
			imageCountry.gameObject.SetActive(false);
		}
		else
		{
			imageCountry.gameObject.SetActive(true);
			imageCountry.sprite = flagForCountryCode;
		}
		// Shown as wins out of games played. For example, 3 wins and 2 losses read "3 out of 5".
		labelWonGames.text = string.Concat(string.Empty, profile.winsTotal, " out of ", profile.winsTotal + profile.losesTotal);
		labelWonCoins.text = profile.wonCoinsTotal.ToString("N0");
		labelWonTournaments.text = string.Empty + profile.wonTournaments;
		global::GameEnginePlayerAccount<global::PlayerAccount>.GetAvatarFromURL(profile.userAccountInfo.TitleInfo.AvatarUrl, delegate(global::UnityEngine.Sprite result)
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
		if (panelLoading.gameObject.active)
		{
			// Turns the spinner clockwise one full turn per second, independent of frame rate.
			imageSpinner.transform.Rotate(new global::UnityEngine.Vector3(0f, 0f, -360f * global::UnityEngine.Time.deltaTime));
		}
	}

	public void OnShareClicked()
	{
		// Sharing only works for the local profile on touch builds; otherwise the click does
		// nothing.
		if (global::GameEngine.buildConfiguration.touchSupported && currentProfile.isLocalUser)
		{
			global::GameEngineSingleton<global::GameEngineAudio>.Instance.Click(false);
			global::GameEngineSingleton<global::GameEngineSharing>.Instance.ShareText("My " + global::GameEngine.buildConfiguration.appName + " Profile ID", currentProfile.userPlayerAccountID);
		}
	}
}
