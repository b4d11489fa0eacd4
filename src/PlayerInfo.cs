using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One player's panel on the HUD: name, rank, picture, country flag and speech bubble (filled
/// by MenuPrepare when the level opens).
/// </summary>
public class PlayerInfo : MonoBehaviour
{
    public Text labelName;
    public RankStatus rankStatus;
    public Image imageProfile;
    public Image imageCountryFlag;
    public SpeechBubble speechBubble;

    /// <summary>
    /// Once the match runs only the name and the speech bubble stay.
    /// </summary>
    public void HideProfile()
    {
        rankStatus.gameObject.SetActive(false);
        imageProfile.gameObject.SetActive(false);
        imageCountryFlag.gameObject.SetActive(false);
    }
}
