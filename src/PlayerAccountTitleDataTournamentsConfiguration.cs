/// <summary>
/// Holds tournament settings as separate fields: one for the weekly tournament, one for the daily
/// tournament and ten for league tournaments.
/// </summary>
public class PlayerAccountTitleDataTournamentsConfiguration
{
	public PlayerAccountTitleDataTournamentConfiguration WeeklyTournament;

	public PlayerAccountTitleDataTournamentConfiguration DailyTournament;

	/// <summary>
	/// The leagues are separate named fields rather than a collection, so adding a league means
	/// adding a field here.
	/// </summary>
	public PlayerAccountTitleDataTournamentConfiguration LeagueRookie;

	public PlayerAccountTitleDataTournamentConfiguration LeagueTalented;

	public PlayerAccountTitleDataTournamentConfiguration LeagueSkilled;

	public PlayerAccountTitleDataTournamentConfiguration LeagueIntermediate;

	public PlayerAccountTitleDataTournamentConfiguration LeagueSeasoned;

	public PlayerAccountTitleDataTournamentConfiguration LeagueProficient;

	public PlayerAccountTitleDataTournamentConfiguration LeagueExperienced;

	public PlayerAccountTitleDataTournamentConfiguration LeagueAdvanced;

	public PlayerAccountTitleDataTournamentConfiguration LeagueSenior;

	public PlayerAccountTitleDataTournamentConfiguration LeagueExpert;
}
