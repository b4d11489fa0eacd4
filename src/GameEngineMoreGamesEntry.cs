using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One game in the more-games menu; its buttons open the store or trailer link, and a controller
/// selection inside it scrolls it into view.
/// </summary>
public class GameEngineMoreGamesEntry : MonoBehaviour
{
	public string gameName;
	public string link;
	public string trailerLink;
	public Image imagePreview;
	public Text labelDescription;
	public Image imagePlayVideo;

	void Update()
	{
		GameObject selected = GameEngineInput.Instance.justSelectedGameObject;
		if (selected != null && selected.transform.IsChildOf(transform))
		{
			GetComponentInParent<GameEngineMoreGamesMenu>().EnsureVisible(this);
		}
	}

	public void OnGetItClicked()
	{
		GetComponentInParent<GameEngineMoreGamesMenu>().OnGetItClicked(link);
	}

	public void OnTrailerClicked()
	{
		GetComponentInParent<GameEngineMoreGamesMenu>().OnGetItClicked(trailerLink);
	}
}
