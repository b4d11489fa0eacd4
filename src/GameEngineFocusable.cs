using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets explicit controller navigation on the Selectable of its GameObject; null clears a
/// direction.
/// </summary>
public class GameEngineFocusable : MonoBehaviour
{
	public void SetNavigationUp(Selectable next)
	{
		Selectable selectable = GetComponent<Selectable>();
		Navigation navigation = selectable.navigation;
		navigation.mode = Navigation.Mode.Explicit;
		navigation.selectOnUp = next;
		selectable.navigation = navigation;
	}

	public void SetNavigationDown(Selectable next)
	{
		Selectable selectable = GetComponent<Selectable>();
		Navigation navigation = selectable.navigation;
		navigation.mode = Navigation.Mode.Explicit;
		navigation.selectOnDown = next;
		selectable.navigation = navigation;
	}

	public void SetNavigationLeft(Selectable next)
	{
		Selectable selectable = GetComponent<Selectable>();
		Navigation navigation = selectable.navigation;
		navigation.mode = Navigation.Mode.Explicit;
		navigation.selectOnLeft = next;
		selectable.navigation = navigation;
	}

	public void SetNavigationRight(Selectable next)
	{
		Selectable selectable = GetComponent<Selectable>();
		Navigation navigation = selectable.navigation;
		navigation.mode = Navigation.Mode.Explicit;
		navigation.selectOnRight = next;
		selectable.navigation = navigation;
	}
}
