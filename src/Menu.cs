/*
 * Base class for the main-scene menus that adds a notification queue on top of GameEngineMenu.
 * While the menu is open and is the manager's current menu, it shows at most one pending item at a
 * time: an account notification, a spin-wheel offer or a challenge request. Opening subscribes to
 * account events and closing unsubscribes them. Each event, and each pop of a notification popup,
 * re-runs NotificationShow, so queued items appear one after another. The notificationsEnabled
 * flag gates the whole flow and is forced off on opening and closing, so subclasses turn it on
 * once they are ready.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Menu : GameEngineMenu, INetworkManagerListener, IGameEngineNetworkManagerListener
{
    [Header("Notifications")]
    [EnumFlag("Notifications Allowed")]
    public GameEnginePlayerAccountNotification.NotificationType notificationsAllowed;

    /// <summary>
    /// Backing field, read-only in the inspector; write through notificationsEnabled so the open
    /// check and its side effects run.
    /// </summary>
    [SerializeField]
    [ReadOnly]
    private bool _notificationsEnabled = false;

    /// <summary>
    /// Enabling only sticks on an open menu: on a closed one it logs a warning and reverts to
    /// false. On an open one it asks the account to check notifications and tries to show one right
    /// away. Disabling closes a challenge request popup that is still open.
    /// </summary>
    public bool notificationsEnabled
    {        
        get
        {
            return _notificationsEnabled;
        }
        set
        {
            _notificationsEnabled = value;
            if (_notificationsEnabled)
            {

                if (this.IsOpen == false)
                {
                    Debug.LogWarning("Menu: Not enabling notifications, menu is not open or closing already", this.gameObject);
                    _notificationsEnabled = false;
                }
                else
                {
                    NotificationsUpdate();
                    NotificationShow();
                }
            }
            else
            {
                // The comparison with this keeps the challenge request menu, which is itself a
                // Menu, from popping itself when its own flag is cleared in OnMenuOpening or
                // OnMenuClosing.
                if (menuManagerMainScene != null && menuManagerMainScene.menuChallengeRequest.IsOpen == true && menuManagerMainScene.menuChallengeRequest != this)
                {
                    menuManagerMainScene.PopMenu(false);
                }
            }
        }
    }

    [Header("")]
    public MenuHeader menuHeader;

    private MenuManagerMainScene menuManagerMainScene;

    public override void Awake()
    {
        base.Awake();
        // The manager is found by the GameObject name "MenuManager"; the notification methods
        // return false when it is null.
        menuManagerMainScene = GameObject.Find("MenuManager").GetComponent<MenuManagerMainScene>();
    }

    public override void OnMenuOpening()
    {
        base.OnMenuOpening();
        // Cleared on every opening, so a reopened menu shows nothing until a subclass enables
        // notifications again.
        notificationsEnabled = false;
    }

    public override void OnMenuClosing()
    {
        base.OnMenuClosing();
        // Removes the three handlers added in OnMenuOpen, so a closed menu stops reacting to
        // account events.
        GameEnginePlayerAccount<PlayerAccount>.onInventoryUpdated -= this.OnInventoryUpdated;
        GameEnginePlayerAccount<PlayerAccount>.onNotificationReceived -= this.OnNotificationReceived;
        PlayerAccount.onSpinWheelConfigurationReceived -= this.OnSpinWheelConfigurationReceived;
        notificationsEnabled = false;
    }

    public override void OnMenuOpen()
    {
        base.OnMenuOpen();

        if (menuHeader != null)
        {
            menuHeader.UpdateHeader();
            menuHeader.OnMenuOpen();
        }

        GameEnginePlayerAccount<PlayerAccount>.onInventoryUpdated += this.OnInventoryUpdated;
        GameEnginePlayerAccount<PlayerAccount>.onNotificationReceived += this.OnNotificationReceived;
        PlayerAccount.onSpinWheelConfigurationReceived += this.OnSpinWheelConfigurationReceived;
    }

    public override void OnMenuClose()
    {
        base.OnMenuClose();
        if (menuHeader != null)
        {
            menuHeader.OnMenuClose();
        }
    }

    #region Network callbacks
    /// <summary>
    /// These empty virtual methods satisfy the listener interfaces; subclasses override only the
    /// callbacks they need.
    /// </summary>
    public virtual void OnNetworkConnected()
    {
    }

    public virtual void OnNetworkConnectedMaster()
    {
    }

    public virtual void OnNetworkDisconnected()
    {
    }

    public virtual void OnNetworkConnectFailed(DisconnectCause cause)
    {
    }

    public virtual void OnNetworkLobbyJoined(string name)
    {
    }

    public virtual void OnNetworkLobbyStatisticsUpdated()
    {
    }

    public virtual void OnNetworkRoomJoinRandomFailed(int errorCode)
    {
    }

    public virtual void OnNetworkRoomJoinFailed(int errorCode)
    {
    }

    public virtual void OnNetworkRoomJoined()
    {
    }

    public virtual void OnNetworkPlayerJoined(NetworkPlayer player)
    {
    }

    public virtual void OnNetworkPlayerDisconnected(NetworkPlayer player)
    {
    }

    public virtual void OnChatGetMessages(string channelName, string[] senders, object[] messages)
    {
    }

    public virtual void OnChatPrivateMessage(string sender, string message, Dictionary<string, object> messageData)
    {
    }

    public virtual void OnChatConnected()
    {
    }

    public virtual void OnChatOnlineStatusChanged(GameEngineChatFriend friend)
    {
    }
    #endregion

    //-------------------------------------------------------------------------

    #region RPC
    public virtual void OnNetworkRPC(string message, object param)
    {
    }
    #endregion

    //-------------------------------------------------------------------------

    public virtual void StartRevenge()
    {
    }

    public virtual void RequestedRevenge(NetworkPlayer player)
    {
    }

    //-------------------------------------------------------------------------

    public bool NotificationIsShown()
    {        

        // Counts only the challenge request popup and the notification popup; the wheel, opened
        // with ShowMenu, is not counted.
        if (menuManagerMainScene == null)
        {
            return false;
        }

        if (menuManagerMainScene.menuChallengeRequest.IsOpen == true)
        {
            return true;
        }

        if (menuManagerMainScene.menuNotificationPopup.IsOpen == true)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True only for the two popup menus, so OnMenuPopped can tell that a notification was
    /// dismissed.
    /// </summary>
    public bool NotificationIsMenu(GameEngineMenu menu)
    {
        if (menuManagerMainScene == null)
        {
            return false;
        }

        if (menu == menuManagerMainScene.menuNotificationPopup)
        {
            return true;
        }

        if (menu == menuManagerMainScene.menuChallengeRequest)
        {
            return true;
        }
        
        return false;
    }   

    public void NotificationsUpdate()
    {
        GameEngineSingleton<PlayerAccount>.Instance.CheckNotifications();
    }

    /// <summary>
    /// A type passes only when it is in notificationsAllowed, NotificationCanShow agrees and
    /// neither popup is open, which keeps to one popup at a time. For example, with only Challenge
    /// allowed, a Wheel type fails the mask test.
    /// </summary>
    public bool NotificationIsTypeAllowed(GameEnginePlayerAccountNotification.NotificationType notificationType)
    {
        if (menuManagerMainScene == null)
        {
            return false;
        }

        if ((notificationsAllowed & notificationType) == 0 || NotificationCanShow(notificationType) == false)
        {
            return false;
        }

        if (menuManagerMainScene.menuChallengeRequest.IsOpen == true)
        {
            return false;
        }

        if (menuManagerMainScene.menuNotificationPopup.IsOpen == true)
        {
            return false;
        }

        return true;
    }

    //to be overridden in inherited menus where notifications need to wait for initial loadings
    public virtual bool NotificationCanShow(GameEnginePlayerAccountNotification.NotificationType notificationType)
    {
        // The base rule is just the enabled flag; overrides call this first and then add their own
        // conditions.
        if (notificationsEnabled == false)
        {
            return false;
        }
        return true;
    }

    public virtual bool NotificationShowChallengeRequest()
    {
        if (this.NotificationIsTypeAllowed(GameEnginePlayerAccountNotification.NotificationType.Challenge) == false)
        {
            return false;
        }

        GameEngineChallengeRequest challengeRequest = GameEngineSingleton<NetworkManager>.Instance.GetChallengeRequest();
        
        if (challengeRequest != null)
        {
            // The popup is filled in before PushMenu, so it opens already showing this request's
            // player, event, fee and picture.
            menuManagerMainScene.menuChallengeRequest.challengeRequest = challengeRequest;

            menuManagerMainScene.menuChallengeRequest.labelName.text = string.Empty + challengeRequest.playerName;

            // An unknown event ID clears the event label but leaves the event image as it was.
            EventDefinition eventDefinition = GameEngineSingleton<PlayerProfile>.Instance.GetOnlineEventDefinitionWithID(challengeRequest.data["EventID"].ToString());
            if (eventDefinition != null)
            {
                menuManagerMainScene.menuChallengeRequest.imageEvent.sprite = eventDefinition.spriteLogo;
                menuManagerMainScene.menuChallengeRequest.labelEvent.text = string.Empty + eventDefinition.eventName;
            }
            else
            {
                menuManagerMainScene.menuChallengeRequest.labelEvent.text = string.Empty;
            }

            // "N0" formats the fee with group separators and no decimals, e.g. 12500 becomes
            // "12,500" under an English culture.
            menuManagerMainScene.menuChallengeRequest.labelPrice.text = ((int)challengeRequest.data["Fee"]).ToString("N0");

            menuManagerMainScene.menuChallengeRequest.imageProfile.sprite = challengeRequest.playerProfileImage;
            menuManagerMainScene.PushMenu(menuManagerMainScene.menuChallengeRequest);

            // In autoplay the popup answers itself: a roll below 50 out of 0–99 ignores, otherwise
            // it accepts, after a random delay of 1 to 5 seconds.
            if (GameEngineSingleton<PlayerProfile>.Instance.autoPlay == true)
            {
                if (UnityEngine.Random.Range(0, 100) < 50)
                {
                    menuManagerMainScene.menuChallengeRequest.Invoke("OnIgnoreClicked", UnityEngine.Random.Range(1.0f, 5.0f));
                }
                else
                {
                    menuManagerMainScene.menuChallengeRequest.Invoke("OnAcceptClicked", UnityEngine.Random.Range(1.0f, 5.0f));
                }
            }

            return true;
        }
        return false;
    }

    public virtual bool NotificationShowNotification()
    {
        // The notification is already filtered by notificationsAllowed; NotificationIsTypeAllowed
        // still adds the enabled, NotificationCanShow and open-popup checks.
        GameEnginePlayerAccountNotification notification = GameEngineSingleton<PlayerAccount>.Instance.GetNotificationForTypes(this.notificationsAllowed);

        if (notification == null)
        {
            return false;
        }

        if (NotificationIsTypeAllowed(notification.Type) == false)
        {
            return false;
        }

        menuManagerMainScene.PushMenu(menuManagerMainScene.menuNotificationPopup);
        menuManagerMainScene.menuNotificationPopup.ShowNotification(notification);

        return true;
    }

    public bool NotificationShowWheel()
    {        
        // The wheel opens with ShowMenu rather than PushMenu, so it is not treated as a
        // notification popup.
        if (GameEngineSingleton<PlayerAccount>.Instance.SpinCanSpin() && this.NotificationIsTypeAllowed(GameEnginePlayerAccountNotification.NotificationType.Wheel))
        {
            menuManagerMainScene.ShowMenu(menuManagerMainScene.menuWheel);
            return true;
        }

        return false;
    }    

    public bool NotificationShow()
    {
        // Shows at most one item per call, only while enabled, open and current. Priority is
        // account notification, then wheel, then challenge request; the first that succeeds ends
        // the call.
        if (notificationsEnabled == false)
        {
            return false;
        }

        if (IsOpen == false)
        {
            return false;
        }

        if (menuManagerMainScene == null)
        {
            return false;
        }

        if (menuManagerMainScene.CurrentMenu != this)
        {
            return false;
        }

        if (NotificationShowNotification() == true)
        {
            return true;
        }

        if (NotificationShowWheel() == true)
        {
            return true;
        }

        if (NotificationShowChallengeRequest() == true)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The handlers only retry NotificationShow; on a closed or covered menu that call returns
    /// without showing anything.
    /// </summary>
    public virtual void OnInventoryUpdated()
    {
        NotificationShow();
    }

    public virtual void OnNotificationReceived(GameEnginePlayerAccountNotification notification)
    {
        NotificationShow();
    }

    public virtual void OnChallengeRequestReceived()
    {
        NotificationShow();
    }

    public virtual void OnSpinWheelConfigurationReceived()
    {
        NotificationShow();
    }

    public override void OnMenuPopped(GameEngineMenu menu)
    {
        base.OnMenuPopped(menu);
        // When a notification popup is popped and this menu is current again, the next pending
        // item is tried.
        if (NotificationIsMenu(menu) == true)
        {
            NotificationShow();
        }
    }
}
