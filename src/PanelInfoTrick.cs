using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Info panel of a trick in the shop: its name, points per second and joypad move.
/// </summary>
public class PanelInfoTrick : MonoBehaviour
{
	public Text labelName;
	public Text labelPoints;
	public Image imageJoypad;

	public void Rebuild(TrickDefinition trick)
	{
		labelName.text = trick.itemName.ToUpper();
		labelPoints.text = trick.pointsPerSecond + " POINTS PER SECOND";
		imageJoypad.sprite = trick.joypadIcon;
	}
}
