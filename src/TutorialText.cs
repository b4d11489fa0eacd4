using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A line of DialogTutor: each time it is shown it fades in after fadeInDelay seconds.
/// </summary>
public class TutorialText : MonoBehaviour
{
    private const float kFadeInTime = 0.5f;

    public float fadeInDelay;
    public Text labelText;
    public Image backgroundImage;

    private CanvasGroup canvasGroup;
    private float time;

    void OnEnable()
    {
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
        }
        time = 0f;
        canvasGroup.alpha = 0f;
    }

    void Update()
    {
        time += Time.deltaTime;
        canvasGroup.alpha = Mathf.Clamp01((time - fadeInDelay) / kFadeInTime);
    }
}
