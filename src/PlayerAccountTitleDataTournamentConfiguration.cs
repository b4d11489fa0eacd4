/// <summary>
/// One tournament's array of ranks and the name of the statistic it uses.
/// </summary>
public class PlayerAccountTitleDataTournamentConfiguration
{
	public int[] Ranks;

	public string StatisticName;
}
