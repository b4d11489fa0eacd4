public class PlayerAccountSpinConfigurations
{
	public global::PlayerAccountSpinConfiguration Free;

	public global::PlayerAccountSpinConfiguration Premium;

	/// <summary>
	/// Both wheels always exist, and only the Premium one is flagged premium.
	/// </summary>
	public PlayerAccountSpinConfigurations()
	{
		Free = new global::PlayerAccountSpinConfiguration();
		Premium = new global::PlayerAccountSpinConfiguration();
		Premium.Premium = true;
	}
}
