/// <summary>
/// Serializable holder for game configuration, currently carrying a single flag.
/// </summary>
[System.Serializable()]
public class GameConfiguration
{
    public bool dummy = false;
}
