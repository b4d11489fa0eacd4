/*
 * Shows the player's friends list in a scroll view, loaded again from `PlayerAccount` each time
 * the menu opens, with controller navigation wired between the back button, the add button and the
 * list rows. Opening the menu registers it as a `NetworkManager` listener, so online-status
 * changes refresh the rows, and closing it unregisters. An add-friend panel sends the typed
 * username to `AddFriend` and rebuilds the list on success, or shows a message on failure.
 * Facebook panels are toggled by account type, and connecting pushes the login menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuFriends : Menu
{
	public Button buttonBack;
	public Button buttonAdd;
	public Button buttonBackAddFriendPanel;

	public RectTransform panelAddFriend;
	public InputField inputUsername;
	public Text labelMessage;
	public MenuLoginZendator menuLogin;

	MenuManagerMainScene menuManager;

	public FriendEntry prefabFriendEntry;

	public GameEngineScrollView scrollView;
	public ScrollRect scrollRect;

	public MenuPlayerProfilePopup menuProfilePopup;
	public RectTransform panelFacebook;
	public RectTransform panelFacebookInvite;
	public RectTransform panelSeperator;

	public override void Awake ()
	{
		base.Awake ();
		// Needs a scene object named "MenuManager" to exist at `Awake`; `GameObject.Find` returns
		// null otherwise, and the `GetComponent` call then throws.
		menuManager = GameObject.Find ("MenuManager").GetComponent<MenuManagerMainScene> ();
	}

	public override void OnMenuOpened ()
	{
		base.OnMenuOpened ();
	}

	public override void OnMenuOpen ()
	{
		base.OnMenuOpen ();
		// Paired with `RemoveListener` in `OnMenuClose`; without this registration
		// `OnChatOnlineStatusChanged` is not called for this menu.
		GameEngineSingleton<NetworkManager>.Instance.AddListener (this);
		this.labelMessage.text = string.Empty;
		panelAddFriend.gameObject.SetActive (false);
		Rebuild ();
	}

	public virtual void Rebuild ()
	{
		// Old rows are destroyed first, because `Rebuild` also runs after adding a friend or
		// connecting, and the list would otherwise be duplicated.
		GameEngineMisc.DestroyChildGameObjects (scrollRect.content.transform, true, true, true);

		// Default navigation for an empty list, linking back and add to each other; the callback
		// replaces it once rows exist.
		buttonBack.GetComponent<GameEngineFocusable> ().SetNavigationDown (buttonAdd);
		buttonAdd.GetComponent<GameEngineFocusable> ().SetNavigationUp (buttonBack);

		this.ShowSpinner ();
		// The list arrives asynchronously, so the panel toggling below runs before any row is
		// created.
		GameEngineSingleton<PlayerAccount>.Instance.GetFriendsList (delegate(GameEnginePlayerAccountFriendsListResults result) {
			this.HideSpinner ();

			foreach (GameEnginePlayerAccountFriendsListEntry friendEntry in result.entries) {
				FriendEntry entry = Instantiate (prefabFriendEntry.gameObject, Vector3.zero, Quaternion.identity).GetComponent<FriendEntry> ();
				entry.facebookID = friendEntry.facebookID;
				entry.playerID = friendEntry.playerID;
				entry.labelName.text = string.Empty + friendEntry.userDisplayName;
				entry.transform.SetParent (scrollRect.content, false);
				// Links the row to a chat friend for its player ID, which `UpdateOnlineStatus`
				// later reads.
				entry.chatFriend = GameEngineSingleton<NetworkManager>.Instance.AddChatFriend (entry.playerID);
				entry.UpdateProfile ();

				entry.buttonViewProfile.onClick.AddListener (delegate() {
					GameEngineSingleton<GameEngineAudio>.Instance.Click ();
					this.menuProfilePopup.playerID = friendEntry.playerID;
					this.menuManager.PushMenu (this.menuProfilePopup);
				});

				// The remove button stays only for friends without a Facebook ID; for
				// Facebook-linked friends it is hidden.
				if (string.IsNullOrEmpty (entry.facebookID)) {
					entry.buttonRemove.onClick.AddListener (delegate() {
						GameEngineSingleton<GameEngineAudio>.Instance.Click ();
					});
				} else {
					entry.buttonRemove.gameObject.SetActive (false);
				}

				entry.UpdateProfile ();
			}

			// Makes a vertical chain of back, then the rows, then add. With 3 rows, back goes down
			// to row 0, row 0 goes up to back, row 2 goes down to add, and add goes up to row 2.
			if (scrollRect.content.childCount > 0) {
				buttonBack.GetComponent<GameEngineFocusable> ().SetNavigationDown (scrollRect.content.GetChild (0).GetComponent<FriendEntry> ().buttonViewProfile.GetComponent<Selectable> ());
				scrollRect.content.GetChild (0).GetComponent<FriendEntry> ().buttonViewProfile.GetComponent<GameEngineFocusable> ().SetNavigationUp (buttonBack);

				buttonAdd.GetComponent<GameEngineFocusable> ().SetNavigationUp (scrollRect.content.GetChild (scrollRect.content.childCount - 1).GetComponent<FriendEntry> ().buttonViewProfile.GetComponent<Selectable> ());
				scrollRect.content.GetChild (scrollRect.content.childCount - 1).GetComponent<FriendEntry> ().buttonViewProfile.GetComponent<GameEngineFocusable> ().SetNavigationDown (buttonAdd);
			} else {
				buttonAdd.GetComponent<GameEngineFocusable> ().SetNavigationUp (buttonBack);
			}

			scrollView.Reset ();
			// Forces layout so the content size is current before the scroll is set to 1, the top.
			Canvas.ForceUpdateCanvases ();
			scrollView.verticalNormalizedPosition = 1;

		}, delegate(GameEnginePlayerAccountError error) {
			// On error the spinner is hidden and the list stays empty.
			this.HideSpinner ();
		});

		// The separator is shown in both cases; only the connect panel and the invite panel swap.
		if (GameEngineSingleton<PlayerAccount>.Instance.userProfile.IsFacebookAccount ()) {
			panelFacebook.gameObject.SetActive (false);
			panelFacebookInvite.gameObject.SetActive (true);
			panelSeperator.gameObject.SetActive (true);
		} else {
			panelFacebook.gameObject.SetActive (true);
			panelSeperator.gameObject.SetActive (true);
			panelFacebookInvite.gameObject.SetActive (false);
		}
	}

	public void OnAddNewFriend ()
	{
		GameEngineSingleton<GameEngineAudio>.Instance.Click ();
		panelAddFriend.gameObject.SetActive (true);
		// Moves input focus into the panel so controller navigation starts on its back button.
		GameEngineSingleton<GameEngineInput>.Instance.selectedGameObject = this.buttonBackAddFriendPanel.gameObject;
	}

	public void OnAddNewFriendSearch ()
	{
		GameEngineSingleton<GameEngineAudio>.Instance.Click ();
		this.ShowSpinner ();
		// On success the panel closes and `Rebuild` fetches the list again with the new friend.
		// Any error is shown as "User not found.".
		GameEngineSingleton<PlayerAccount>.Instance.AddFriend (this.inputUsername.text, delegate() {
			HideSpinner();
			labelMessage.text = string.Empty;
			panelAddFriend.gameObject.SetActive(false);
			this.Rebuild();
		}, delegate(PlayFab.PlayFabError error) {
			HideSpinner();
			labelMessage.text = "User not found.";
		});
	}

	public void OnAddNewFriendClose ()
	{
		GameEngineSingleton<GameEngineAudio>.Instance.Click ();
		panelAddFriend.gameObject.SetActive (false);
	}

	public override void OnMenuClose ()
	{
		base.OnMenuClose ();
		GameEngineSingleton<NetworkManager>.Instance.RemoveListener (this);
	}

	public void OnBackClicked ()
	{
		GameEngineSingleton<GameEngineAudio>.Instance.Click (true);
		// Back first closes an open add panel; it leaves the menu only when the panel is already
		// closed.
		if (panelAddFriend.gameObject.activeSelf) {
			panelAddFriend.gameObject.SetActive (false);
		} else {
			this.menuManager.BackMenu ();
		}
	}

	public override void OnChatOnlineStatusChanged (GameEngineChatFriend friend)
	{
		// Every row is refreshed whichever friend changed; each child of the content is expected
		// to carry a `FriendEntry`.
		foreach (Transform child in scrollRect.content) {
			FriendEntry entry = child.GetComponent<FriendEntry> ();
			entry.UpdateOnlineStatus ();
		}
	}

	public void OnConnectFacebook ()
	{
		GameEngineSingleton<GameEngineAudio>.Instance.Click ();
		// One callback starts the Facebook login on the pushed login menu; the other closes an
		// open add panel and rebuilds the list.
		this.menuManager.PushMenu (this.menuLogin, null, delegate() {
			this.menuLogin.OnLoginFacebook ();
		}, null, delegate() {
			if (panelAddFriend.gameObject.activeSelf) {
				panelAddFriend.gameObject.SetActive (false);
			}
			Rebuild ();
		});
	}

	public void OnApplicationPause(bool pause)
	{
	}

	public void OnInviteFacebookFriends ()
	{
		GameEngineSingleton<GameEngineAudio>.Instance.Click ();
		GameEngineSingleton<PlayerAccount>.Instance.InviteFacebookFriends ();
	}
}
