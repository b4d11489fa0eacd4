using System;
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

	// Navigation is a struct: it is read, made explicit, changed and written back.
	private void SetNavigation(Func<Navigation, Navigation> change)
	{
		Selectable selectable = GetComponent<Selectable>();
		Navigation navigation = selectable.navigation;
		navigation.mode = Navigation.Mode.Explicit;
		selectable.navigation = change(navigation);
	}
}
