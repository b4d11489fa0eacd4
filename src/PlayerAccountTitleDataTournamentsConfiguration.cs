/// <summary>
/// One entry per tournament and league tier, matched by field name to the title data JSON; a tier
/// missing from the JSON stays null.
/// </summary>
public class PlayerAccountTitleDataTournamentsConfiguration
{
	public global::PlayerAccountTitleDataTournamentConfiguration WeeklyTournament;

	public global::PlayerAccountTitleDataTournamentConfiguration DailyTournament;

	public global::PlayerAccountTitleDataTournamentConfiguration LeagueRookie;

	public global::PlayerAccountTitleDataTournamentConfiguration LeagueTalented;

	public global::PlayerAccountTitleDataTournamentConfiguration LeagueSkilled;

	public global::PlayerAccountTitleDataTournamentConfiguration LeagueIntermediate;

	public global::PlayerAccountTitleDataTournamentConfiguration LeagueSeasoned;

	public global::PlayerAccountTitleDataTournamentConfiguration LeagueProficient;

	public global::PlayerAccountTitleDataTournamentConfiguration LeagueExperienced;

	public global::PlayerAccountTitleDataTournamentConfiguration LeagueAdvanced;

	public global::PlayerAccountTitleDataTournamentConfiguration LeagueSenior;

	public global::PlayerAccountTitleDataTournamentConfiguration LeagueExpert;
}
