/*
 * Holds an int or bool setting whose value can be replaced by an entry in the downloaded patch
 * plist, falling back to a serialized default. The first read of value loads the default,
 * registers OnPatchDownloaded on the static GameEnginePatch.patchDownloadedDelegate and looks up
 * patchString at once. Each later patch download repeats that lookup.
 */
using UnityEngine;

[System.Serializable]
public class GameEngineSerializablePatchableInt
{
	public int defaultValue;
	public string patchString;
	private int _value;
	[System.NonSerialized]
	public bool initialized = false;
	
	public void OnPatchDownloaded()
	{
		// With no plist loaded this returns before touching _value, so the last value, default or
		// patched, stays in place.
		if(GameEngineSingleton<GameEnginePatch>.Instance.plist == null) return;

		// Reset to the default before the lookup so that a key missing from a newer patch falls
		// back to defaultValue instead of keeping an older patched value.
		_value = defaultValue;
		object patchValue = GameEngineSingleton<GameEnginePatch>.Instance.plist.GetValueForPath(patchString);
		if(patchValue!=null)
		{
			// Convert.ToInt32 throws if the plist entry cannot be converted, for example a string
			// such as "abc".
			_value = System.Convert.ToInt32(patchValue);
		}
	}

	public int value{
		get {
			// Subscribes on first read only; until a plist exists the getter returns defaultValue.
			if(!initialized)
			{
				initialized = true;
				_value = defaultValue;
				// The delegate keeps a reference to this instance for as long as the subscription
				// lasts.
				GameEnginePatch.patchDownloadedDelegate += new GameEnginePatch.PatchDownloadedDelegate(OnPatchDownloaded);
				OnPatchDownloaded();
			}
			return _value;
		}
	}
}

/// <summary>
/// Same as the int variant, parsed with Convert.ToBoolean; before any plist is loaded the value
/// reads defaultValue.
/// </summary>
[System.Serializable]
public class GameEngineSerializablePatchableBool
{
	public bool defaultValue;
	public string patchString;
	private bool _value;
	[System.NonSerialized]
	public bool initialized = false;

	public void OnPatchDownloaded()
	{
		if(GameEngineSingleton<GameEnginePatch>.Instance.plist == null) return;

		_value = defaultValue;
		object patchValue = GameEngineSingleton<GameEnginePatch>.Instance.plist.GetValueForPath(patchString);
		if(patchValue!=null)
		{
			// Convert.ToBoolean accepts "True"/"false" strings, and nonzero numbers become true.
			_value = System.Convert.ToBoolean(patchValue);
		}
	}
	
	public bool value{
		get {
			if(!initialized)
			{
				initialized = true;
				_value = defaultValue;
				GameEnginePatch.patchDownloadedDelegate += new GameEnginePatch.PatchDownloadedDelegate(OnPatchDownloaded);
				OnPatchDownloaded();
			}
			return _value;
		}
	}
}
