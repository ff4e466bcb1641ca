/*
 * Runs a settings panel that slides in from the right screen edge below the settings button, with
 * toggles for music, sound effects and vibration and a button that opens all tutorials. Init lays
 * out the four controls in a column, sizes the background to fit them and wires the click
 * handlers; Flip and Hide then animate the panel between its off-screen and visible x positions.
 * The slide is driven by the UI manager's input update event, which is subscribed only while a
 * slide runs. Control clicks are ignored until a slide finishes, and each toggle is saved to
 * Settings at once.
 */
using UnityEngine;

public class SettingsWindow : WindowSingletonBehaviour<SettingsWindow>
{
	public tk2dSlicedSprite Background;
	public tk2dSprite MusicControlSprite;
	public tk2dSprite SfxControlSprite;
	public tk2dSprite VibrationControlSprite;
	public tk2dUIItem TutorialButton;
	public tk2dUIItem MusicControl;
	public tk2dUIItem SfxControl;
	public tk2dUIItem VibrationControl;

	private const int ButtonOffset = 16;
	private const int BorderOffset = 30;
	/// <summary>
	/// Progress per second, so a full slide takes 0.3 seconds.
	/// </summary>
	private const float Speed = 10f / 3.0f;

	[System.NonSerialized]
	private bool _isInitialized;
	[System.NonSerialized]
	private int _invisibleX;
	[System.NonSerialized]
	private int _visibleX;
	[System.NonSerialized]
	private int _startX;
	[System.NonSerialized]
	private int _endX;
	[System.NonSerialized]
	private float _lerp;
	[System.NonSerialized]
	private bool _isShowing;
	[System.NonSerialized]
	private TutorialType[] _allTutorials;

	public void Init()
	{
		if (_isInitialized)
			return;

		_allTutorials = (TutorialType[])System.Enum.GetValues(typeof(TutorialType));

		Bounds controlBounds = MusicControlSprite.GetBounds();
		int buttonOffset = (int)(ButtonOffset * Consts.UI.Scale);
		int borderOffset = (int)(BorderOffset * Consts.UI.Scale);
		Bounds buttonBounds = UI.Instance.SettingsButtonSprite.GetBounds();
		Vector3 buttonLocalPosition = UI.Instance.SettingsButtonSprite.transform.localPosition;

		// Height fits four controls, three gaps and two borders, converted from world units to
		// sprite texels.
		Background.dimensions = new Vector2(1000, ((4 * controlBounds.size.y) + (3 * buttonOffset) + (2 * borderOffset)) / Background.CurrentSprite.texelSize.y);
	
		// Example: button at Width-50 with half width 40 gives controlX -90; control half width 60
		// and border 30 give backgroundX 180, and controlX becomes 90, one border plus half a
		// control from the panel's left edge.
		int controlX = (int)(buttonLocalPosition.x - UICamera.Width - buttonBounds.extents.x);
		int backgroundX = (int)(-controlX + controlBounds.extents.x + borderOffset);
		controlX += backgroundX;

		MusicControlSprite.transform.ReplaceXYLocal(controlX, -borderOffset - controlBounds.extents.y);
		SfxControlSprite.transform.ReplaceXYLocal(controlX, -borderOffset - buttonOffset - controlBounds.size.y - controlBounds.extents.y);
		VibrationControlSprite.transform.ReplaceXYLocal(controlX, -borderOffset - (2 * buttonOffset) - (2 * controlBounds.size.y) - controlBounds.extents.y);
		TutorialButton.transform.ReplaceXYLocal(controlX, -borderOffset - (3 * buttonOffset) - (3 * controlBounds.size.y) - controlBounds.extents.y);

		// Hidden is the right screen edge; visible is that edge minus the panel width.
		_invisibleX = UICamera.Width;
		_visibleX = UICamera.Width - backgroundX;

		// The panel top sits one button height below the button's center, raised by 10 scaled
		// units.
		transform.ReplaceXYLocal(_invisibleX, buttonLocalPosition.y - buttonBounds.size.y + (int)(10 * Consts.UI.Scale));

		UpdateMusic();
		UpdateSfx();
		UpdateVibration();

		MusicControl.OnClick += MusicControl_OnClick;
		SfxControl.OnClick += SfxControl_OnClick;
		VibrationControl.OnClick += VibrationControl_OnClick;
		TutorialButton.OnClick += TutorialButton_OnClick;

		_isInitialized = true;
	}

	public override void OnBackClick()
	{
	}

	public void Flip()
	{
		if (_isShowing)
		{
			Hide(false);
		}
		else
		{
			_isShowing = true;

			// Starting from the current x when already active lets a show reverse a running hide
			// without a jump.
			_lerp = 0;
			if (gameObject.activeSelf)
				_startX = (int)transform.localPosition.x;
			else
				_startX = _invisibleX;
			_endX = _visibleX;
			gameObject.SetActive(true);
			UpdatePosition(0f);

			// Removing first keeps the handler from being attached twice when a hide slide is
			// still subscribed.
			tk2dUIManager.Instance.OnInputUpdate -= tk2dUIManager_OnInputUpdate;
			tk2dUIManager.Instance.OnInputUpdate += tk2dUIManager_OnInputUpdate;
		}
	}

	public void Hide(bool immediate)
	{
		_isShowing = false;
		// Unsubscribing before the active check stops any slide, even for an inactive panel.
		tk2dUIManager.Instance.OnInputUpdate -= tk2dUIManager_OnInputUpdate;
		if (!gameObject.activeSelf)
			return;

		if (immediate)
		{
			gameObject.SetActive(false);
		}
		else
		{
			_lerp = 0;
			_startX = (int)transform.localPosition.x;
			_endX = _invisibleX;
			UpdatePosition(0f);

			tk2dUIManager.Instance.OnInputUpdate += tk2dUIManager_OnInputUpdate;
		}
	}

	private void UpdatePosition(float deltaTime)
	{
		_lerp += deltaTime * Speed;
		// SmoothStep eases x and clamps progress to 1, so an overshooting frame lands exactly on
		// _endX; e.g. _lerp 0.5 gives the midpoint.
		transform.ReplaceXLocal(Mathf.SmoothStep(_startX, _endX, _lerp));
		if (_lerp >= 1f)
		{
			tk2dUIManager.Instance.OnInputUpdate -= tk2dUIManager_OnInputUpdate;
			if (!_isShowing)
				gameObject.SetActive(false);
		}
	}

	private void UpdateSfx()
	{
		SfxControlSprite.SetSprite(Settings.IsSfxOn ? "SfxOn" : "SfxOff");
		SoundManager.Instance.GlobalMute(!Settings.IsSfxOn, !PauseWindow.Instance.gameObject.activeSelf);
	}

	private void UpdateMusic()
	{
		MusicControlSprite.SetSprite(Settings.IsMusicOn ? "MusicOn" : "MusicOff");
		MusicManager.Instance.Mute(!Settings.IsMusicOn);
	}

	private void UpdateVibration()
	{
		VibrationControlSprite.SetSprite(Settings.IsVibrationOn ? "VibrationOn" : "VibrationOff");
	}

	private void tk2dUIManager_OnInputUpdate()
	{
		UpdatePosition(tk2dUITime.deltaTime);
	}

	private void SfxControl_OnClick()
	{
		// _lerp below 1 means a slide is running or the panel was never shown, and the click is
		// dropped.
		if (_lerp < 1f)
			return;

		SoundManager.Instance.PlayClick();
		Settings.IsSfxOn = !Settings.IsSfxOn;
		UpdateSfx();
		Settings.Save();
	}

	private void MusicControl_OnClick()
	{
		if (_lerp < 1f)
			return;

		SoundManager.Instance.PlayClick();
		Settings.IsMusicOn = !Settings.IsMusicOn;
		UpdateMusic();
		Settings.Save();
	}

	private void VibrationControl_OnClick()
	{
		if (_lerp < 1f)
			return;

		SoundManager.Instance.PlayClick();
		Settings.IsVibrationOn = !Settings.IsVibrationOn;
		UpdateVibration();
		Settings.Save();
	}

	private void TutorialButton_OnClick()
	{
		if (_lerp < 1f)
			return;

		SoundManager.Instance.PlayClick();
		Hide(true);
		
		System.Action returnAction;
		// The return action reopens whichever of the main or pause window was open, with the
		// settings button; with neither open the panel stays hidden and no tutorial is shown.
		if (MainWindow.Instance.gameObject.activeSelf)
		{
			returnAction = ReturnToMainWindow;
			MainWindow.Instance.gameObject.SetActive(false);
		} 
		else if (PauseWindow.Instance.gameObject.activeSelf)
		{
			PauseWindow.Instance.gameObject.SetActive(false);
			returnAction = ReturnToPauseWindow;
		} 
		else
		{
			Debug.LogError("Unknown active window for settings");
			return;
		}

		UI.Instance.SettingsButton.gameObject.SetActive(false);
		// _allTutorials holds every TutorialType value, so all tutorials are shown in order of
		// their values.
		TutorialWindow.Instance.Show(returnAction, _allTutorials);
	}

	private void ReturnToMainWindow()
	{
		MainWindow.Instance.gameObject.SetActive(true);
		UI.Instance.SettingsButton.gameObject.SetActive(true);
	}

	private void ReturnToPauseWindow()
	{
		PauseWindow.Instance.gameObject.SetActive(true);
		UI.Instance.SettingsButton.gameObject.SetActive(true);
	}
}
