using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sits on a ScrollRect: Reset puts a rebuilt list back at its start (top left), and the vertical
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
		scrollRect.normalizedPosition = new Vector2(0f, 1f);
	}
}
