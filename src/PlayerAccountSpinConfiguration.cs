public class PlayerAccountSpinConfiguration
{
	public int Target;

	public bool Premium;

	public bool CanSpin;

	public bool VideoSpinAvailable;

	/// <summary>
	/// Never null after construction, though the JSON may replace it.
	/// </summary>
	public global::System.Collections.Generic.List<global::PlayerAccountSpinConfigurationPie> Pies;

	public PlayerAccountSpinConfiguration()
	{
		Pies = new global::System.Collections.Generic.List<global::PlayerAccountSpinConfigurationPie>();
	}
}
