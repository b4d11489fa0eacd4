/// <summary>
/// Server values for one level; rank is copied into lockRankFreeRide.
/// </summary>
public class PlayerAccountTitleDataLevel
{
	public int rank;

	public bool disabled;

	public int fee;
}
