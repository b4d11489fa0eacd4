/*
 * Fills one player's row in a match result or preview panel: name, rank badge, profile picture,
 * optional score and country flag. Every overload ends in the five-argument string version. The
 * bool overload reads the finished match from PlayerProfile's multiplayerResult and adds a status
 * suffix to the score.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerMatchPreviewNode : MonoBehaviour {

	public Text labelName;
	public Image imagePreview;
	public Text labelWinner;
	public RankStatus rankStatus;
	public Text labelCoins;
	public Text labelScore;
	public RectTransform panelScore;
	public Image imageCountry;

	/// <summary>
	/// Hides the winner label and the score panel, so the score panel appears only after a Set call
	/// with non-null score text.
	/// </summary>
	public void Awake() {
		labelWinner.gameObject.SetActive(false);
		panelScore.gameObject.SetActive(false);
	}

	public void Set(string name, int rank, Sprite profileImage, string countryCode) {
		Set(name, rank, profileImage, countryCode, null);
	}

	public void Set(string name, int rank, Sprite profileImage, string countryCode, int score) {
		Set(name, rank, profileImage, countryCode, ""+score);
	}

	/// <summary>
	/// A null scoreText leaves the score panel in whatever state it already had, which is hidden
	/// after Awake unless an earlier call showed it.
	/// </summary>
	public void Set(string name, int rank, Sprite profileImage, string countryCode, string scoreText) {
		labelName.text = name;
		rankStatus.SetRank(rank);
		imagePreview.sprite = profileImage;
		if (scoreText != null) {
			panelScore.gameObject.SetActive(true);
			labelScore.text = scoreText;
		}

		// The flag comes from PlayerProfile's countryFlags. A null result hides the flag image
		// instead of leaving an old sprite visible.
		Sprite countryFlag = GameEngineSingleton<PlayerProfile>.Instance.countryFlags.GetFlagForCountryCode(countryCode);

		if (countryFlag == null) {
			imageCountry.gameObject.SetActive(false);
		}
		else {
			imageCountry.gameObject.SetActive(true);
			imageCountry.sprite = countryFlag;
		}

	}

	/// <summary>
	/// PlayerProfile.multiplayerResult starts out null, so it must be assigned before this is
	/// called. Example: a local score of 120 after a disconnect shows "120 (disconnect)".
	/// </summary>
	public void Set(bool opponent, bool showGiveUps = true) {
		MultiplayerResult multiplayerResult = GameEngineSingleton<PlayerProfile>.Instance.multiplayerResult;
		if (opponent) {
			string opponentScoreText = multiplayerResult.opponentScore.ToString();
			if (showGiveUps) {
				if (multiplayerResult.reason == MultiplayerResult.Reason.GiveUpOpponent) {
					opponentScoreText += " (retired)";
				}
			}
			Set(multiplayerResult.opponentName, multiplayerResult.opponentRank, multiplayerResult.opponentProfileImage, multiplayerResult.opponentCountry, opponentScoreText);
		}
		else {
			string scoreText = multiplayerResult.score.ToString();
			if (showGiveUps) {
				// The disconnect check comes first, so a local player who both gave up and
				// disconnected is shown as disconnected. The opponent branch has no disconnect
				// check.
				if (GameEngineSingleton<NetworkManager>.Instance.disconnectedInGame) {
					scoreText += " (disconnect)";
				}
				else if (multiplayerResult.reason == MultiplayerResult.Reason.GiveUpLocal) {
					scoreText += " (retired)";
				}
			}
			Set(multiplayerResult.name, multiplayerResult.rank, multiplayerResult.profileImage, multiplayerResult.country, scoreText);
		}


	}

}
