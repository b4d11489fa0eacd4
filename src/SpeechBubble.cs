using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A player's speech bubble on the HUD (taunt chats, "I give up!", "Joining soon..."): shows a
/// text for some seconds.
/// </summary>
public class SpeechBubble : MonoBehaviour
{
    public Text labelText;

    public void Show(string text, float seconds)
    {
        CancelInvoke("Hide");
        labelText.text = text;
        gameObject.SetActive(true);
        Invoke("Hide", seconds);
    }

    public void Hide()
    {
        CancelInvoke("Hide");
        gameObject.SetActive(false);
    }

    public bool IsActive()
    {
        return gameObject.activeSelf;
    }
}
