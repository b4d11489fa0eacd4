using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sits on a ScrollRect: Reset stops its movement after the list is rebuilt, and the vertical
/// position is the ScrollRect's.
/// </summary>
public class GameEngineScrollView : MonoBehaviour
{
	private ScrollRect scrollRect_;

	private ScrollRect scrollRect
	{
		get
		{
			if (scrollRect_ == null)
			{
				scrollRect_ = GetComponent<ScrollRect>();
				if (scrollRect_ == null)
				{
					scrollRect_ = gameObject.AddComponent<ScrollRect>();
				}
			}
			return scrollRect_;
		}
	}

	public float verticalNormalizedPosition
	{
		get { return scrollRect.verticalNormalizedPosition; }
		set { scrollRect.verticalNormalizedPosition = value; }
	}

	public void Reset()
	{
		scrollRect.StopMovement();
	}
}
