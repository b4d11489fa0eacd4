using UnityEngine;

/// <summary>
/// The menus' backdrop: the main-menu picture, or the blurred one behind the other menus.
/// </summary>
public class Background : MonoBehaviour
{
	public RectTransform backgroundMain;
	public RectTransform background;

	public void ShowNormal()
	{
		backgroundMain.gameObject.SetActive(true);
		background.gameObject.SetActive(false);
	}

	public void ShowBlurred()
	{
		backgroundMain.gameObject.SetActive(false);
		background.gameObject.SetActive(true);
	}
}
