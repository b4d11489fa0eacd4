/*
 * Fills a tutorial dialog from the texts list and staggers each line's fade-in. OnMenuOpen assigns
 * texts to the children of contentRect in order. Unless alreadyShown is set, it hides both buttons
 * and schedules ShowButtons to run once the last non-empty line has started fading in.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DialogTutor : Dialog
{
    public bool alreadyShown;
    public bool enableBackToMenuButton;
    public string rightButtonText = string.Empty;
    public string leftButtonText = string.Empty;
    public List<string> texts;

    // Use this for initialization
    public override void OnMenuOpen()
    {
        base.OnMenuOpen();

        panelButtonLeft.gameObject.SetActive(enableBackToMenuButton);

        int i = 0;
        // Every child is hidden first, so children beyond texts.Count stay hidden when there are
        // fewer texts than child slots.
        foreach (RectTransform child in contentRect)
        {
            child.gameObject.SetActive(false);
        }
        float delta = 0;
        foreach (RectTransform child in contentRect)
        {
            if (texts.Count > i)
            {
                // Each line waits two seconds per earlier non-empty line. For texts A, empty, B
                // the delays are 0, 2 and 2, and delta ends at 2.
                child.GetComponent<TutorialText>().fadeInDelay = delta * 2;
                child.GetComponent<TutorialText>().labelText.text = texts[i];
                child.gameObject.SetActive(true);
                if (texts[i] == string.Empty)
                {
                    child.GetComponent<TutorialText>().backgroundImage.gameObject.SetActive(false);
                }
                else
                {
                    child.GetComponent<TutorialText>().backgroundImage.gameObject.SetActive(true);
                }
                if (!string.IsNullOrEmpty(texts[i]))
                {
                    delta++;
                }
            }
            i++;
        }

        // Disable until tutorial is completed
        if (!alreadyShown)
        {
            panelButtonRight.gameObject.SetActive(false);
            panelButtonLeft.gameObject.SetActive(false);
            // Invoke looks the method up by its name string, so renaming ShowButtons stops the
            // buttons from appearing without any error. With delta 2 from the example above, the
            // buttons appear after 4 seconds.
            Invoke("ShowButtons", delta * 2f);
        }
		else
		{
			panelButtonLeft.gameObject.SetActive(enableBackToMenuButton);
			panelButtonRight.gameObject.SetActive(true);
		}
    }

    public void ShowButtons()
    {
        panelButtonLeft.gameObject.SetActive(enableBackToMenuButton);
        panelButtonRight.gameObject.SetActive(true);
    }

    public override void OnMenuOpened()
    {
        base.OnMenuOpened();
    }

    public override void OnLeftButtonClicked()
    {
        base.OnLeftButtonClicked();
    }

    public override void OnMenuClosed()
    {
        base.OnMenuClosed();
    }
}
