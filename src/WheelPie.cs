/*
 * Holds one wheel segment's widgets and switches its colour between the premium colour and the one
 * captured in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class WheelPie : MonoBehaviour
{
	public Image imageKnob;
	public Text labelValue;
	public Image imageType;
	public Image imagePie;
	Color originalColor;
	public Color premiumColor;

	void Awake()
	{
		originalColor = imagePie.color;
	}

	public void SetOriginalColor()
	{
		imagePie.color = originalColor;
	}

	public void SetPremiumColor()
	{
		imagePie.color = premiumColor;
	}
}
