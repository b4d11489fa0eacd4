using System.Security.Cryptography;
using UnityEngine;

public class MenuManager : GameEngineMenuManager 
{
	public override void Awake()
	{
		base.Awake();
	}
		
	/// <summary>
	/// Plays the button click sound.
	/// </summary>
	/// <param name="clip">Clip.</param>
	public void PlayButtonClickSound(AudioClip clip)
	{
		// A null clip falls back to the manager's default click sound.
		if(clip == null)
		{
			clip = this.ButtonClickSound;
		}
		GameEngineAudio.Instance.PlayOneShot(clip);
	}
}
