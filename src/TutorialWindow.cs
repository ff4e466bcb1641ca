/*
 * Shows a run of tutorials, each a TutorialItem with several pages, stepping page by page and then
 * on to the next tutorial type until all are seen or the player skips. Show hides the game, picks
 * a background matching the current tile set and opens the first page; at the end it either
 * restarts the game or, when a return action was given, runs that action instead. Every tutorial
 * type reached is added to Settings.KnownTutorials and saved. Init lays out sample level items, an
 * arrow from the task icon to a level footer, the background and the detail text width.
 */
using UnityEngine;

public class TutorialWindow : WindowSingletonBehaviour<TutorialWindow>
{
    public tk2dTextMesh HeaderLabel;
	public tk2dSprite Background;
    public tk2dUIUpDownButton NextButton;
	public tk2dUIUpDownButton SkipButton;
    public tk2dSlicedSprite NextButtonDimensions;
	public tk2dSlicedSprite SkipButtonDimensions;
	public tk2dTextMesh DetailLabel;
	public tk2dTextMesh CharacterLabel;
	public tk2dTextMesh WaypointLabel;
	public tk2dTextMesh WarmPointLabel;
	public tk2dTextMesh ColdPointLabel;
	public tk2dTextMesh HealthLabel;
	public tk2dTextMesh BadLabel;
	public tk2dTextMesh PerfectLabel;

	public LevelItem ReviveLevelItem;
	public LevelItem TaskLevelItem;
	public tk2dSprite TaskIcon;
	public tk2dSprite TaskArrow;
	public Transform TaskArrowContainer;

	public TutorialItem[] Items;

    [System.NonSerialized]
    private bool _isInitialized;
	[System.NonSerialized]
	private int _activePageIndex;
	[System.NonSerialized]
	private TutorialItem _activeItem;
	[System.NonSerialized]
	private TutorialType[] _types;
	[System.NonSerialized]
	private int _activeTypeIndex;
	[System.NonSerialized]
	private System.Action _returnAction;

    public void Init()
    {
        if (_isInitialized)
			return;

		HeaderLabel.SetText(Locale.Tutorial.Header);
		SkipButton.Label.SetText(Locale.Tutorial.Skip);
		CharacterLabel.SetText(Locale.Tutorial.Character);
		WaypointLabel.SetText(Locale.Tutorial.Waypoint);
		WarmPointLabel.SetText(Locale.Tutorial.WarmPoint);
		ColdPointLabel.SetText(Locale.Tutorial.ColdPoint);
		HealthLabel.SetText(Locale.Tutorial.HealthWord);
		BadLabel.SetText(Locale.Tutorial.Bad);
		PerfectLabel.SetText(Locale.Tutorial.Perfect);

		TaskLevelItem.DisplayLevelIndex = 5;
		TaskLevelItem.Configure(1, false, false, true);
		TaskLevelItem.GetComponent<UIStaticAnchor>().UpdateAnchor(false, true);

		ReviveLevelItem.DisplayLevelIndex = 5;
		ReviveLevelItem.Configure(3, false, false, true);
		ReviveLevelItem.GetComponent<UIStaticAnchor>().UpdateAnchor(false, true);

		TaskIcon.transform.position = TaskContainer.Instance.Icon.transform.position;
		Bounds taskIconBounds = TaskIcon.GetBounds();
		Vector2 arrowStart = TaskIcon.transform.localPosition;
		arrowStart.x += taskIconBounds.size.x;
		arrowStart.y -= taskIconBounds.extents.y + 10 * Consts.UI.Scale;
		
		Vector2 arrowEnd = TaskLevelItem.Footer.transform.position;
		arrowEnd.x -= 10 * Consts.UI.Scale;
		arrowEnd.y -= TaskLevelItem.Footer.GetBounds().extents.y;
		Vector2 arrowDirection = arrowStart - arrowEnd;

		// Stretches the arrow so its width spans the two points, e.g. a 300-unit gap with a
		// 50-unit sprite gives scale 6.
		TaskArrow.scale = new Vector3(arrowDirection.magnitude / TaskArrow.GetWidth(), 1f, 1f);
		TaskArrowContainer.transform.localPosition = arrowEnd;
		TaskArrowContainer.transform.LookAt(TaskArrow.transform.position + Vector3.forward, arrowDirection);
		
		Vector2Int backTileSize = SingletonBehaviour<Background>.Instance.TilePrefabs[0].Size;
		// The larger ratio makes the tile cover the screen: a 1024x768 tile on 1280x720 gives
		// max(1.25, 0.9375) = 1.25, and the 960-unit height is centered at y -120.
		float backScale = Mathf.Max(UICamera.Width / (float)backTileSize.x, UICamera.Height / (float)backTileSize.y);
		Background.scale = new Vector3(backScale, backScale, 1f);
		Background.transform.ReplaceXYLocal((int)((UICamera.Width - backTileSize.x * backScale) * 0.5f), (int)((UICamera.Height - backTileSize.y * backScale) * 0.5f));

        SkipButton.uiItem.OnClick += SkipButton_OnClick;
        NextButton.uiItem.OnClick += NextButton_OnClick;
        SkipButton.GetComponent<UIStaticAnchor>().UpdateAnchor(false, true);
        NextButton.GetComponent<UIStaticAnchor>().UpdateAnchor(false, true);
		// Detail text wraps in the gap between the skip and next buttons, less 30 scaled units of
		// padding.
		DetailLabel.wordWrapWidth = (int)(NextButton.transform.localPosition.x - NextButtonDimensions.GetBounds().size.x - (SkipButton.transform.localPosition.x + SkipButtonDimensions.GetBounds().size.x) - 30 * Consts.UI.Scale);
        _isInitialized = true;
    }

	public override void OnBackClick()
	{
		SoundManager.Instance.PlayClick();
		// Back and Skip both end the whole tutorial run at once.
		GoToNextPage(true);
	}

    private void Start()
    {
        Init();
    }

	public void Show(params TutorialType[] types)
	{
		Show(null, types);
	}

	public void Show(System.Action returnAction, params TutorialType[] types)
	{
		_returnAction = returnAction;
		// Without a return action the tutorial runs before play, so music fades out here and the
		// game is shown again when it ends.
		if (_returnAction == null)
			MusicManager.Instance.FadeOutToPause();
		gameObject.SetActive(true);
		
		Game.Hide(false, true, false);

		Background background = SingletonBehaviour<Background>.Instance;
		int tileIndex = background.TileIndex < 0 ? 0 : background.TileIndex;
		tk2dSpriteCollectionData collection = background.TilePrefabs[tileIndex].Sprite.Collection;
		Background.SetSprite(collection, string.Format("{0}Tile", collection.name));
		_types = types;
		// Starting at -1 lets GoToNextType move to index 0, which sets the page index to -1 so the
		// next call opens page 0.
		_activeTypeIndex = -1;
		GoToNextType();
		GoToNextPage(false);
		UpdateNextButton(true);
		// Skip appears only when more than one page or type remains to go through.
		SkipButton.gameObject.SetActive(_activeItem.Pages.Length > 1 || _types.Length > 1);
	}

	private void UpdateNextButton(bool isInitial)
	{
		bool hasNextPage = _activePageIndex + 1 < _activeItem.Pages.Length || _activeTypeIndex + 1 < _types.Length;
		// After the first page the label changes only on reaching the last page, from Next to
		// Play.
		if (isInitial || !hasNextPage)
			NextButton.Label.SetText(hasNextPage ? Locale.Tutorial.Next : Locale.Tutorial.Play);
	}

	private void GoToNextType()
	{
		_activeTypeIndex++;
		// Items is indexed by the enum's integer value, so it must follow TutorialType order.
		TutorialType type = _types[_activeTypeIndex];
		_activeItem = Items[(int)type];
		_activePageIndex = -1;
		if (!Settings.KnownTutorials.Contains(type))
		{
			Settings.KnownTutorials.Add(type);
			Settings.Save();
		}
	}

	private void GoToNextPage(bool skip)
	{
		if (_activePageIndex >= 0)
			_activeItem.Pages[_activePageIndex].SetActive(false);
		_activePageIndex++;

		// && binds before ||; e.g. with two types of 3 pages each, passing page 2 of the first
		// type continues, while passing page 2 of the second ends the run.
		skip = skip || _activePageIndex >= _activeItem.Pages.Length && _activeTypeIndex + 1 >= _types.Length;
		if (skip)
		{
			gameObject.SetActive(false);
			if (_returnAction == null)
			{
				MusicManager.Instance.BeforeRestart(false);
				Game.Show();
			} 
			else
			{
				// Cleared after running so the action is used only once.
				_returnAction();
				_returnAction = null;
			}
		} 
		else 
		{
			// Past this tutorial's last page, GoToNextType resets the index to -1 and the
			// increment brings it to page 0 of the next type.
			if (_activePageIndex >= _activeItem.Pages.Length)
			{
				GoToNextType();
				_activePageIndex++;
			}

			UpdateNextButton(false);
			DetailLabel.SetText(Locale.Tutorial.GetDetail(_types[_activeTypeIndex], _activePageIndex));
			_activeItem.Pages[_activePageIndex].SetActive(true);
		}
	}

    private void NextButton_OnClick()
    {
        SoundManager.Instance.PlayClick();
        GoToNextPage(false);
    }

	private void SkipButton_OnClick()
	{
		OnBackClick();
	}
}
