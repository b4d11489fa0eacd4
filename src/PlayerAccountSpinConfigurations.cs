/// <summary>
/// Holds the free and premium wheels; the constructor creates both with spinning off and marks only
/// the second as Premium.
/// </summary>
public class PlayerAccountSpinConfigurations
{
	public PlayerAccountSpinConfiguration Free;

	public PlayerAccountSpinConfiguration Premium;

	public PlayerAccountSpinConfigurations()
	{
		Free = new PlayerAccountSpinConfiguration();
		Premium = new PlayerAccountSpinConfiguration();
		Premium.Premium = true;
	}
}
