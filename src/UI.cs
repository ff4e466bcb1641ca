/*
 * A singleton that owns the shared screen-level UI objects (input blocker, wait screen and
 * settings button) and passes the Escape key to whichever window is open. ExchangeWindows switches
 * between two windows with an animation: it subscribes a closure to the tk2d UI input update, and
 * each update scales and fades the window on top until the transition finishes. It keeps input and
 * back handling blocked for the whole transition, then hides the old window and calls
 * OnExchangeComplete on the new one. Init must run before the settings button works, because it
 * anchors the button, initialises the settings window and hooks up the click handler, and repeat
 * calls do nothing.
 */
using System;
using UnityEngine;


/// <summary>
/// UI.
/// </summary>
public class UI : SingletonBehaviour<UI>
{
	/// <summary>
	/// Scale the top window grows to when moving forward, or starts from when going back.
	/// </summary>
	private const float MaxWindowScale = 30f;
	/// <summary>
	/// Progress gained per second of UI time, so a transition lasts about 0.5 s (1 / 2).
	/// </summary>
	private const float TransitionSpeed = 2f;


	/// <summary>
	/// Initialization flag.
	/// </summary>
	[NonSerialized]
	private bool _isInitialized;
	/// <summary>
	/// Input blocker.
	/// </summary>
	public GameObject InputBlocker;
	/// <summary>
	/// The camera.
	/// </summary>
	public Transform Camera;
	/// <summary>
	/// Wait screen.
	/// </summary>
	public GameObject WaitScreen;
	/// <summary>
	/// Settings button.
	/// </summary>
	public tk2dUIItem SettingsButton;
	/// <summary>
	/// Settings button sprite.
	/// </summary>
	public tk2dSprite SettingsButtonSprite;

	/// <summary>
	/// Determines if can handle back button
	/// </summary>
	[NonSerialized]
	private static bool _canHandleBackButton = true;



	/// <summary>
	/// Determines if can handle back button
	/// </summary>
	public static bool CanHandleBackButton
	{
		// Returns false while the input blocker or the wait screen is active, whatever the stored
		// flag says.
		get
		{
            return _canHandleBackButton && !UI.Instance.InputBlocker.gameObject.activeSelf && !UI.Instance.WaitScreen.activeSelf;
		}
		set
		{
			_canHandleBackButton = value;
		}
	}



	/// <summary>
	/// Shows wait screen.
	/// </summary>
	public static void ShowWaitScreen()
	{
		UI.Instance.WaitScreen.SetActive(true);
	}
	/// <summary>
	/// Hides wait screen.
	/// </summary>
	public static void HideWaitScreen()
	{
        UI.Instance.WaitScreen.SetActive(false);
	}
	/// <summary>
	/// Exchanges windows.
	/// </summary>
	/// <param name="show">The window to show.</param>
	/// <param name="hide">The window to hide.</param>
	/// <param name="isForward">Determines the direction of the transition.</param>
	public static void ExchangeWindows<T, V>(WindowSingletonBehaviour<T> show, WindowSingletonBehaviour<V> hide, bool isForward) where T : CachedBehaviour where V : CachedBehaviour
	{
		float startScale, endScale;
		Transform topTransform;
		float startAlphaDefault, endAplhaDefault;



        // Back handling is cleared here and only set again once the transition completes.
        CanHandleBackButton = false;

        // The blocker's earlier state is remembered so that finishing restores it instead of
        // always switching it off.
        bool prevInputBlockerActive = UI.Instance.InputBlocker.activeSelf;
        UI.Instance.InputBlocker.SetActive(true);


        show.transform.localScale = Vector3.one;
		Transform otherTransform;
		// Forward: the outgoing window stays on top and grows from its current scale to 30 while
		// fading out. Backward: the incoming window starts at 30 and shrinks to 1 while fading in.
		if (isForward)
		{
			topTransform = hide.transform;
			otherTransform = show.transform;
			startScale = hide.transform.localScale.x;
			endScale = MaxWindowScale;

			startAlphaDefault = 1.0f;
			endAplhaDefault = 0.0f;
		}
		else
		{
			topTransform = show.transform;
			otherTransform = hide.transform;
			startScale = MaxWindowScale;
			endScale = 1.0f;

			startAlphaDefault = 0.0f;
			endAplhaDefault = 1.0f;
		}

		// Places the animated window at z -300 and the other at 300, which fixes their depth order
		// for the transition.
		topTransform.ReplaceZLocal(-300.0f);
		otherTransform.ReplaceZLocal( 300.0f);



		float lerp = 0.0f;

		// Declared before the lambda is assigned, so the lambda can use this variable to
		// unsubscribe itself.
		Action inputUpdate = null;



		// Inactive children are included (true), so their alpha is also saved and animated.
		tk2dBaseSprite[] sprites = topTransform.GetComponentsInChildren<tk2dBaseSprite>(true);
		float[] spritesOriginalAlpha = new float[sprites.Length];
		for (int i = 0; i < sprites.Length; i++)
		{
			spritesOriginalAlpha[i] = sprites[i].color.a;
		}

		tk2dTextMesh[] labels = topTransform.GetComponentsInChildren<tk2dTextMesh>(true);
		float[] labelsOriginalAlpha = new float[labels.Length];
		for (int i = 0; i < labels.Length; i++)
		{
			labelsOriginalAlpha[i] = labels[i].color.a;
		}



		inputUpdate = () =>
			{
				// SmoothStep clamps its input, so any lerp of 1 or more gives exactly the end
				// values.
				lerp += tk2dUITime.deltaTime * TransitionSpeed;

				float scale = Mathf.SmoothStep(startScale, endScale, lerp);
				topTransform.localScale = new Vector3(scale, scale, 1.0f);


				float alphaDefault = Mathf.SmoothStep(startAlphaDefault, endAplhaDefault, lerp);

				for (int i = 0; i < sprites.Length; i++)
				{
					Color c = sprites[i].color;
					// A sprite whose saved alpha equals the default start value follows the shared
					// curve. Other sprites fade from their own alpha, for example 0.5 → 0 going
					// forward. Going back, a sprite saved at 0.5 rises 0 → 0.5, and one saved at 1
					// uses the shared 0 → 1 curve.
					if (isForward)
					{
						if (spritesOriginalAlpha[i] == startAlphaDefault)
						{
							c.a = alphaDefault;
						}
						else
						{
							c.a = Mathf.SmoothStep(spritesOriginalAlpha[i], endAplhaDefault, lerp);
						}
					}
					else
					{
						if (spritesOriginalAlpha[i] == endAplhaDefault)
						{
							c.a = alphaDefault;
						}
						else
						{
							c.a = Mathf.SmoothStep(startAlphaDefault, spritesOriginalAlpha[i], lerp);
						}
					}

					sprites[i].color = c;
				}

				for (int i = 0; i < labels.Length; i++)
				{
					Color c = labels[i].color;
					if (isForward)
					{
						if (labelsOriginalAlpha[i] == startAlphaDefault)
						{
							c.a = alphaDefault;
						}
						else
						{
							c.a = Mathf.SmoothStep(labelsOriginalAlpha[i], endAplhaDefault, lerp);
						}
					}
					else
					{
						if (labelsOriginalAlpha[i] == endAplhaDefault)
						{
							c.a = alphaDefault;
						}
						else
						{
							c.a = Mathf.SmoothStep(startAlphaDefault, labelsOriginalAlpha[i], lerp);
						}
					}
					labels[i].color = c;
					// A text mesh needs Commit after its color changes so that the new alpha
					// reaches the mesh.
					labels[i].Commit();
				}


				// Finishes the transition: it restores the blocker, hides the old window and
				// removes this handler so it stops running.
				if (lerp >= 1.0f) {
                    UI.Instance.InputBlocker.SetActive(prevInputBlockerActive);

					hide.gameObject.SetActive(false);
                    tk2dUIManager.Instance.OnInputUpdate -= inputUpdate;


					// Going forward, the faded-out window is the one being hidden. Its saved
					// alphas and unit scale are put back so it looks normal the next time it is
					// shown. Going back, the top window already ends at scale 1 with its original
					// alphas.
					if (isForward)
					{
						for (int i = 0; i < sprites.Length; i++)
						{
							Color c = sprites[i].color;
							c.a = spritesOriginalAlpha[i];
							sprites[i].color = c;
						}

						for (int i = 0; i < labels.Length; i++)
						{
							Color c = labels[i].color;
							c.a = labelsOriginalAlpha[i];
							labels[i].color = c;
							labels[i].Commit();
						}

						topTransform.localScale = Vector3.one;
					}

                    show.OnExchangeComplete();

                    CanHandleBackButton = true;
                }
			};

        tk2dUIManager.Instance.OnInputUpdate += inputUpdate;
    }
    /// <summary>
    /// "##,0" groups thousands and always prints at least one digit, for example 1234567 →
    /// "1,234,567" and 0 → "0". The separator follows the current culture.
    /// </summary>
    public static string GetFormattedScore(int score)
    {
        return score.ToString("##,0");
    }

	/// <summary>
	/// Init instance.
	/// </summary>
	public void Init()
	{
		// Guards against a second call adding the click handler again.
		if (_isInitialized)
		{
			return;
		}



		this.SettingsButton.GetComponent<UIStaticAnchor>().UpdateAnchor(false);



        SettingsWindow.Instance.Init();



		this.SettingsButton.OnClick += this.SettingsButton_OnClick;



        _isInitialized = true;
	}
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
		// The checks run in a fixed priority order, and only the first active window gets the back
		// click. If no listed window is open but World is active, Escape pauses the game.
		if (CanHandleBackButton && Input.GetKeyDown(KeyCode.Escape))
		{
            if (MessageWindow.Instance.gameObject.activeSelf)
            {
                MessageWindow.Instance.OnBackClick();
			}
            else if (PauseWindow.Instance.gameObject.activeSelf)
            {
                PauseWindow.Instance.OnBackClick();
			}
            else if (MainWindow.Instance.gameObject.activeSelf)
            {
                MainWindow.Instance.OnBackClick();
			}
            else if (RateUsWindow.Instance.gameObject.activeSelf)
			{
                RateUsWindow.Instance.OnBackClick();
			}
			else if (OfferWindow.Instance.gameObject.activeSelf)
			{
				OfferWindow.Instance.OnBackClick();
			}
            else if (StoreWindow.Instance.gameObject.activeSelf)
			{
                StoreWindow.Instance.OnBackClick();
            }
            else if (LocationSelectWindow.Instance.gameObject.activeSelf)
			{
                LocationSelectWindow.Instance.OnBackClick();
			}
            else if (LevelSelectWindow.Instance.gameObject.activeSelf)
            {
                LevelSelectWindow.Instance.OnBackClick();
			}
            else if (TutorialWindow.Instance.gameObject.activeSelf)
            {
                TutorialWindow.Instance.OnBackClick();
			}
			else if (LevelResultWindow.Instance.gameObject.activeSelf)
			{
                LevelResultWindow.Instance.OnBackClick();
			}
			else if (AnimatedTutorialWindow.Instance.gameObject.activeSelf)
			{
                AnimatedTutorialWindow.Instance.OnBackClick();
			}
			else if (World.Instance.gameObject.activeSelf)
			{
                GameUI.Instance.OnPauseClick();
			}
		}
    }
    /// <summary>
    /// Plays the click sound and toggles the settings window.
    /// </summary>
    private void SettingsButton_OnClick()
    {
        SoundManager.Instance.PlayClick();

        SettingsWindow.Instance.Flip();
    }
}
