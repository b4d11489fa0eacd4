/*
 * UI row for one friend that shows an avatar, an online-status colour and a challenge label.
 * UpdateProfile requests the avatar asynchronously when a facebookID is set, then calls
 * UpdateOnlineStatus. UpdateOnlineStatus reads chatFriend through IsOnline and IsPlaying. It plays
 * a sound when a friend returns from playing or when an invited friend comes online.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendEntry : MonoBehaviour
{
    public Text labelName;
    public Image imageProfile;
    public string facebookID;
    public string playerID;
    public Button buttonRemove;
    public Button buttonViewProfile;
    public Button buttonChallenge;
    public Text labelChallenge;
    public Image imageOnlineStatus;
    public bool invited;
    public bool wasOffline;
    public bool wasPlaying;
    public AudioClip audioClipCameOnline;

    public GameEngineChatFriend chatFriend;

    public void UpdateProfile()
    {
        if (facebookID != null)
        {
            GameEnginePlayerAccount<PlayerAccount>.GetUserFacebookAvatar(facebookID, (Sprite result) =>
            {
                // A null result leaves the current sprite in place.
                if (result != null)
                {
                    imageProfile.sprite = result;
                }
            });
        }

        UpdateOnlineStatus();
    }

    public void UpdateOnlineStatus()
    {
        bool playsound = false;
        // Without a chatFriend nothing is updated and no sound plays.
        if (chatFriend != null)
        {
            // Red is the offline default; yellow means playing, and green means online but not
            // playing.
            imageOnlineStatus.color = Color.red;

            if (IsOnline())
            {
                if (IsPlaying())
                {
                    wasPlaying = true;
                    imageOnlineStatus.color = Color.yellow;
                }
                else
                {
                    // The sound fires once, on the first update after playing ends, because
                    // wasPlaying is reset here.
                    if (wasPlaying)
                    {
                        wasPlaying = false;
                        playsound = true;
                    }
                    imageOnlineStatus.color = Color.green;
                }
                if (labelChallenge != null)
                {
                    labelChallenge.text = "CHALLENGE";
                }

                // invited is cleared only once the friend is online, so an invited friend who is
                // offline keeps showing WAITING... on each update.
                if (invited)
                {
                    playsound = true;
                    invited = false;
                }
            }
            else
            {
                wasOffline = true;
                if (labelChallenge != null)
                {
                    labelChallenge.text = "INVITE";
                }
                if (invited && labelChallenge != null)
                {
                    labelChallenge.text = "WAITING...";
                }
            }
        }

        if (playsound)
        {
            GameEngineSingleton<GameEngineAudio>.Instance.PlayOneShot(audioClipCameOnline, true);
        }
    }

    public bool IsOnline()
    {
        if (chatFriend != null)
        {
            // Any status above zero counts as online; USER_STATUS.PLAYING also counts as playing.
            return (chatFriend.onlineStatus > 0);
        }
        return false;
    }

    public bool IsPlaying()
    {
        if (chatFriend != null)
        {
            return (chatFriend.onlineStatus == USER_STATUS.PLAYING);
        }
        return false;
    }
}
