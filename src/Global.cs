using UnityEngine;

/// <summary>
/// The level's hub, on the scene object named "Global" (PlayerSkater and Skateboard look for that
/// name): the game, its synchronizer, the HUD and the menu manager, and the pause and ready state.
/// </summary>
public class Global : MonoBehaviour
{
    private static Global instance;

    /// <summary>
    /// The level's Global; found on first use, so it is there for Game.Awake whatever the order
    /// the scene's objects wake in.
    /// </summary>
    public static Global global
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<Global>();
            return instance;
        }
    }

    public Game game;
    public GameSynchronizer gameSynchronizer;
    public HUD hud;
    public MenuManager menuManager;

    /// <summary>
    /// Set when the prepare menu closes; the run starts only then.
    /// </summary>
    [HideInInspector]
    public bool playersReady;

    [HideInInspector]
    public bool isPaused;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Stops the game's clock (Game.IsPause reads the time scale); a match goes on for the
    /// opponent, so its clock keeps running (MenuPause's restart notes a pause "may" stop time).
    /// </summary>
    public void Pause()
    {
        isPaused = true;
        if (!GameEngineSingleton<NetworkManager>.Instance.IsMultiPlayer(false))
            Time.timeScale = 0f;
    }

    public void Resume()
    {
        isPaused = false;
        Time.timeScale = 1f;
    }
}
