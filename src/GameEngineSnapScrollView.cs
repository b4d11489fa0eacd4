using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pages through the active children of content one at a time and tells onPageChange which page
/// is shown, also after a ScrollTo from code.
/// </summary>
public class GameEngineSnapScrollView : MonoBehaviour
{
	public RectTransform content;

	public event Action<int, Transform> onPageChange;

	private readonly List<Transform> pages = new List<Transform>();
	private int currentPage = -1;

	/// <summary>
	/// Takes the pages anew after content's children changed.
	/// </summary>
	public void RebuildContent()
	{
		pages.Clear();
		foreach (Transform child in content)
		{
			if (child.gameObject.activeSelf)
			{
				pages.Add(child);
			}
		}
		currentPage = -1;
	}

	public void ScrollTo(int index, bool animated)
	{
		Show(index, true);
	}

	public void Next()
	{
		if (currentPage < pages.Count - 1)
		{
			Show(currentPage + 1, true);
		}
	}

	public void Previous()
	{
		if (currentPage > 0)
		{
			Show(currentPage - 1, true);
		}
	}

	/// <summary>
	/// Scrolls to the page that holds target, if it is not shown.
	/// </summary>
	public void EnsureVisible(Transform target, bool animated, bool notify)
	{
		for (int i = 0; i < pages.Count; i++)
		{
			if (target == pages[i] || target.IsChildOf(pages[i]))
			{
				if (i != currentPage)
				{
					Show(i, notify);
				}
				return;
			}
		}
	}

	private void Show(int index, bool notify)
	{
		if (pages.Count == 0)
		{
			return;
		}
		currentPage = Mathf.Clamp(index, 0, pages.Count - 1);
		Transform page = pages[currentPage];
		content.localPosition = new Vector3(-page.localPosition.x, content.localPosition.y, content.localPosition.z);
		if (notify && onPageChange != null)
		{
			onPageChange(currentPage, page);
		}
	}
}
