using UnityEngine;

public class FPSLimiter : MonoBehaviour {

    public static bool deterministic = false;

    // Use this for initialization
    void Start()
    {
        if (!GameEngineSingleton<GameEngineDebug>.Instance.isDebugBuild)
        {
            Destroy(this);
            return;
        }
    }

	/// <summary>
	/// Runs the debug-build check on Awake so the component goes away as early as it can.
	/// </summary>
	void Awake()
	{
		Start ();
	}

    // Update is called once per frame
    void Update()
    {
    }

	public int desiredFPS;
	public string machineName;
}
