/// <summary>
/// Chat online status values (NetworkManager.SetChatOnlineStatus); FriendEntry reads a status
/// above 0 as online and 3 as playing.
/// </summary>
public static class USER_STATUS
{
    public const int ONLINE = 2;
    public const int PLAYING = 3;
}
