/// <summary>
/// Server values for one event; rank is copied into the event's lockRank.
/// </summary>
public class PlayerAccountTitleDataEvent
{
	public int prize;

	public int fee;

	public int xpWin;

	public int xpLose;

	public int rank;

	public bool disabled;
}
