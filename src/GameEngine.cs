using System;
using UnityEngine;

/// <summary>
/// The engine's global state: the build configuration, where in the game the player is
/// (location: matched by notifications), screen changes, store links.
/// </summary>
public class GameEngine : GameEngineSingleton<GameEngine>
{
    private static GameEngineBuildConfiguration buildConfiguration_;

    public static GameEngineBuildConfiguration buildConfiguration
    {
        get
        {
            if (buildConfiguration_ == null)
                buildConfiguration_ = (GameEngineBuildConfiguration) Resources.Load("GameEngineBuildConfiguration", typeof(GameEngineBuildConfiguration));
            return buildConfiguration_;
        }
    }

    // Raised when the screen size (and with it the orientation) changes.
    public static event Action screenPropertiesChanged;

    public string location = "Menu";

    private int screenWidth;
    private int screenHeight;

    void Awake()
    {
        screenWidth = Screen.width;
        screenHeight = Screen.height;
    }

    void Update()
    {
        if (Screen.width == screenWidth && Screen.height == screenHeight)
            return;

        screenWidth = Screen.width;
        screenHeight = Screen.height;
        if (screenPropertiesChanged != null)
            screenPropertiesChanged();
    }

    // There is no affiliate programme here, so a link stays as it is.
    public string MakeAffiliateLink(string url)
    {
        return url;
    }

    // Sends the player to the store page of the app to rate it.
    public void AskToRateApp(bool force)
    {
        Application.OpenURL(MakeAffiliateLink(buildConfiguration.appStoreURL));
    }
}
