using UnityEngine;
using Services;

/// <summary>
/// Push notifications: registering the device and sending a notice to another player.
/// </summary>
public class GameEnginePushNotification : GameEngineSingleton<GameEnginePushNotification>
{
    public void RegisterPushNotifications()
    {
        PushService.Register();
    }

    // False until the device has registered.
    public bool ArePushNotificationEnabled()
    {
        return PushService.registered;
    }

    public void SendPushNotification(string playerID, string message)
    {
        PushService.Send(playerID, message);
    }
}
