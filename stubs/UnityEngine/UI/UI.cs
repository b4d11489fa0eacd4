// Stand-in for Unity's UI (Graphic, Text, Image, Selectable, Navigation, Button, InputField, ScrollRect, the layout groups): not Unity's code.
// Nothing is laid out or drawn; every part keeps the values the code sets and reads back.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public abstract class Graphic : UIBehaviour {
		public Color color = Color.white;
		public RectTransform rectTransform { get { return transform as RectTransform ?? GetComponent<RectTransform>(); } }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic {
		public string text = "";
	}

	public class Image : MaskableGraphic {
		public Sprite sprite;
	}

	public struct Navigation {
		public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
		public Mode mode;
		public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
		public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
	}

	public class Selectable : UIBehaviour {
		public bool interactable = true;
		public Navigation navigation = Navigation.defaultNavigation;
		public Graphic targetGraphic { get; set; }
		/// <summary>The target graphic as an Image (the Image beside it when none was set).</summary>
		public Image image { get { return targetGraphic as Image ?? GetComponent<Image>(); } set { targetGraphic = value; } }
		/// <summary>Selects this object in the current EventSystem.</summary>
		public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
		/// <summary>Explicit navigation names the neighbour. Automatic (or vertical/horizontal) navigation has no layout to measure, so it
		/// takes the next item, in that direction, of the nearest enclosing list laid out on that axis (a VerticalLayoutGroup for up and
		/// down, a HorizontalLayoutGroup for left and right): the item's active, interactable Selectable at the same place, else its first one.</summary>
		public Selectable FindSelectableOnUp() { return navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnUp : Listed(Navigation.Mode.Vertical, -1); }
		public Selectable FindSelectableOnDown() { return navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnDown : Listed(Navigation.Mode.Vertical, 1); }
		public Selectable FindSelectableOnLeft() { return navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnLeft : Listed(Navigation.Mode.Horizontal, -1); }
		public Selectable FindSelectableOnRight() { return navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnRight : Listed(Navigation.Mode.Horizontal, 1); }
		Selectable Listed(Navigation.Mode axis, int step) {
			if ((navigation.mode & axis) == 0) return null;
			Type list = axis == Navigation.Mode.Vertical ? typeof(VerticalLayoutGroup) : typeof(HorizontalLayoutGroup);
			var place = new List<int>();
			for (Transform item = transform; item.parent != null; place.Insert(0, item.GetSiblingIndex()), item = item.parent) {
				if (item.parent.GetComponent(list) == null) continue;
				for (int i = item.GetSiblingIndex() + step; i >= 0 && i < item.parent.childCount; i += step) {
					Transform next = item.parent.GetChild(i), same = next;
					foreach (int k in place) same = same != null && k < same.childCount ? same.GetChild(k) : null;
					Selectable found = new[] { same == null ? null : same.GetComponent<Selectable>() }.Concat(next.GetComponentsInChildren<Selectable>())
						.FirstOrDefault(s => s != null && s.IsActive() && s.IsInteractable());
					if (found != null) return found;
				}
			}
			return null;
		}
		/// <summary>Interactable, and no enabled CanvasGroup above it (or on it) forbids interaction.</summary>
		public bool IsInteractable() {
			for (Transform t = transform; t != null; t = t.parent) {
				CanvasGroup g = t.GetComponent<CanvasGroup>();
				if (g != null && g.enabled && !g.interactable) return false;
			}
			return interactable;
		}
	}

	public class Button : Selectable, ISubmitHandler {
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
		/// <summary>A submit (controller or keyboard press) clicks an active, interactable button.</summary>
		public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable()) onClick.Invoke(); }
	}

	public class InputField : Selectable {
		public string text = "";
	}

	public class ScrollRect : UIBehaviour {
		// Fields, so that the scene wiring gives them their "content" and "viewport" objects.
		public RectTransform content, viewport;
		public bool horizontal = true, vertical = true;
		public Vector2 normalizedPosition;
		public float horizontalNormalizedPosition { get { return normalizedPosition.x; } set { normalizedPosition.x = value; } }
		public float verticalNormalizedPosition { get { return normalizedPosition.y; } set { normalizedPosition.y = value; } }
	}

	// A list laid out in a column or in a row: what automatic navigation follows (nothing is laid out).
	public class VerticalLayoutGroup : UIBehaviour { }
	public class HorizontalLayoutGroup : UIBehaviour { }

	public class GridLayoutGroup : UIBehaviour {
		public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }
		public enum Axis { Horizontal = 0, Vertical = 1 }
		public Constraint constraint;
		public int constraintCount = 2;
		public Vector2 cellSize = new Vector2(100f, 100f), spacing;
		public Axis startAxis;
	}
}
