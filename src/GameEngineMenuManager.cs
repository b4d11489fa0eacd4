using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Keeps the stack of open menus. ShowMenu replaces the stack, PushMenu opens a menu on top of the
/// one below (which stays open), PopMenu closes the top one.
///
/// Timing: closing runs at once, and so does the new menu's OnMenuOpening; OnMenuOpen and
/// OnMenuOpened run on the next frame. So a caller can hand a value to a menu right after
/// ShowMenu and the menu reads it from OnMenuOpen on, after its OnMenuOpening has cleared the old
/// one. A ShowMenu from inside an OnMenuOpening stops that menu's opening: it never gets the
/// later open steps, nor the close steps of a menu that never opened.
/// </summary>
public class GameEngineMenuManager : MonoBehaviour
{
	public AudioClip ButtonClickSound;

	// The menu shown on start; none in a level, where gameplay runs with no menu up.
	public GameEngineMenu initialMenu;

	private static GameEngineMenuManager global;

	private readonly List<GameEngineMenu> stack = new List<GameEngineMenu>();

	// The menus shown before the current one, the last shown last, for BackMenu.
	private readonly List<GameEngineMenu> history = new List<GameEngineMenu>();

	// The menu the last ShowMenu opened (none after ShowMenu()): a menu above it is a pushed one.
	private GameEngineMenu shownMenu;

	public static GameEngineMenuManager globalMenuManager()
	{
		return global;
	}

	/// <summary>
	/// The top of the stack, or null when no menu is up.
	/// </summary>
	public GameEngineMenu CurrentMenu
	{
		get { return stack.Count > 0 ? stack[stack.Count - 1] : null; }
	}

	public virtual void Awake()
	{
		global = this;
	}

	void Start()
	{
		if (initialMenu != null && CurrentMenu == null)
		{
			ShowMenu(initialMenu);
		}
	}

	void OnDestroy()
	{
		if (global == this)
		{
			global = null;
		}
	}

	void Update()
	{
		// The back key acts as the top menu's back button, and does nothing while the menu hides
		// its Back (buttonBack); a menu without one is left through BackMenu.
		GameEngineMenu menu = CurrentMenu;
		if (menu == null || !menu.IsInteractable())
		{
			return;
		}
		KeepSelection(menu);
		if (!Input.GetKeyDown(KeyCode.Escape) && !GameEngineInput.Instance.GetButtonDown("UICancel"))
		{
			return;
		}
		FieldInfo buttonBackField = menu.GetType().GetField("buttonBack");
		Button back = buttonBackField == null ? null : buttonBackField.GetValue(menu) as Button;
		if (back != null && !back.gameObject.activeInHierarchy)
		{
			return;
		}
		MethodInfo onBack = menu.GetType().GetMethod("OnBackClicked", Type.EmptyTypes);
		if (onBack != null)
		{
			onBack.Invoke(menu, null);
		}
		else
		{
			BackMenu();
		}
	}

	/// <summary>
	/// Closes every menu: back to gameplay.
	/// </summary>
	public void ShowMenu()
	{
		RememberPrevious(null);
		shownMenu = null;
		CloseAll();
	}

	public void ShowMenu(GameEngineMenu menu)
	{
		ShowMenu(menu, null, null, null, null);
	}

	// There is no transition to skip, so an immediate show is a plain show.
	public void ShowMenu(GameEngineMenu menu, bool immediate)
	{
		ShowMenu(menu, null, null, null, null);
	}

	/// <summary>
	/// Replaces the stack with the menu. onOpen runs after its OnMenuOpen, onOpened after its
	/// OnMenuOpened, onClose after its OnMenuClose and onClosed after its OnMenuClosed.
	/// </summary>
	public void ShowMenu(GameEngineMenu menu, Action onOpen, Action onOpened, Action onClose, Action onClosed)
	{
		RememberPrevious(menu);
		shownMenu = menu;
		CloseAll();
		Open(menu, onOpen, onOpened, onClose, onClosed);
	}

	/// <summary>
	/// Opens the menu on top; the menu below stays open but takes no input until it is on top
	/// again.
	/// </summary>
	public void PushMenu(GameEngineMenu menu, Action onOpen = null, Action onOpened = null, Action onClose = null, Action onClosed = null)
	{
		// A menu already on the stack is not opened a second time.
		if (stack.Contains(menu))
		{
			return;
		}
		if (CurrentMenu != null)
		{
			CurrentMenu.canvasGroup.interactable = false;
		}
		Open(menu, onOpen, onOpened, onClose, onClosed);
	}

	/// <summary>
	/// Closes the top menu. The menu below is CurrentMenu at once; it hears OnMenuPopped on the next
	/// frame, so what the caller does after the pop (open another menu, mark the popup's
	/// notification) is done before the menu below acts on it. A menu pushed over it meanwhile (a
	/// popup's action opening the login screen) holds the call until that one is popped; a menu
	/// closed meanwhile does not hear it.
	/// </summary>
	public void PopMenu(bool immediate = false)
	{
		if (stack.Count == 0)
		{
			return;
		}
		GameEngineMenu popped = stack[stack.Count - 1];
		stack.RemoveAt(stack.Count - 1);
		GameEngineMenu top = CurrentMenu;
		if (top != null)
		{
			top.canvasGroup.interactable = true;
		}
		Close(popped);
		if (top != null)
		{
			StartCoroutine(PoppedNextFrame(top, popped));
		}
	}

	private IEnumerator PoppedNextFrame(GameEngineMenu top, GameEngineMenu popped)
	{
		int request = top.openRequest;
		do
		{
			yield return null;
		}
		while (top != null && top != CurrentMenu && top.openRequest == request && stack.Contains(top));
		if (top != null && top == CurrentMenu && top.openRequest == request)
		{
			top.OnMenuPopped(popped);
			if (top.IsOpen && top == CurrentMenu)
			{
				Select(top.initialSelectedGameObject);
			}
		}
	}

	/// <summary>
	/// Pops a pushed menu, or else shows again the menu shown before the current one.
	/// </summary>
	public void BackMenu()
	{
		if (CurrentMenu != shownMenu)
		{
			PopMenu();
		}
		else if (history.Count > 0)
		{
			ShowMenu(history[history.Count - 1]);
		}
	}

	// Showing the menu that is already shown keeps the history as it is. A menu shown again leaves
	// the history as it was before that menu was first left, so BackMenu goes back through the menus
	// in the order they were shown and never returns to the menu it leaves.
	private void RememberPrevious(GameEngineMenu next)
	{
		if (stack.Count > 0 && stack[0] != next)
		{
			history.Add(stack[0]);
		}
		int shown = next == null ? -1 : history.IndexOf(next);
		if (shown >= 0)
		{
			history.RemoveRange(shown, history.Count - shown);
		}
	}

	private void CloseAll()
	{
		while (stack.Count > 0)
		{
			GameEngineMenu top = stack[stack.Count - 1];
			stack.RemoveAt(stack.Count - 1);
			Close(top);
		}
	}

	private void Open(GameEngineMenu menu, Action onOpen, Action onOpened, Action onClose, Action onClosed)
	{
		if (menu == null)
		{
			return;
		}
		stack.Add(menu);
		menu.onOpen = onOpen;
		menu.onOpened = onOpened;
		menu.onClose = onClose;
		menu.onClosed = onClosed;
		int request = ++menu.openRequest;
		menu.state = GameEngineMenu.State.Opening;
		menu.gameObject.SetActive(true);
		menu.canvasGroup.interactable = true;
		menu.OnMenuOpening();
		if (menu.state == GameEngineMenu.State.Opening && menu.openRequest == request)
		{
			StartCoroutine(OpenNextFrame(menu, request));
		}
	}

	private IEnumerator OpenNextFrame(GameEngineMenu menu, int request)
	{
		yield return null;
		if (menu == null || menu.state != GameEngineMenu.State.Opening || menu.openRequest != request)
		{
			yield break;
		}
		menu.state = GameEngineMenu.State.Open;
		Action onOpen = menu.onOpen;
		Action onOpened = menu.onOpened;
		menu.OnMenuOpen();
		if (onOpen != null)
		{
			onOpen();
		}
		// The menu may have been closed or shown anew from its OnMenuOpen.
		if (menu.state != GameEngineMenu.State.Open || menu.openRequest != request)
		{
			yield break;
		}
		menu.OnMenuOpened();
		if (onOpened != null)
		{
			onOpened();
		}
		if (menu.IsOpen && menu == CurrentMenu)
		{
			Select(menu.initialSelectedGameObject);
		}
	}

	private void Close(GameEngineMenu menu)
	{
		bool wasOpen = menu.IsOpen;
		menu.state = GameEngineMenu.State.Closed;
		menu.HideSpinner();
		if (!wasOpen)
		{
			// Its opening was stopped before OnMenuOpen: there is nothing to close.
			menu.gameObject.SetActive(false);
			return;
		}
		Action onClose = menu.onClose;
		Action onClosed = menu.onClosed;
		menu.OnMenuClosing();
		menu.OnMenuClose();
		if (onClose != null)
		{
			onClose();
		}
		menu.gameObject.SetActive(false);
		// A menu may destroy itself here (DialogItemPurchased, Dialog), so nothing touches it
		// afterwards.
		menu.OnMenuClosed();
		if (onClosed != null)
		{
			onClosed();
		}
	}

	// A selection that its menu has hidden (skip giving way to start, a tab giving way to another)
	// passes to the menu's next active button after it, in the menu's order; none, or one hidden
	// elsewhere (a button of the menu left), passes to the menu's first active button.
	private void KeepSelection(GameEngineMenu menu)
	{
		GameObject selected = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
		if (EventSystem.current == null || selected != null && selected.activeInHierarchy)
		{
			return;
		}
		Selectable[] selectables = menu.GetComponentsInChildren<Selectable>(true);
		int from = selected == null ? -1 : Array.IndexOf(selectables, selected.GetComponent<Selectable>());
		for (int i = 1; i <= selectables.Length; i++)
		{
			Selectable next = selectables[(from + i + selectables.Length) % selectables.Length];
			if (next.IsActive() && next.IsInteractable())
			{
				Select(next.gameObject);
				return;
			}
		}
	}

	private void Select(GameObject selection)
	{
		if (selection != null && EventSystem.current != null)
		{
			GameEngineInput.Instance.Select(selection);
		}
	}
}
