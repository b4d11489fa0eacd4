using UnityEngine;

/// <summary>
/// What this build is and supports; read by GameEngine.buildConfiguration from the
/// "GameEngineBuildConfiguration" resource. gameVersion is parsed by System.Version, so it needs
/// at least two parts ("1.0").
/// </summary>
public class GameEngineBuildConfiguration : ScriptableObject
{
    public string gameVersion;
    public string gameVersionMultiplayerBase;
    public string appName;
    public string appStoreURL;
    public string titleID;
    public string facebookInviteURL;
    public string facebookInvitePreviewURL;

    public bool moreGamesSupported;
    public bool audioSettingSupported;
    public bool isFacebookSDKSupported;
    public bool isWebBrowserSupported;
    public bool touchSupported;
    public bool mouseSupported;
    public bool keyboardSupported;
}
