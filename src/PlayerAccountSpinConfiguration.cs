/// <summary>
/// Holds one spin wheel's state as sent by the server; Pies starts as an empty list rather than
/// null.
/// </summary>
public class PlayerAccountSpinConfiguration
{
	public int Target;

	public bool Premium;

	public bool CanSpin;

	public bool VideoSpinAvailable;

	public System.Collections.Generic.List<PlayerAccountSpinConfigurationPie> Pies;

	public PlayerAccountSpinConfiguration()
	{
		Pies = new System.Collections.Generic.List<PlayerAccountSpinConfigurationPie>();
	}
}
