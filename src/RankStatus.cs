using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A player's rank number with the sprite of its league; SetRank() with no rank shows it unknown.
/// </summary>
public class RankStatus : MonoBehaviour
{
	public Text labelRank;
	public Image imageLeague;

	public void SetRank()
	{
		labelRank.text = "?";
		imageLeague.gameObject.SetActive(false);
	}

	public void SetRank(int rank)
	{
		SetRank(rank, GameEngineSingleton<PlayerProfile>.Instance.rankDefinition.GetLeague(rank));
	}

	public void SetRank(RankInfo rankInfo)
	{
		SetRank(rankInfo.rank, rankInfo.league);
	}

	private void SetRank(int rank, League league)
	{
		labelRank.text = rank.ToString();
		imageLeague.gameObject.SetActive(league != null);
		if (league != null)
		{
			imageLeague.sprite = league.sprite;
		}
	}
}
