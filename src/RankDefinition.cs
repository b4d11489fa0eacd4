/*
 * Turns a player's total XP into a rank, the progress toward the next rank and a league. The rank
 * table can be rebuilt from the account's title data, where each entry is the XP needed to leave
 * that rank. ValidateData runs before most reads and guarantees at least two ranks, so ranks[0]
 * and ranks[1] always exist. GetTournamentForLeague maps the player's league name to a tournament
 * configuration.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Rank {
	public int xpRequired;
	/// <summary>
	/// The XP needed to leave this rank, counted from its own xpRequired.
	/// </summary>
	public int relativeXpRequiredForNextRank;
}

[System.Serializable]
public class League {
	public int rankFrom;
	public int rankTo;
	public Sprite sprite;
	public string name;
	public int achievementIndex;
}

public class RankInfo {
	public int rank;
	public int xpRelativeToRank;
	public int xpRequiredForNextRank;
	public double xpRequiredForNextRankPercent;
	public League league;
}

[System.Serializable]
[CreateAssetMenu(fileName = "RankDefinition", menuName = "Zendator/Create Rank Definition", order = 1)]
public class RankDefinition : ScriptableObject {
	public List<League> leagues;
	public List<Rank> ranks;

	public int maxRank {
		get {
			ValidateData();
			// A rank count below two gives 1. The two-entry table from ValidateData also gives 1.
			return Mathf.Max(ranks.Count-1, 1) ;
		}
	}
	public void ValidateData () {
		if (ranks == null) {
			ranks = new List<Rank> ();
		}
		// A list that is too short is replaced by two zero-XP entries, which are the same Rank
		// object added twice. Any xp of at least 0 then maps to rank 1.
		if (ranks.Count < 2) {
			ranks = new List<Rank> ();
			Rank rank = new Rank();
			rank.xpRequired = 0;
			rank.relativeXpRequiredForNextRank = 0;
			ranks.Add (rank);
			ranks.Add (rank);
		}
	}
	public void OnEnable () {
		ValidateData ();
	}

	public void UpdateRankDefinition () {
		// xpRequired is the running sum of the earlier entries. If the title data has no XP array,
		// the existing table is kept. An empty array leaves no ranks, and ValidateData then
		// restores the defaults.
		int[] xpRequiredForRank = GameEngineSingleton<PlayerAccount>.Instance.titleData.XP;
		if (xpRequiredForRank != null) {
			int xp = 0;
			ranks = new List<Rank> ();

			Rank r = null;
			for (int i = 0; i < xpRequiredForRank.Length; i++) {
				r = new Rank ();
				r.xpRequired = xp;
				r.relativeXpRequiredForNextRank = xpRequiredForRank [i];

				xp += xpRequiredForRank [i];
				ranks.Add (r);
			}

			if (r != null) {
				// Overwrites the last rank's relative requirement with a fixed value. GetRankInfo
				// reports 0 for the top rank anyway.
				r.relativeXpRequiredForNextRank = 10000000;
			}
		}
		ValidateData ();
	}


	public int xpToRank (int xp) {

		ValidateData ();
		// Returns the rank just below the first rank whose threshold exceeds xp. XP beyond every
		// threshold falls through to maxRank.
		for (int rank = 1; rank < ranks.Count; rank++) {
			if (xp < ranks[rank].xpRequired) {
				return rank - 1;
			}
		}

		return Mathf.Max(maxRank, 1);
	}

	public int xpRelativeToRank (int xp) {

		ValidateData ();
		int rank = xpToRank (xp);

		return xp - ranks [rank].xpRequired;
	}

	public int xpRequiredForNextRank (int xp) {
		ValidateData ();
		int rank = xpToRank (xp);

		return ranks [rank].relativeXpRequiredForNextRank;
	}

	/// <summary>
	/// Returns the first league whose rankTo is greater than the rank, or the last league when none
	/// is. Example: with rankTo values 5 and 10, rank 4 gives the first league, rank 5 the second
	/// and rank 12 the last. The leagues list must not be empty.
	/// </summary>
	public League GetLeague (int rank) {
		for (int index = 0; index < leagues.Count; index++) {
			if (rank < leagues[index].rankTo) {
				return leagues[index];
			}
		}
		return leagues [leagues.Count - 1];
	}

	public RankInfo GetRankInfo (int xp) {
		ValidateData ();
		RankInfo info = new RankInfo ();
		info.rank = xpToRank (xp);
		// The top rank skips the division and is reported as full progress with nothing more
		// required.
		if (info.rank >= maxRank) {
			info.xpRelativeToRank = xpRelativeToRank (xp);
			info.xpRequiredForNextRank = 0;
			info.xpRequiredForNextRankPercent = 1;
		}
		else {
			info.xpRelativeToRank = xpRelativeToRank (xp);
			info.xpRequiredForNextRank = xpRequiredForNextRank (xp);
			info.xpRequiredForNextRankPercent = (double)info.xpRelativeToRank / (double)info.xpRequiredForNextRank;
		}
		info.league = GetLeague (info.rank);
		return info;
	}

	public PlayerAccountTitleDataTournamentConfiguration GetTournamentForLeague () {
		// Ranks the account's XP with PlayerProfile's rank definition. League names must match
		// these strings exactly; any other name returns null.
		RankInfo rankInfo = GameEngineSingleton<PlayerProfile>.Instance.rankDefinition.GetRankInfo (GameEngineSingleton<PlayerAccount>.Instance.userProfile.xp);

		switch (rankInfo.league.name) {
		case "Rookie":
			return GameEngineSingleton<PlayerAccount>.Instance.titleData.Tournaments.LeagueRookie;
		case "Talented":
			return GameEngineSingleton<PlayerAccount>.Instance.titleData.Tournaments.LeagueTalented;
		case "Skilled":
			return GameEngineSingleton<PlayerAccount>.Instance.titleData.Tournaments.LeagueSkilled;
		case "Intermediate":
			return GameEngineSingleton<PlayerAccount>.Instance.titleData.Tournaments.LeagueIntermediate;
		case "Seasoned":
			return GameEngineSingleton<PlayerAccount>.Instance.titleData.Tournaments.LeagueSeasoned;
		case "Proficient":
			return GameEngineSingleton<PlayerAccount>.Instance.titleData.Tournaments.LeagueProficient;
		case "Experienced":
			return GameEngineSingleton<PlayerAccount>.Instance.titleData.Tournaments.LeagueExperienced;
		case "Advanced":
			return GameEngineSingleton<PlayerAccount>.Instance.titleData.Tournaments.LeagueAdvanced;
		case "Senior":
			return GameEngineSingleton<PlayerAccount>.Instance.titleData.Tournaments.LeagueSenior;
		case "Expert":
			return GameEngineSingleton<PlayerAccount>.Instance.titleData.Tournaments.LeagueExpert;
		}

		return null;
	}
}
