using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets explicit controller navigation on the Selectable of its GameObject; null clears a
/// direction. A direction never set keeps the automatic neighbour it had.
/// </summary>
public class GameEngineFocusable : MonoBehaviour
{
	public void SetNavigationUp(Selectable next)
	{
		SetNavigation(navigation => { navigation.selectOnUp = next; return navigation; });
	}

	public void SetNavigationDown(Selectable next)
	{
		SetNavigation(navigation => { navigation.selectOnDown = next; return navigation; });
	}

	public void SetNavigationLeft(Selectable next)
	{
		SetNavigation(navigation => { navigation.selectOnLeft = next; return navigation; });
	}

	public void SetNavigationRight(Selectable next)
	{
		SetNavigation(navigation => { navigation.selectOnRight = next; return navigation; });
	}

	// Navigation is a struct: it is read, made explicit, changed and written back. Made explicit,
	// it first takes the automatic neighbours, so the directions not set keep them.
	private void SetNavigation(Func<Navigation, Navigation> change)
	{
		Selectable selectable = GetComponent<Selectable>();
		Navigation navigation = selectable.navigation;
		if (navigation.mode != Navigation.Mode.Explicit)
		{
			navigation.selectOnUp = selectable.FindSelectableOnUp();
			navigation.selectOnDown = selectable.FindSelectableOnDown();
			navigation.selectOnLeft = selectable.FindSelectableOnLeft();
			navigation.selectOnRight = selectable.FindSelectableOnRight();
			navigation.mode = Navigation.Mode.Explicit;
		}
		selectable.navigation = change(navigation);
	}
}
