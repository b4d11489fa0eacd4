using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Leaderboard row: rank, name, score, country flag and avatar. A click on its button raises
/// onClicked.
/// </summary>
public class LeaderboardEntry : MonoBehaviour
{
	public Text labelRank;
	public Text labelName;
	public Text labelScore;
	public Image imageCountry;
	public Image imageProfile;
	public CountryFlags countryFlags;
	public string country;
	public string avatarURL;

	public event Action onClicked;

	void Awake()
	{
		Button button = GetComponent<Button>();
		if (button != null)
		{
			button.onClick.AddListener(OnClicked);
		}
	}

	public void OnClicked()
	{
		if (onClicked != null)
		{
			onClicked();
		}
	}

	public void UpdateProfile()
	{
		Sprite flag = countryFlags.GetFlagForCountryCode(country);
		imageCountry.gameObject.SetActive(flag != null);
		imageCountry.sprite = flag;

		// A failed download keeps the current avatar.
		GameEnginePlayerAccount<PlayerAccount>.GetAvatarFromURL(avatarURL, (Sprite result) =>
		{
			if (result != null)
			{
				imageProfile.sprite = result;
			}
		});
	}
}
