using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One floating line of trick text: a text and its points (-66666666 shows no number). It lives
/// timeToLive seconds after its last change; setting timeToLiveLeft to 0 ends it at once. A sub
/// message (a combo's single tricks, a bonus) lives as long as the message it belongs to.
/// </summary>
public class Message : MonoBehaviour
{
    public const int kNoPoints = -66666666;

    public Text label;
    public float timeToLive = 2f;

    [HideInInspector]
    public string text = string.Empty;
    [HideInInspector]
    public int points;
    [HideInInspector]
    public float timeToLiveLeft;
    [HideInInspector]
    public int line;
    [HideInInspector]
    public Message parent;

    private bool isSubMessage;
    private bool shown;

    /// <summary>
    /// Called by Messages on a fresh copy of its template; the template itself never shows.
    /// </summary>
    public void Show(Message parent, int line, string text, int points, float timeToLive)
    {
        this.parent = parent;
        this.isSubMessage = parent != null;
        this.line = line;
        this.text = text;
        this.points = points;
        this.timeToLive = timeToLive;
        this.timeToLiveLeft = timeToLive;
        this.shown = true;
        UpdateLabel();
    }

    public void SetText(string text)
    {
        this.text = text;
        UpdateLabel();
    }

    public void SetPoints(int points)
    {
        this.points = points;
        UpdateLabel();
    }

    public void AddPoints(int points)
    {
        this.points += points;
        UpdateLabel();
    }

    private void UpdateLabel()
    {
        // A change keeps a living message up for another timeToLive.
        if (timeToLiveLeft > 0f)
            timeToLiveLeft = Mathf.Max(timeToLiveLeft, timeToLive);
        label.text = points == kNoPoints ? text : text + " " + points;
    }

    private void Update()
    {
        if (!shown)
            return;

        if (isSubMessage)
            timeToLiveLeft = parent != null ? parent.timeToLiveLeft : 0f;
        else
            timeToLiveLeft -= Time.deltaTime;

        if (timeToLiveLeft <= 0f)
        {
            shown = false;
            Destroy(gameObject);
        }
    }
}
