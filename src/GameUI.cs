/*
 * Runs the in-game HUD. Init runs once, from Start or from OnEnable when a player exists. It pins
 * the pause button and score label, prepares a pool of floating score popups and subscribes to
 * game and player events. Score events refresh the total and spawn popups and combo labels. Before
 * each restart, popups are recycled and the tutorials to show are chosen from the level, the known
 * tutorials and a death counter. The class also derives the level number shown to the player.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameUI : SingletonBehaviour<GameUI>
{
	public const int TutorialRepeatDies = 2;

	private const int OnPlaceScoreZOffset = 4;

	/// <summary>
	/// Maps a level index to the tutorial for that level. HasTutorial also counts level 0.
	/// </summary>
	public static readonly Dictionary<int, TutorialType> TutorialLevel = new Dictionary<int, TutorialType> {
		  { 1, TutorialType.Dash }
		, { 2, TutorialType.Combo }
		, { 4, TutorialType.Task }
		, { 5, TutorialType.Health }
	};
	[System.NonSerialized]
	private static int[] _tutorialLevelIndexesSorted;

	private static readonly Range<float> ScoreScale = new Range<float>(1.05f, 1.1f);
	/// <summary>
	/// Maps a score gain onto 0–1 for the label pop. A delta of 5 gives 0, 200 gives 1 and 102.5
	/// gives 0.5, with values outside the range clamped.
	/// </summary>
	private static readonly Range<int> ScoreValues = new Range<int>(5, 200);

	public Transform OnPlaceScoreContainer;
	public PopupLabel ScoreLabel;

	public OnPlaceScore OnPlaceScorePrefab;

	public tk2dUIItem PauseButton;
	public GameObject InPauseHidden;
	public GameObject InPauseVisible;

	private int _onPlaceScoreZ;
	private bool _isInitialized;
	private int _tutorialDies;

	private Pool<OnPlaceScore> _onPlaceScorePool = new Pool<OnPlaceScore>(10);

	/// <summary>
	/// The -999 sentinel makes the next BeforeRestart treat the level as new; ResetLastLevel
	/// restores it.
	/// </summary>
	private int _prevPlayerLevelIndex = -999;
	private List<TutorialType> _tutorialsToShow = new List<TutorialType>();

	public int DisplayLevelIndex { get; private set; }

	/// <summary>
	/// Sorted lazily so queued tutorials come out in ascending level order (1, 2, 4, 5).
	/// </summary>
	private static int[] TutorialLevelIndexesSorted
	{
		get
		{
			if (_tutorialLevelIndexesSorted == null)
			{
				_tutorialLevelIndexesSorted = TutorialLevel.Keys.ToArray();
				System.Array.Sort(_tutorialLevelIndexesSorted);
			}

			return _tutorialLevelIndexesSorted;
		}
	}

	private void Start()
	{
		Init();
	}

	/// <summary>
	/// OnEnable can fire before Start. The _isInitialized guard in Init keeps the event handlers
	/// from being subscribed twice.
	/// </summary>
	private void OnEnable()
	{
		if (Game.Player != null)
		{
			Init();
			UpdateScore(false, 0);
			UpdateLevel();
		}
	}

	public void Init()
	{
		if (_isInitialized)
		{
			return;
		}

		TaskStatus.Instance.Hide();

		ScoreLabel.ScaleRange = ScoreScale;
		UpdateScore(false, 0);
		_onPlaceScorePool.Prepare(OnPlaceScorePrefab, OnPlaceScoreContainer, 5);

		var posAnchor = PauseButton.GetComponent<UIStaticAnchor>();
		posAnchor.UpdateAnchor(false, true);
		// The anchor is applied once and then disabled, so the position stays fixed afterwards.
		posAnchor.enabled = false;
		var sprite = PauseButton.GetComponent<tk2dSprite>();
		var cld = sprite.GetComponent<BoxCollider>();
		var b = sprite.GetBounds();
		cld.center = b.center;
		// The collider is 1.5 times the sprite bounds, so touches just outside the sprite still
		// register.
		cld.size = b.size * 1.5f;

		posAnchor = ScoreLabel.GetComponent<UIStaticAnchor>();
		posAnchor.UpdateAnchor(false, true);
		posAnchor.enabled = false;

		TaskContainer.Instance.Init();

		PauseButton.OnClick += PauseButton_OnClick;

		Game.Instance.BeforeRestart += Game_BeforeRestart;
		Game.Player.ScoreChanged += Player_ScoreChanged;
		Game.Player.LevelChanged += Player_LevelChanged;

		_isInitialized = true;
	}

	public void OnPauseClick()
	{
		SoundManager.Instance.PlayClick();
		PauseWindow.Instance.Show();
	}

	public void ResetLastLevel()
	{
		_prevPlayerLevelIndex = -999;
	}

	public bool HasTutorial(int levelIndex)
	{
		return levelIndex == 0 || TutorialLevel.ContainsKey(levelIndex);
	}

	/// <summary>
	/// For the main level list, the number is the index within the set, plus LevelCount for each
	/// earlier set in the same location, plus 1. Example: LevelCount 10, LevelIndex 23 and one
	/// earlier set in the same location give 3 + 10 + 1 = 14.
	/// </summary>
	private static int GetDisplayLevelIndex()
	{
		int displayLevelIndex;

		if (World.Levels == Consts.Levels.List)
		{
			displayLevelIndex = Game.Player.LevelIndex % Consts.LevelSet.LevelCount;

			var currentSet = Consts.LevelSet.GetByLevel(Game.Player.LevelIndex);
			var currentLocation = currentSet.LocationIndex;

			for (int i = 0; i < Consts.LevelSet.List.Length; i++)
			{
				if (Consts.LevelSet.List[i] == currentSet)
				{
					break;
				}

				if (Consts.LevelSet.List[i].LocationIndex == currentLocation)
				{
					displayLevelIndex += Consts.LevelSet.LevelCount;
				}
			}
		}
		else
		{
			displayLevelIndex = Game.Player.LevelIndex;
		}

		return displayLevelIndex + 1;
	}

	private void UpdateLevel()
	{
		DisplayLevelIndex = GetDisplayLevelIndex();
	}

	private void UpdateScore(bool animated, int delta)
	{
		ScoreLabel.Label.text = string.Format("^CFFFFFFFF{0}", UI.GetFormattedScore(Game.Player.Score));
		// Only gains pop the label; losses and refreshes just commit the text.
		if (animated && delta > 0)
		{
			ScoreLabel.Show(Mathf.InverseLerp(ScoreValues.Min, ScoreValues.Max, delta));
		}
		else
		{
			ScoreLabel.Label.Commit();
		}
	}

	private void ShowOnPlaceScore(string text, Color color, float scaleMultiplier)
	{
		bool isNew;
		var score = _onPlaceScorePool.Get(OnPlaceScorePrefab, OnPlaceScoreContainer, out isNew);
		score.Show(text, color, scaleMultiplier);

		// New pool objects each get a z 4 deeper than the last and a single completion
		// subscription. Reused objects keep theirs.
		if (isNew)
		{
			_onPlaceScoreZ += OnPlaceScoreZOffset;
			score.transform.ReplaceZLocal(_onPlaceScoreZ);
			score.AnimationCompleted += onPlaceScore_AnimationCompleted;
		}
	}

	private void Player_ScoreChanged(Player sender, ScoreChangedEventArgs e)
	{
		// The total updates only while the HUD is active; OnEnable refreshes it on return.
		if (gameObject.activeInHierarchy)
		{
			UpdateScore(true, e.TotalDelta);
		}

		if (!e.IsCombo && e.TotalDelta > 0)
		{
			// Multiplied gains show the base Delta as a popup plus a combo label. ShowCombo(0)
			// right afterwards calls Disable(false) on that label, so it plays its intro and then
			// blinks out.
			if (e.Multiplier > 1)
			{
				ShowOnPlaceScore(e.Delta.ToString(), e.Color, e.Quality == null ? 1 : e.Quality.ScoreSizeMultilplier);
				UICombo.Instance.ShowCombo(e.Multiplier);
				UICombo.Instance.ShowCombo(0);
			}
			else
			{
				ShowOnPlaceScore(e.TotalDelta.ToString(), e.Color, e.Quality == null ? 1 : e.Quality.ScoreSizeMultilplier);
			}
		}
	}

	private void onPlaceScore_AnimationCompleted(OnPlaceScore sender, System.EventArgs e)
	{
		_onPlaceScorePool.Free(sender);
	}

	private void Game_BeforeRestart(bool isInGame)
	{
		_onPlaceScorePool.FreeAll();

		// On a new level the counter starts at TutorialRepeatDies, so the increment below reaches
		// 3 and the level's tutorial shows on the first in-game restart. After that it shows every
		// second restart (counts 1, then 2).
		if (_prevPlayerLevelIndex != Game.Player.LevelIndex)
		{
			_prevPlayerLevelIndex = Game.Player.LevelIndex;
			_tutorialDies = isInGame ? TutorialRepeatDies : 0;
		}

		if (isInGame && !Game.Player.IsLevelPlateau)
		{
			_tutorialDies++;

			_tutorialsToShow.Clear();
			// Tutorials from earlier levels that are not yet known are queued on every such
			// restart.
			foreach (var levelIndex in TutorialLevelIndexesSorted)
			{
				if (levelIndex < Game.Player.LevelIndex && !Settings.KnownTutorials.Contains(TutorialLevel[levelIndex]))
				{
					_tutorialsToShow.Add(TutorialLevel[levelIndex]);
				}
			}

			TutorialType tutorial;
			if (TutorialLevel.TryGetValue(Game.Player.LevelIndex, out tutorial) && _tutorialDies >= TutorialRepeatDies)
			{
				_tutorialsToShow.Add(tutorial);
				_tutorialDies = 0;
			}

			if (_tutorialsToShow.Count > 0)
			{
				TutorialWindow.Instance.Show(_tutorialsToShow.ToArray());
			}
		}
	}

	public void Player_LevelChanged(Player sender, System.EventArgs e)
	{
		UpdateLevel();
	}

	private void PauseButton_OnClick()
	{
		OnPauseClick();
	}
}
