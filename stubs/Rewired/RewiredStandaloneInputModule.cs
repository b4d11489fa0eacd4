// Stand-in for Rewired's UI input module (the EventSystem's controller input): not Rewired's code. A press of a UI axis moves the selection to its neighbour (Selectable.FindSelectableOn*); the submit button clicks it.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Rewired.Integration.UnityUI {
	public class RewiredStandaloneInputModule : UIBehaviour {
		public string horizontalAxis = "UIHorizontal", verticalAxis = "UIVertical", submitButton = "UISubmit";

		void Update() {
			EventSystem system = GetComponent<EventSystem>();
			GameObject selected = system == null || !system.sendNavigationEvents ? null : system.currentSelectedGameObject;
			Selectable current = selected == null ? null : selected.GetComponent<Selectable>();
			if (current == null) return;
			Player player = ReInput.players.GetPlayer(0);
			Selectable next = player.GetButtonDown(verticalAxis) ? current.FindSelectableOnUp()
				: player.GetNegativeButtonDown(verticalAxis) ? current.FindSelectableOnDown()
				: player.GetButtonDown(horizontalAxis) ? current.FindSelectableOnRight()
				: player.GetNegativeButtonDown(horizontalAxis) ? current.FindSelectableOnLeft() : null;
			if (next != null && next.IsActive()) system.SetSelectedGameObject(next.gameObject);
			else if (player.GetButtonDown(submitButton)) ExecuteEvents.Execute(selected, new BaseEventData(system), ExecuteEvents.submitHandler);
		}
	}
}
