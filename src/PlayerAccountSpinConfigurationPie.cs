/// <summary>
/// One wheel segment, pairing a type string with an integer value.
/// </summary>
public class PlayerAccountSpinConfigurationPie
{
	public string Type;

	public int Value;
}
