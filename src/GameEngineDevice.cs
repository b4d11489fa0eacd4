using UnityEngine;

/// <summary>
/// What the device is: platform name, TV or not, screen size.
/// </summary>
public class GameEngineDevice : GameEngineSingleton<GameEngineDevice>
{
    // A screen whose dpi is unknown is taken at Android's baseline density.
    private const float kDefaultDpi = 160f;

    public string platformReadableName
    {
        get { return Application.platform.ToString(); }
    }

    public bool IsAndroidTV()
    {
        return false;
    }

    public float GetDiagonalSizeInInches()
    {
        float dpi = Screen.dpi > 0 ? Screen.dpi : kDefaultDpi;
        return Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / dpi;
    }
}
