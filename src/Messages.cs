using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The floating trick, combo, score and multiplier texts. Line 0 is the top line (the multiplier's
/// while one shows); each message is made from the template prefabMessage below this object and
/// placed lineHeight apart. A new trick message ends the ones before it.
/// </summary>
public class Messages : MonoBehaviour
{
    public Message prefabMessage;
    public float lineHeight = 40f;

    private List<Message> messages = new List<Message>();

    public Message NewMessage(int line, string text, int points)
    {
        foreach (Message message in messages)
        {
            if (message != null && message.parent == null && !float.IsPositiveInfinity(message.timeToLive))
                message.timeToLiveLeft = 0f;
        }
        return Create(null, line, text, points, prefabMessage.timeToLive);
    }

    /// <summary>
    /// The index-th line below parent, living as long as parent.
    /// </summary>
    public Message NewSubMessage(Message parent, int index, string text, int points)
    {
        return Create(parent, parent.line + index, text, points, prefabMessage.timeToLive);
    }

    /// <summary>
    /// On the top line until it is ended (Game sets its timeToLiveLeft to 0).
    /// </summary>
    public Message NewMultiplierMessage(string text, int points)
    {
        return Create(null, 0, text, points, float.PositiveInfinity);
    }

    private Message Create(Message parent, int line, string text, int points, float timeToLive)
    {
        messages.RemoveAll(m => m == null);

        Message message = Instantiate(prefabMessage, transform);
        message.name = "Message";
        message.transform.localPosition = prefabMessage.transform.localPosition - new Vector3(0f, line * lineHeight, 0f);
        message.gameObject.SetActive(true);
        message.Show(parent, line, text, points, timeToLive);
        messages.Add(message);
        return message;
    }
}
