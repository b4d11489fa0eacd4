/*
 * Builds a grid of game entries and lays it out for the screen's orientation. In Start, it clones
 * the first child of the scroll content once for each definition and fills in each clone. Entries
 * without a store link are hidden, and the template is then destroyed. While the menu is open, it
 * listens for screen-property changes and switches between two rows with horizontal scrolling and
 * two columns with vertical scrolling, then asks the snap scroll view to rebuild. Opening hides
 * the ad banner; Close shows it again and pops the menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameEngineMoreGamesMenu : Menu
{
	/// <summary>
	/// Taken from this GameObject in Awake and played only by OnGetItClicked, so that button sounds
	/// different from the shared click used by the other handlers.
	/// </summary>
	AudioSource				audioSource;

	public ScrollRect       scrollRect;
	public RectTransform    entriesList;
	public GameEngineMoreGames prefabGameEngineMoreGames;

	/// <summary>
	/// Template entry, found in Start as the first child of the scroll content and destroyed at the
	/// end of Start. After that, this field refers to a destroyed object.
	/// </summary>
	public GameEngineMoreGamesEntry sourceEntry;

	public GridLayoutGroup gridLayoutGroup;

	public override void Awake()
	{
		audioSource = GetComponent<AudioSource>();
		base.Awake();
	}

	public override void Start()
	{
		base.Start();

		// Find source entry to clone from
		sourceEntry = scrollRect.content.GetChild(0).GetComponent<GameEngineMoreGamesEntry>();

		// Create an entry for each game
		foreach (GameEngineMoreGamesDefinition moreGamesDefinition in prefabGameEngineMoreGames.definitions)
		{
			// Each clone is parented with worldPositionStays false, so it takes layout-local
			// values rather than keeping a world position. The template is destroyed right after
			// the loop, so it never sits in the grid beside its clones.
			GameEngineMoreGamesEntry entry = Instantiate(sourceEntry.gameObject).GetComponent<GameEngineMoreGamesEntry>();
			entry.transform.SetParent(entriesList, false);
			entry.gameName = moreGamesDefinition.gameName;
			// The store link is resolved once here. An empty or null result hides the whole entry
			// further down.
			entry.link = moreGamesDefinition.storeLink.Get();
			entry.imagePreview.sprite = moreGamesDefinition.previewSprite;
			entry.labelDescription.text = moreGamesDefinition.gameName.ToUpper();

			// if no trailer then hide trailer button
			if (string.IsNullOrEmpty(moreGamesDefinition.trailerLink.Get()))
			{
				// A null or empty trailer link hides the play-video image and leaves the entry's
				// trailerLink unset.
				entry.imagePlayVideo.gameObject.SetActive(false);
			}
			else
			{
				entry.imagePlayVideo.gameObject.SetActive(true);
				entry.trailerLink = moreGamesDefinition.trailerLink.Get();
			}

			// Assume that if don't have a link it's exluded for our platform
			if (string.IsNullOrEmpty(entry.link))
			{
				// The entry stays in the hierarchy but inactive. Unity's layout groups skip
				// inactive children, so it takes no grid cell.
				entry.gameObject.SetActive(false);
			}
		}

		// Delete source entry
		DestroyImmediate(sourceEntry.gameObject);
	}

	public void OnScreenPropertiesChanged()
	{
		// Set layout based on landscape or portrait
		RectTransform scrollRectTransform = scrollRect.GetComponent<RectTransform>();

		// Landscape only when width is strictly greater, so a square screen takes the portrait
		// branch.
		if (Screen.width > Screen.height)
		{
			scrollRect.vertical = false;
			scrollRect.horizontal = true;

			gridLayoutGroup.constraint = GridLayoutGroup.Constraint.FixedRowCount;
			gridLayoutGroup.constraintCount = 2;
			// Three columns and two rows fill the viewport. For example, a 1200x600 scroll rect
			// gives 400x300 cells. Because startAxis is Vertical, cells fill down each two-row
			// column before moving right.
			gridLayoutGroup.cellSize = new Vector2(scrollRectTransform.rect.size.x / 3, scrollRectTransform.rect.size.y / 2);
			gridLayoutGroup.spacing = new Vector2(0, 0);
			gridLayoutGroup.startAxis = GridLayoutGroup.Axis.Vertical;
		}
		else
		{
			scrollRect.vertical = true;
			scrollRect.horizontal = false;

			gridLayoutGroup.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
			gridLayoutGroup.constraintCount = 2;
			// Two columns and three rows fill the viewport. For example, a 600x1200 scroll rect
			// gives 300x400 cells, filled left to right along each row.
			gridLayoutGroup.cellSize = new Vector2(scrollRectTransform.rect.size.x / 2, scrollRectTransform.rect.size.y / 3);
			gridLayoutGroup.spacing = new Vector2(0, 0);
			gridLayoutGroup.startAxis = GridLayoutGroup.Axis.Horizontal;
		}

		// Runs after every grid change so the snap view works from the new cell sizes and scroll
		// direction.
		scrollRect.GetComponent<GameEngineSnapScrollView>().RebuildContent();
	}

	public override void OnMenuOpen()
	{
		base.OnMenuOpen();
		// Subscribed here and removed in OnMenuClosed, so the layout follows rotations only while
		// this menu is open.
		GameEngine.screenPropertiesChanged += OnScreenPropertiesChanged;
		OnScreenPropertiesChanged();
		// Resets the scroll to the top on every open.
		scrollRect.verticalNormalizedPosition = 1.0f;
		GameEngineSingleton<GameEngineAnalytics>.Instance.DesignEvent ("Moregames:Show");
		// Repeats the layout and the scroll reset a tenth of a second later. The method is named
		// by string, so renaming FixupScroll silently breaks this call.
		Invoke("FixupScroll", 0.1f);
	}

	public void FixupScroll()
	{
		OnScreenPropertiesChanged();
		scrollRect.verticalNormalizedPosition = 1.0f;
	}

	public override void OnMenuOpened()
	{
		// The banner stays hidden until Close sets it back. OnMenuClosed does not restore it.
		GameEngineSingleton<GameEngineAds>.Instance.ForceHideBanner(true);
		base.OnMenuOpened();
	}

	public override void OnMenuClosed()
	{
		base.OnMenuClosed();
		GameEngine.screenPropertiesChanged -= OnScreenPropertiesChanged;
	}

	void Close()
	{
		GameEngineSingleton<GameEngineAds>.Instance.ForceHideBanner(false);
		// Finds the menu manager by object name on each call, so renaming that GameObject breaks
		// closing.
		MenuManager menuManager = GameObject.Find("MenuManager").GetComponent<MenuManager>();
		menuManager.PopMenu(false);
	}

	public void OnCloseClicked()
	{
		GameEngineSingleton<GameEngineAudio>.Instance.Click(false);
		Close();
	}

	public void OnGetItClicked(string url)
	{
		audioSource.Play();
		// The URL comes from the caller, typically an entry's store link.
		Application.OpenURL(url);
	}

	public void OnTrailersClicked()
	{
		GameEngineSingleton<GameEngineAudio>.Instance.Click(false);
		Application.OpenURL("https://youtu.be/exampleVideo?list=exampleTrailerList");
	}

	public void OnFacebookClicked()
	{
		GameEngineSingleton<GameEngineAudio>.Instance.Click(false);
		Application.OpenURL("https://www.facebook.com/Zendator");
	}

	public void EnsureVisible(GameEngineMoreGamesEntry entry)
	{
		Debug.Log("EnsureVisible " + entry.gameName);
		// Logs the entry's name, then hands the entry's transform to the snap scroll view with
		// both flags false.
		scrollRect.GetComponent<GameEngineSnapScrollView>().EnsureVisible(entry.transform, false, false);
	}
}
