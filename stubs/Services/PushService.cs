// Stand-in for the push notification service: not its code.
using UnityEngine;

namespace Services
{
    // Writes what it is given to the log; nothing is delivered.
    public static class PushService
    {
        public static bool registered;

        public static void Register()
        {
            registered = true;
            Debug.Log("PushService: registered for notifications");
        }

        public static void Send(string playerId, string message)
        {
            Debug.Log("PushService: to " + playerId + ": " + message);
        }
    }
}
