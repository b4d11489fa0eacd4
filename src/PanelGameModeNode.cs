using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A page of the game-mode carousel in MenuOnlineChallenges: the mode's logo and name.
/// </summary>
public class PanelGameModeNode : MonoBehaviour
{
	public Image imageLogo;
	public Text labelGameModeName;

	private GameModeDefinition gameModeDefinition_;

	public GameModeDefinition gameModeDefinition
	{
		get
		{
			return gameModeDefinition_;
		}
		set
		{
			gameModeDefinition_ = value;
			Refresh();
		}
	}

	public void Refresh()
	{
		// With no logo, the sprite already shown is kept.
		if (gameModeDefinition_.spriteLogo != null)
		{
			imageLogo.sprite = gameModeDefinition_.spriteLogo;
		}
		labelGameModeName.text = gameModeDefinition_.gameModeName;
	}
}
