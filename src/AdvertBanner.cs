/*
 * Cycles a material's texture through a grid of rows by columns frames, stepping to the next frame
 * every timeBetweenScroll seconds and wrapping to frame 0 after the last one.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AdvertBanner : MonoBehaviour
{
	public int materialIndex;
	public int rows;
	public int columns;
	public bool scroll;
	public float timeBetweenScroll = 3;
	public float scrollTime = 1;

	public Material material;
	public float offsetY;
	public bool scrollDown;

	int parts;
	int currentPart;

	void Start()
	{
		offsetY = 0;

		// Writes go to the shared material, so every renderer that uses it changes too.
		material = GetComponent<MeshRenderer>().sharedMaterials[materialIndex];

		scrollDown = true;
		parts = rows * columns;

		ShowPart(0);
		InvokeRepeating("Scroll", timeBetweenScroll, timeBetweenScroll);
	}

	public void Scroll()
	{
		int nextPart = currentPart + 1;

		if(nextPart >= parts)
		{
			nextPart = 0;
		}

		ShowPart(nextPart);
	}

	public void ShowPart(int part)
	{
		currentPart = part;

		// With 3 columns, frame 4 gives row 1, column 1.
		int row = part / columns;
		int column = part % columns;

		ShowColumnAndRow(column, row);
	}

	public void ShowColumnAndRow(int column, int row)
	{
		material.mainTextureOffset = new Vector2((1.0f / columns) * column, (1.0f / rows) * row);
	}

	public void Update()
	{
	}
}
