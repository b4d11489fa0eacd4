using System.Collections.Generic;

/// <summary>
/// The title data the account layer reads itself, filled from the backend's title data.
/// </summary>
public class GameEnginePlayerAccountTitleData
{
    public class NetworkConfiguration
    {
        public bool ShowPlayerCount;
    }

    public List<string> Stores = new List<string>();
    public NetworkConfiguration Network = new NetworkConfiguration();

    public virtual void OnTitleDataReceived()
    {
    }
}
