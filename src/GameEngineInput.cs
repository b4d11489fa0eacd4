using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// GameEngineInput
///
/// Tracks and assign Touch, Keyboard or Controllers inputs
///
/// How to use:
/// - Input Managers are automatically instantiated when used hence you don't need to put them in the scene manually
/// - Access inputs from the dedicated singleton GameEngineSingleton<GameEngineInput>.Instance by calling :
///	   - GetButton
///	   - GetButtonDown
///	   - GetButtonUp
///
/// Configuration:
/// - Supports is compiled against Rewired and using Rewired to actually manage inputs
/// - In Rewired, configures you controllers by assigning actions to buttons
/// - Add actions if needed hence create custom actions by click on the + button
/// - Configure your controller settings according to your controller layouts class and document your settings in the dedicated class file
/// - For UI menu use supports joysticks, make sure the calibration is done properly on your controllers, else you might face drift while on a menu
/// - Use GameEngineInput.onControllerConnected and GameEngineInput.onControllerDisconnected to configure layout automatically per context
///

[Prefab]
public class GameEngineInput : GameEngineSingleton<GameEngineInput>
{
    // Set it to true to force disable controllers for testing or platform releasing purpose
    public bool forceDisabledRewiredControllers = false;
    private bool rewiredInitialized = false;

    // Delegate events to handle controllers behaviors
    public static Action onControllerConnected = null;
    public static Action onControllerDisconnected = null;
    public static Action onControllerConfigure = null;

    // Rewired player for the current device
    private Rewired.Player[] players;
    private int playersCount;

    // State
    private GameObject lastSelectedGameObject = null;
    public GameObject justSelectedGameObject = null;

    public bool forceKeyboardMapEnabledInEditor = false;
    public bool forceMouseMapEnabledInEditor = false;

    // ----------
	public void OnSceneWasLoaded(Scene scene, LoadSceneMode mode)
    {
        for (int i = 0; i < playersCount; i++)
            players[i] = null;
        rewiredInitialized = false;

        Debug.Log("GameEngineInput: Scene reload, reinitialize input");
    }

    private bool RewiredIsReady()
    {
        if (forceDisabledRewiredControllers)
        {
            return false;
        }

        if (!Rewired.ReInput.isReady)
            return false;

        if (!rewiredInitialized)
        {
            playersCount = Rewired.ReInput.players.playerCount;
            players = new Rewired.Player[playersCount];

            // A scene load initializes again; the handlers stay subscribed once.
            Rewired.ReInput.ControllerConnectedEvent -= OnControllerConnected;
            Rewired.ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
            Rewired.ReInput.ControllerConnectedEvent += OnControllerConnected;
            Rewired.ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;

            rewiredInitialized = true;
            InitializeAllPlayers();
            OnControllerConfigure();
        }
        return true;
    }

    // ----------
    private void InitializePlayer(int playerId)
    {
        if (null == players[playerId])
            players[playerId] = Rewired.ReInput.players.GetPlayer(playerId);

        if (null != players[playerId])
        {
            if (!GameEngine.buildConfiguration.mouseSupported)
                players[playerId].controllers.maps.SetAllMapsEnabled(false, Rewired.ControllerType.Mouse);
            if (!GameEngine.buildConfiguration.keyboardSupported)
                players[playerId].controllers.maps.SetAllMapsEnabled(false, Rewired.ControllerType.Keyboard);
        }
    }
    // ----------
    private void InitializeAllPlayers()
    {
        for (int i = 0; i < Rewired.ReInput.players.playerCount; i++)
        {
            InitializePlayer(i);
        }
    }

    // ----------
    private void OnControllerConnected(Rewired.ControllerStatusChangedEventArgs args)
    {
        Debug.Log("GameEngineInput: Controller connected");
        InitializeAllPlayers();
        if (null != onControllerConnected)
            onControllerConnected();
    }
    // ----------
    private void OnControllerDisconnected(Rewired.ControllerStatusChangedEventArgs args)
    {
        Debug.Log("GameEngineInput: Controller disconnected");
        InitializeAllPlayers();
        if (null != onControllerDisconnected)
            onControllerDisconnected();
    }
    // ----------
    private void OnControllerConfigure()
    {
        if (null != onControllerConfigure)
            onControllerConfigure();
    }

    // ----------
	public void Awake()
	{
        SceneManager.sceneLoaded += OnSceneWasLoaded;

        RewiredIsReady();
	}

    // --------------------------------------------------
	public bool IsReady()
	{
        return RewiredIsReady();
	}

    // --------------------------------------------------
    public GameObject selectedGameObject
    {
        get
        {
            if (null != EventSystem.current)
                return EventSystem.current.currentSelectedGameObject;
            else
                // No event system, no touch surface
                return null;
        }

        set
        {
            Select(value);
        }
    }

    // --------------------------------------------------
    public void Select(GameObject gameObject, bool nextFrame = false)
    {
        if (nextFrame)
            StartCoroutine(DoSelect(gameObject));
        else
            SelectObject_(gameObject);
    }

    // --------------------------------------------------
    private void SelectObject_(GameObject gameObject)
    {
        // Bug with EventSystem.current.SetSelectedGameObject(gameObject) sometimes not selecting
        // value hence make it crash: fake a null selection before
        EventSystem.current.SetSelectedGameObject(null);

        EventSystem.current.SetSelectedGameObject(gameObject);
    }

    // --------------------------------------------------
    public void SelectObject(params GameObject[] objects)
    {
        for (int i = 0; i < objects.Length; i++)
        {
            if (null == objects[i])
                continue;

            if (!objects[i].activeInHierarchy)
                continue;

            if (null != objects[i].GetComponent<Button>())
            {
                if (!objects[i].GetComponent<Button>().interactable)
                    continue;
            }

            SelectObject_(objects[i]);
            break;
        }
    }

    // --------------------------------------------------
    public bool IsObjectSelected(GameObject gameObject, bool includeChildren = false)
    {
        // When we need to know if a given object should show a highlighted state

        // Ignore null selected objects
        if (null == EventSystem.current.currentSelectedGameObject)
        {
            return false;
        }

        if (!includeChildren)
        {
            if (EventSystem.current.currentSelectedGameObject == gameObject)
                return true;
        }
        else
        {
            // We want this object or any parents
            if (EventSystem.current.currentSelectedGameObject == gameObject ||
                EventSystem.current.currentSelectedGameObject.transform.IsChildOf(gameObject.transform))
                return true;
        }

        return false;
    }

    // --------------------------------------------------
    private System.Collections.IEnumerator DoSelect(GameObject gameObject)
    {
        yield return null;
        EventSystem.current.SetSelectedGameObject(null);
        EventSystem.current.SetSelectedGameObject(gameObject);
        yield return null;
    }

    // --------------------------------------------------
    public void SendNavigationEvents(bool send)
    {
        EventSystem.current.sendNavigationEvents = send;
    }

	// --------------------------------------------------
	public bool IsControllerConnected()
	{
        if (!RewiredIsReady())
        {
            return false;
        }
        if (null == Rewired.ReInput.controllers ||
            0 == Rewired.ReInput.controllers.joystickCount)
            return false;

        return true;
	}

	// --------------------------------------------------
	public int ConnectedControllersCount()
	{
        if (!IsControllerConnected())
            return 0;
        return Rewired.ReInput.controllers.joystickCount;
	}
    
	// --------------------------------------------------
	public int PlayersCount()
	{
        return playersCount;
	}

	// --------------------------------------------------
	public bool PlayerHasControllerAssigned(int playerIndex)
    {
        if (!RewiredIsReady())
        {
            return false;
        }
        if (playerIndex >= playersCount)
            return false;
        return players[playerIndex].controllers.joystickCount > 0;
    }

	// --------------------------------------------------
	public bool IsKeyboardConnected()
	{
        return false;
	}

	// --------------------------------------------------
	public string GetControllerName()
	{
        if (!IsControllerConnected())
        {
            return null;
        }

        string[] joystickNames = Rewired.ReInput.controllers.GetJoystickNames();

		if (null == joystickNames)
			return null;
		if (0 == joystickNames.Length)
			return null;

		return joystickNames[0];
	}

    // --------------------------------------------------
	public void Update()
	{
        if (selectedGameObject != justSelectedGameObject)
        {
            if (selectedGameObject != lastSelectedGameObject)
            {
                justSelectedGameObject = selectedGameObject;
            }
        }
        else
        {
            justSelectedGameObject = null;
        }
        lastSelectedGameObject = selectedGameObject;

		IsControllerConnected();
	}

	// --------------------------------------------------
	public bool GetMouseButton(int button)
	{
		return Input.GetMouseButton(button);
	}
	// --------------------------------------------------
	public bool GetMouseButtonUp(int button)
	{
		return Input.GetMouseButtonUp(button);
	}
	// --------------------------------------------------
	public bool GetMouseButtonDown(int button)
	{
		return Input.GetMouseButtonDown(button);
	}

	// --------------------------------------------------
    public Touch[]	touches
    {
    	get
    	{
    		return Input.touches;
    	}
    }
	// --------------------------------------------------
    public Vector2	mousePosition
    {
        get 
        {
        	return Input.mousePosition;
        }
    }

	// --------------------------------------------------
    public int		touchCount
    {
        get 
        {
            return Input.touchCount;
        }
    }
    
	// --------------------------------------------------
    public bool	hasTouch
    {
        get
        {
            bool isSupported = GameEngine.buildConfiguration.touchSupported;

            if (GameEngineSingleton<GameEngineDevice>.Instance.IsAndroidTV())
            {
                return false;
            }

#if UNITY_EDITOR
            if (GameEngine.buildConfiguration.touchSupported && forceMouseMapEnabledInEditor)
                isSupported = false;
#endif

            return isSupported;
        }
    }

	// --------------------------------------------------
    public bool	hasMouse
    {
        get
        {
            bool isSupported = GameEngine.buildConfiguration.mouseSupported;

#if UNITY_EDITOR
            if (GameEngine.buildConfiguration.mouseSupported && !forceMouseMapEnabledInEditor)
                isSupported = false;
#endif

            return isSupported;
        }
    }

	// --------------------------------------------------
    public bool	hasKeyboard
    {
        get
        {
            bool isSupported = GameEngine.buildConfiguration.keyboardSupported;

#if UNITY_EDITOR
            if (!forceKeyboardMapEnabledInEditor)
                if (GameEngine.buildConfiguration.keyboardSupported)
                    isSupported = false;
#endif

            return isSupported;
        }
    }
	
	// --------------------------------------------------
	public float GetAxis(string axis, int playerId = 0)
	{
        if (!RewiredIsReady())
        {
            return 0;
        }
        if (playerId >= 0 && playerId < playersCount)
        {
            return players[playerId].GetAxis(axis);
        }
        return 0.0f;
	}

    // --------------------------------------------------
    public bool IsAnyButtonDown(int playerId = 0)
    {
        bool value = false;

        if (!RewiredIsReady())
        {
            return false;
        }
        if (playerId == -1)
        {
            for (int i = 0; i < playersCount; i++)
            {
                value |= players[i].GetAnyButtonDown();
            }
        }
        else
        {
            value = players[playerId].GetAnyButtonDown();
        }
        return value;
    }

	// --------------------------------------------------
	public bool GetButton(string button, int playerId = 0)
	{
        if (!RewiredIsReady())
        {
            return false;
        }

        bool value = false;

        if (playerId == -1)
        {
            for (int i = 0; i < playersCount; i++)
            {
                value |= players[i].GetButton(button);
            }
        }
        else
        {
            value = players[playerId].GetButton(button);
        }
        return value;
	}
	// --------------------------------------------------
	public bool GetButtonUp(string button, int playerId = 0)
	{
        if (!RewiredIsReady())
        {
            return false;
        }

        bool value = false;

        if (playerId == -1)
        {
            for (int i = 0; i < playersCount; i++)
            {
                value |= players[i].GetButtonUp(button);
            }
        }
        else
        {
            value = players[playerId].GetButtonUp(button);
        }
        return value;
	}
	// --------------------------------------------------
	public bool GetButtonDown(string button, int playerId = 0)
	{
        if (!RewiredIsReady())
        {
            return false;
        }

		bool result = false;

        if (playerId == -1)
        {
            for (int i = 0; i < playersCount; i++)
            {
                result |= players[i].GetButtonDown(button);
            }
        }
        else
        {
            result = players[playerId].GetButtonDown(button);
        }

		return result;
	}
	// --------------------------------------------------
	public bool GetButtonDown(Defs.GameEngineInputActionID actionID, int playerId = 0)
	{
        if (!RewiredIsReady())
        {
            return false;
        }

		bool result = false;

		if (playerId == -1)
		{
			for (int i = 0; i < playersCount; i++)
			{
				result |= players[i].GetButtonDown((int) actionID);
			}
		}
		else
		{
			result = players[playerId].GetButtonDown((int) actionID);
		}

		return result;
	}

	// --------------------------------------------------
	public bool GetNegativeButton(string button, int playerId = 0)
	{
        if (!RewiredIsReady())
        {
            return false;
        }

        bool value = false;

        if (playerId == -1)
        {
            for (int i = 0; i < playersCount; i++)
            {
                value |= players[i].GetNegativeButton(button);
            }
        }
        else
        {
            value = players[playerId].GetNegativeButton(button);
        }
        return value;
	}

	// --------------------------------------------------
	public bool GetNegativeButtonUp(string button, int playerId = 0)
	{
        if (!RewiredIsReady())
        {
            return false;
        }

        bool value = false;

        if (playerId == -1)
        {
            for (int i = 0; i < playersCount; i++)
            {
                value |= players[i].GetNegativeButtonUp(button);
            }
        }
        else
        {
            value = players[playerId].GetNegativeButtonUp(button);
        }
        return value;
	}

	// --------------------------------------------------
	public bool GetNegativeButtonDown(string button, int playerId = 0)
	{
        if (!RewiredIsReady())
        {
            return false;
        }

        bool value = false;

        if (playerId == -1)
        {
            for (int i = 0; i < playersCount; i++)
            {
                value |= players[i].GetNegativeButtonDown(button);
            }
        }
        else
        {
            value = players[playerId].GetNegativeButtonDown(button);
        }
        return value;
	}

	// --------------------------------------------------
    public void EnableLayoutForJoystick(int categoryId, int layoutId, bool enable, int playerId = 0)
    {
        if (!RewiredIsReady())
        {
            return;
        }

        players[playerId].controllers.maps.SetMapsEnabled(enable, Rewired.ControllerType.Joystick, categoryId, layoutId);
    }
}
