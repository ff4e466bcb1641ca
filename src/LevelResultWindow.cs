/*
 * Shows the end-of-level result after a successful run or after the player dies, then plays an
 * animated reveal of it. Show works out which of the three droid rewards were earned and reads or
 * updates the high score. It then starts ShowCoroutine, which drops the background curtain, scales
 * it open and fades the content in. On success it also flies the earned droids into place and
 * stamps stickers, while ScoreCoroutine counts the score up in parallel; on failure it stamps the
 * failed sticker. Init runs once, lazily from Show, and wires every event handler, including the
 * death handler that calls Show. The input blocker stays on from the start of the reveal until its
 * last step, and clicking it speeds up the score count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelResultWindow : WindowSingletonBehaviour<LevelResultWindow>
{
    /// <summary>
    /// Number of failures on levels other than index 0 (with the game not bought) that triggers a
    /// full-screen ad, after which the counter resets; for example, the fourth such failure shows
    /// the ad.
    /// </summary>
    private const int FailsFullScreenBanner = 4;

    [SerializeField]
    private tk2dUIUpDownButton _storeButton;

    [SerializeField]
    private ParticleSystem[] _droidParticles;

    [SerializeField]
    private ParticleSystem _scoreParticles;

    [SerializeField]
    private ParticleSystem _reviveBonusParticles;

    [SerializeField]
    private ParticleSystem _highScoreParticles;

    [SerializeField]
    private tk2dSlicedSprite _background;

    [SerializeField]
    private DroidReceiveDetail[] _inactiveDroids;

    [SerializeField]
    private tk2dSprite[] _activeDroids;

    [SerializeField]
    private tk2dUIUpDownButton _levelsButton;

    [SerializeField]
    private tk2dUIUpDownButton _restartButton;

    [SerializeField]
    private tk2dUIUpDownButton _tutorialButton;

    [SerializeField]
    private tk2dUIUpDownButton _nextLevelButton;

    [SerializeField]
    private tk2dUIUpDownButton _reviveButton;

    [SerializeField]
    private tk2dTextMesh _scoreLabel;

    [SerializeField]
    private tk2dTextMesh _scoreHeaderLabel;

    [SerializeField]
    private tk2dTextMesh _highScoreLabel;

    [SerializeField]
    private tk2dTextMesh _highScoreHeaderLabel;

    [SerializeField]
    private tk2dSprite _reviveBonus;

    [SerializeField]
    private tk2dTextMesh _reviveBonusLabel;

    [SerializeField]
    private tk2dSprite _levelClearBackground;

    [SerializeField]
    private tk2dTextMesh _levelClearLabel;

    [SerializeField]
    private tk2dSprite _levelFailedBackground;

    [SerializeField]
    private tk2dTextMesh _levelFailedLabel;

    [SerializeField]
    private tk2dSprite _levelsUnlockedBackground;

    [SerializeField]
    private tk2dTextMesh _levelsUnlockedLabel;

    [SerializeField]
    private GameObject _content;

    [SerializeField]
    private tk2dBaseSprite[] _colorableSprites;

    [SerializeField]
    private tk2dTextMesh[] _colorableLabels;

    [SerializeField]
    private tk2dTextMesh _reviveCountLabel;

    [SerializeField]
    private tk2dSlicedSprite _reviveCountBackground;

    [SerializeField]
    private HelpBalloon _reviveHelpBalloon;

    /// <summary>
    /// Indices of earned droid rewards: 0 is added on success, 1 when the level task was completed
    /// and 2 when the plateau task was completed. It is rebuilt on each Show, and ShowCoroutine
    /// animates only the active droids whose index is in this list.
    /// </summary>
    [NonSerialized]
    private readonly List<int> _droidsReceived = new List<int>(3);

    /// <summary>
    /// Guards Init so handlers are subscribed only once; subscribing again would make each handler
    /// run twice per event.
    /// </summary>
    [NonSerialized]
    private bool _isInitialized;

    /// <summary>
    /// Kept from the last Show so that Restart knows whether the finished run was a success.
    /// </summary>
    [NonSerialized]
    private bool _isSuccess;

    /// <summary>
    /// Real-time seconds when the revive help balloon was last shown. Starting far in the past lets
    /// the first qualifying failure show it; after that it shows again only once more than 180
    /// seconds have passed.
    /// </summary>
    [NonSerialized]
    private float _lastReviveHelpShownTime = -99999f;

    /// <summary>
    /// This and the following EndPos/EndEuler pairs hold each sticker's scene-layout position and z
    /// rotation, captured once in Init; StickerCoroutine flies each sticker from screen centre back
    /// to these values.
    /// </summary>
    [NonSerialized]
    private Vector2 _levelsUnlockedEndPos;

    [NonSerialized]
    private float _levelsUnlockedEndEuler;

    [NonSerialized]
    private Vector2 _levelFailedEndPos;

    [NonSerialized]
    private float _levelFailedEndEuler;

    [NonSerialized]
    private Vector2 _levelClearEndPos;

    [NonSerialized]
    private float _levelClearEndEuler;

    [NonSerialized]
    private Vector2 _reviveBonusEndPos;

    [NonSerialized]
    private float _reviveBonusEndEuler;

    /// <summary>
    /// Scales the count-up speed in ScoreCoroutine. Show resets it to 1, and a click on the input
    /// blocker while the window is active sets it to 10.
    /// </summary>
    [NonSerialized]
    private float _scoreSpeedMutlipier = 1f;

    /// <summary>
    /// Counts failures on non-first levels while the game is not bought; compared against
    /// FailsFullScreenBanner.
    /// </summary>
    [NonSerialized]
    private int _notFirstLevelDies;

    /// <summary>
    /// The curtain starts as a thin strip at 11% height, pulses to the middle scale when a sticker
    /// lands, and settles at full size.
    /// </summary>
    private static readonly Vector3 BackgroundStartScale = new Vector3(1f, 0.11f, 1f);
    private static readonly Vector3 BackgroundMiddleScale = new Vector3(0.95f, 0.95f, 0.95f);
    private static readonly Vector3 BackgroundEndScale = Vector3.one;

    #region Public Methods

    /// <summary>
    /// Earned droids and the score come from Game.Player. The delay is not applied here:
    /// ShowCoroutine waits that many seconds before the curtain drops, for example 0.92 s after
    /// death.
    /// </summary>
    public void Show(bool isSuccess, bool isNewLevelsUnlocked, bool isReviveReceived, float delay)
    {
        Init();
        _isSuccess = isSuccess;

        // Success offers the next level; failure offers revive, and also the tutorial button when
        // the current level has one.
        _nextLevelButton.gameObject.SetActive(isSuccess);
        _reviveButton.gameObject.SetActive(!isSuccess);
        _tutorialButton.gameObject.SetActive(!isSuccess && GameUI.Instance.HasTutorial(Game.Player.LevelIndex));

        _droidsReceived.Clear();
        _scoreSpeedMutlipier = 1f;

        if (isSuccess)
        {
            _droidsReceived.Add(0);
        }

        if (Game.Player.IsCompletedLevelTask)
        {
            _droidsReceived.Add(1);
        }

        if (Game.Player.IsCompletedPlateauTask)
        {
            _droidsReceived.Add(2);
        }

        // Every placeholder shows its task text. The flag is true only for a task that was
        // completed on a failed run; droid 0 always gets false.
        _inactiveDroids[0].Configure(Locale.Game.GetToThePortal, false);
        _inactiveDroids[1].Configure(Locale.Task.Get(World.Levels[Game.Player.LevelIndex].Task), !isSuccess && Game.Player.IsCompletedLevelTask);
        _inactiveDroids[2].Configure(Locale.Task.Get(World.Levels[Game.Player.LevelIndex].Plateau.Task), !isSuccess && Game.Player.IsCompletedPlateauTask);

        bool isNewHighScore;
        int highScore;

        if (isSuccess)
        {
            // On success the score goes to Settings.UpdateHighScore, which gives back the high
            // score to display and reports through the out parameter whether this score set it.
            highScore = Settings.UpdateHighScore(Game.Player.LevelIndex, Game.Player.Score, out isNewHighScore);

            _levelClearLabel.SetText(string.Format("{0} {1} clear", Locale.Game.Level, GameUI.Instance.DisplayLevelIndex));
        }
        else
        {
            // A failed run never sets a new high score. The stored value is shown instead, or 0
            // when the level has none, which later keeps the high score header hidden.
            isNewHighScore = false;

            UpdateReviveCountLabel();

            if (!Settings.LevelHighScores.TryGetValue(Game.Player.LevelIndex, out highScore))
            {
                highScore = 0;
            }
        }

        // The pause button is hidden while the result is up; Hide turns it back on.
        GameUI.Instance.PauseButton.gameObject.SetActive(false);

        // The object must be active before StartCoroutine, since Unity cannot start a coroutine on
        // an inactive GameObject.
        gameObject.SetActive(true);

        // Without a purchase, every failure shows a banner. Failures on levels other than index 0
        // are also counted, and each fourth one shows the wait screen and a full-screen ad;
        // AdUtility_FullScreenAdFinished then hides the wait screen.
        if (!isSuccess && !Settings.IsGameBought)
        {
            if (Game.Player.LevelIndex != 0)
            {
                _notFirstLevelDies++;

                if (_notFirstLevelDies >= FailsFullScreenBanner)
                {
                    _notFirstLevelDies = 0;
                    UI.ShowWaitScreen();
                    AdUtility.ShowFullScreen();
                }
            }

            AdUtility.ShowBanner();
        }

        StartCoroutine(ShowCoroutine(Game.Player.Score, highScore,
            isNewHighScore, isSuccess, isNewLevelsUnlocked, isReviveReceived, delay));
    }

    public void Hide()
    {
        AdUtility.HideBanner();

        gameObject.SetActive(false);
        GameUI.Instance.PauseButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Must run before any animation moves the stickers, because it records their layout positions
    /// as animation end points; Show calls it first for that reason.
    /// </summary>
    public void Init()
    {
        if (_isInitialized)
            return;

        _isInitialized = true;

        // Only x is centred here; y is driven by the curtain drop in ShowCoroutine.
        transform.ReplaceXLocal(UICamera.Center.x);

        _reviveBonusEndPos = _reviveBonus.transform.localPosition;
        _reviveBonusEndEuler = _reviveBonus.transform.localEulerAngles.z;

        _levelClearEndPos = _levelClearBackground.transform.localPosition;
        _levelClearEndEuler = _levelClearBackground.transform.localEulerAngles.z;

        _levelFailedEndPos = _levelFailedBackground.transform.localPosition;
        _levelFailedEndEuler = _levelFailedBackground.transform.localEulerAngles.z;

        _levelsUnlockedEndPos = _levelsUnlockedBackground.transform.localPosition;
        _levelsUnlockedEndEuler = _levelsUnlockedBackground.transform.localEulerAngles.z;

        _levelsUnlockedLabel.SetText(Locale.Game.LevelsUnlocked);

        _levelsButton.uiItem.OnClick += _levelsButton_OnClick;
        _nextLevelButton.uiItem.OnClick += _nextLevelButton_OnClick;
        _restartButton.uiItem.OnClick += _restartButton_OnClick;
        _reviveButton.uiItem.OnClick += _reviveButton_OnClick;
        _tutorialButton.uiItem.OnClick += _tutorialButton_OnClick;
        _storeButton.uiItem.OnClick += _storeButton_OnClick;

        // Because this subscription is made here, the window opens on death only after Init has
        // run once.
        Game.Player.StateChanged += Player_StateChanged;
        UI.Instance.InputBlocker.GetComponent<tk2dUIItem>().OnClick += InputBlocker_OnClick;

        BillingUtility.PurchaseCompleted += BillingUtility_PurchaseCompleted;
        AdUtility.FullScreenAdFinished += AdUtility_FullScreenAdFinished;
    }

    /// <summary>
    /// Returns to the levels list focused on the current level, passing Hide so the window closes
    /// as part of that transition.
    /// </summary>
    public override void OnBackClick()
    {
        if (!UI.CanHandleBackButton)
            return;

        PauseWindow.Instance.ReturnToLevelsList(Hide, Game.Player.LevelIndex);
    }

    #endregion

    #region Animation Coroutine

    /// <summary>
    /// Resets every animated element, waits for the delay, drops and opens the background, then
    /// branches on success. The input blocker is released at the end of the failure branch here,
    /// but on success only at the end of ScoreCoroutine.
    /// </summary>
    private IEnumerator ShowCoroutine(int score, int highScore, bool isNewHighScore,
        bool isSuccess, bool isNewLevelsUnlocked, bool isReviveReceived, float delay)
    {
        UI.Instance.InputBlocker.gameObject.SetActive(true);

        // Reseting start states
        _reviveHelpBalloon.Hide();

        foreach (var particle in _droidParticles)
            particle.gameObject.SetActive(false);

        _reviveBonusParticles.gameObject.SetActive(false);
        _scoreParticles.gameObject.SetActive(false);
        _highScoreParticles.gameObject.SetActive(false);
        _background.gameObject.SetActive(false);
        _content.SetActive(false);
        _reviveBonus.gameObject.SetActive(false);
        _levelFailedBackground.gameObject.SetActive(false);
        _levelClearBackground.gameObject.SetActive(false);
        _levelsUnlockedBackground.gameObject.SetActive(false);
        // BackScaleCoroutine leaves the anchor at MiddleCenter with an offset, so the anchor and
        // position are restored here so that the thin start scale opens downward from the top
        // edge.
        _background.anchor = tk2dBaseSprite.Anchor.UpperCenter;
        _background.transform.ReplaceXYLocal(Vector2.zero);

        foreach (var droid in _activeDroids)
            droid.gameObject.SetActive(false);

        // Re-enables the placeholders that an earlier successful reveal hid when each earned droid
        // landed.
        foreach (var droid in _inactiveDroids)
            droid.renderer.enabled = true;

        yield return new WaitForSeconds(delay);

        if (isSuccess)
        {
            // On success the low-health indicator is reset to full health.
            LowHpIndicator.Instance.Apply(Consts.Player.MaxHealth, false);
        }

        SoundManager.Instance.PlayLocationOut();
        _background.gameObject.SetActive(true);

        // Moving the background curtain down
        _background.scale = BackgroundStartScale;

        float lerp = 0f;
        // The curtain starts above the top of the screen by the background's height, so it enters
        // from fully offscreen.
        float startY = UICamera.Height + _background.GetBounds().size.y;

        float endY = UICamera.Center.y;

        // On Android, after a failure with the game not bought (the same case in which Show
        // displays a banner), the curtain stops at centre plus a fixed 240. Otherwise it stops at
        // centre plus half the background height.
        if (!isSuccess && !Settings.IsGameBought && Application.platform == RuntimePlatform.Android)
        {
            endY += 240;
        }
        else
        {
            endY += _background.dimensions.y * 0.5f;
        }

        // At 8 per second the drop takes about 0.125 s; SmoothStep clamps lerp, so an overshoot
        // past 1 still lands exactly on endY.
        while (lerp < 1f)
        {
            lerp += Time.deltaTime * 8f;
            transform.ReplaceYLocal(Mathf.SmoothStep(startY, endY, lerp));
            yield return null;
        }

        // Scaling the window background and showing the content
        // Reseting alpha
        lerp = 0f;
        // Besides tracking the fade, a colorLerp of zero marks that the content has not been shown
        // yet, so the setup below runs once, in the first frame where lerp reaches 0.8.
        var colorLerp = 0f;
        var reviveColor = _reviveCountLabel.color;
        var highScoreColor = _highScoreLabel.color;
        Color contentColor = Color.white;

        while (lerp < 1f)
        {
            // At 2.67 per second the opening takes about 0.375 s, and the content fade starts in
            // roughly its last 0.075 s.
            lerp += Time.deltaTime * 2.67f;
            _background.scale = Vector3.Lerp(BackgroundStartScale, BackgroundEndScale, Mathf.SmoothStep(0f, 1f, lerp));

            if (lerp >= 0.8f)
            {
                if (colorLerp == 0f)
                {
                    _content.SetActive(true);

                    // The high score text is set only when one exists; the header is hidden
                    // otherwise.
                    if (highScore > 0)
                        SetHighScore(UI.GetFormattedScore(highScore));

                    _highScoreHeaderLabel.gameObject.SetActive(highScore > 0);

                    if (isSuccess)
                    {
                        // Started as a separate coroutine, so the score count runs alongside the
                        // droid and sticker animation below.
                        StartCoroutine(ScoreCoroutine(score, highScore > 0, isNewHighScore, isNewLevelsUnlocked));
                    }
                    else
                    {
                        _scoreLabel.SetText(UI.GetFormattedScore(score));
                    }
                }

                colorLerp += Time.deltaTime * 6f;
                contentColor.a = colorLerp;
                highScoreColor.a = colorLerp;
                reviveColor.a = colorLerp;

                foreach (var colorable in _colorableSprites)
                    colorable.color = contentColor;

                foreach (var colorable in _colorableLabels)
                {
                    colorable.color = contentColor;
                    colorable.Commit();
                }

                _highScoreLabel.color = highScoreColor;
                _highScoreHeaderLabel.color = highScoreColor;
                _reviveCountLabel.color = reviveColor;
            }

            yield return null;
        }

        // Finishes the fade after the scale-up has ended, at 6 per second from wherever the
        // previous loop left alpha.
        while (colorLerp < 1f)
        {
            colorLerp += Time.deltaTime * 6f;
            contentColor.a = colorLerp;
            highScoreColor.a = colorLerp;
            reviveColor.a = colorLerp;

            foreach (var colorable in _colorableSprites)
                colorable.color = contentColor;

            foreach (var colorable in _colorableLabels)
            {
                colorable.color = contentColor;
                colorable.Commit();
            }

            _highScoreLabel.color = highScoreColor;
            _highScoreHeaderLabel.color = highScoreColor;
            _reviveCountLabel.color = reviveColor;
            yield return null;
        }

        if (isSuccess)
        {
            // Scaling them and moving them to the LevelResult position
            var startScale = new Vector3(1.6f, 1.6f, 1.6f);
            var middleScale = new Vector3(0.256f, 0.256f, 0.256f);
            var endScale = new Vector3(0.32f, 0.32f, 0.32f);
            var backColor = Color.white;

            // Droids start at screen centre, converted into their parent's local space.
            var startPos = _activeDroids[0].transform.parent.InverseTransformPoint(UICamera.Center);

            for (int i = 0; i < _activeDroids.Length; i++)
            {
                lerp = 0f;

                // lerp is reset before this check, so skipping an unearned droid cannot leave
                // stale progress for the next one.
                if (!_droidsReceived.Contains(i))
                    continue;

                var droid = _activeDroids[i];
                droid.gameObject.SetActive(true);

                var endPos = (Vector2)_inactiveDroids[i].transform.localPosition;

                while (lerp < 1f)
                {
                    lerp += Time.deltaTime * 6f;
                    droid.transform.ReplaceXYLocal(Vector2.Lerp(startPos, endPos, Mathf.SmoothStep(0f, 1f, lerp)));

                    backColor.a = Mathf.SmoothStep(0.2f, 1f, lerp);
                    droid.color = backColor;
                    droid.scale = Vector3.Lerp(startScale, middleScale, Mathf.SmoothStep(0f, 1f, lerp));
                    yield return null;
                }

                // Once the droid lands, its placeholder is hidden and that slot's particles play
                // at the droid's position.
                _inactiveDroids[i].renderer.enabled = false;
                _droidParticles[i].gameObject.SetActive(true);
                _droidParticles[i].transform.ReplaceXYLocal(droid.transform.localPosition);
                _droidParticles[i].Clear();
                _droidParticles[i].Play();

                // Scaling background down a bit and up to end scale
                var scale = 0.98f - i * 0.01f;
                // Each landing pulses the background, shrinking it a little deeper each time
                // (0.98, 0.97, 0.96 for i = 0, 1, 2). At the pulse's middle the droid snaps from
                // 0.256 to its final 0.32 scale.
                foreach (var tmp in BackScaleCoroutine(_background, Vector3.one * scale, () => droid.scale = endScale))
                    yield return tmp;

                yield return new WaitForSeconds(0.2f);
            }

            // The revive bonus sticker follows the droids only when a revive was received, with
            // its own particles.
            if (isReviveReceived)
            {
                foreach (var tmp in StickerCoroutine(_background, _reviveBonus, _reviveBonusLabel,
                    _reviveBonusEndPos, _reviveBonusEndEuler, _reviveBonusParticles))
                    yield return tmp;
            }
        }
        else
        {
            if (Game.Player.IsLevelPlateau)
            {
                _levelFailedLabel.SetText("Bonus Stage Failed");    
            }
            else
            {
                _levelFailedLabel.SetText(string.Format("{0} {1} Failed", Locale.Game.Level, GameUI.Instance.DisplayLevelIndex));    
            }

            foreach (var tmp in StickerCoroutine(_background, _levelFailedBackground, _levelFailedLabel,
                _levelFailedEndPos, _levelFailedEndEuler))
                yield return tmp;

            // The revive hint appears only from stage index 2 on, and at most once every 180
            // real-time seconds.
            if (Game.Player.StageIndex >= 2 && (Time.realtimeSinceStartup - _lastReviveHelpShownTime) > 180f)
            {
                _reviveHelpBalloon.Show(Locale.Tutorial.ReviveBalloon, false);
                _lastReviveHelpShownTime = Time.realtimeSinceStartup;
            }

            // This ends the failure path; the success path releases input in ScoreCoroutine
            // instead.
            UI.Instance.InputBlocker.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Returns an IEnumerable rather than a coroutine, so callers foreach over it and yield each
    /// item, which runs it inline within their own coroutine. The sticker flies from centre while
    /// shrinking from scale 3 to 0.95 and fading alpha from 0.2 to 1, tilted 5 degrees short of its
    /// final angle. At the background pulse's middle it snaps to its final rotation and scale 1.
    /// </summary>
    private static IEnumerable StickerCoroutine(tk2dSlicedSprite windowBackground, tk2dSprite stickerBackground, tk2dTextMesh label, Vector2 endPos, float endEuler, ParticleSystem particlesToRun = null)
    {
        stickerBackground.gameObject.SetActive(true);

        var lerp = 0f;
        var startScale = new Vector3(3f, 3f, 3f);
        var middleScale = new Vector3(0.95f, 0.95f, 0.95f);
        var endScale = Vector3.one;
        var backColor = Color.white;
        var labelColor = label.color;
        var startPos = stickerBackground.transform.parent.InverseTransformPoint(UICamera.Center);
        var startRotation = Quaternion.Euler(0f, 0f, endEuler - 5f);
        stickerBackground.transform.localRotation = startRotation;
        var endRotation = Quaternion.Euler(0f, 0f, endEuler);

        while (lerp < 1f)
        {
            lerp += Time.deltaTime * 8f;
            var alpha = Mathf.SmoothStep(0.2f, 1f, lerp);
            backColor.a = alpha;
            labelColor.a = alpha;
            stickerBackground.color = backColor;

            label.color = labelColor;
            label.Commit();

            // Position and scale use a plain clamped Lerp, so at 8 per second the sticker reaches
            // endPos in about 0.125 s.
            stickerBackground.transform.ReplaceXYLocal(Vector2.Lerp(startPos, endPos, lerp));
            stickerBackground.transform.localScale = Vector3.Lerp(startScale, middleScale, lerp);
            yield return null;
        }

        // Particles are optional; only the revive bonus sticker passes any.
        if (particlesToRun != null)
        {
            particlesToRun.gameObject.SetActive(true);
            particlesToRun.Clear();
            particlesToRun.Play();
        }

        foreach (var tmp in BackScaleCoroutine(windowBackground, BackgroundMiddleScale,
            () => RotateSticker(stickerBackground, endRotation, endScale)))
            yield return tmp;

        // A short pause before the caller's next step.
        yield return new WaitForSeconds(0.083f);
    }

    private static void RotateSticker(tk2dSprite sticker, Quaternion rotation, Vector3 scale)
    {
        sticker.transform.localRotation = rotation;
        sticker.transform.localScale = scale;
    }

    /// <summary>
    /// At base speed the count takes about 1 / 0.42 ≈ 2.4 s, and about 0.24 s at multiplier 10. The
    /// multiplier is read every frame, so a click during the count speeds up only the rest of it.
    /// Mathf.Lerp clamps, so the last frame shows the exact score.
    /// </summary>
    private IEnumerator ScoreCoroutine(float score, bool hasHighScore, bool isNewHighScore, bool isNewLevelsUnlocked)
    {
        var lerp = 0f;

        while (lerp < 1f)
        {
            lerp += Time.deltaTime * 0.42f * _scoreSpeedMutlipier;
            var text = UI.GetFormattedScore((int)Mathf.Lerp(0f, score, lerp));
            _scoreLabel.SetText(text);

            // With a new high score, the high score label counts up in step with the score.
            if (isNewHighScore)
            {
                SetHighScore(text);
            }

            yield return null;
        }

        // The header pops from 1.22 back to 1 with particles once the count ends; the high score
        // header repeats this when it was beaten.
        var startScale = new Vector3(1.22f, 1.22f, 1.22f);
        var endScale = Vector3.one;

        _scoreParticles.gameObject.SetActive(true);
        _scoreParticles.Clear();
        _scoreParticles.Play();

        _scoreHeaderLabel.transform.localScale = startScale;
        yield return new WaitForSeconds(0.04f);

        lerp = 0f;

        while (lerp < 1f)
        {
            lerp += Time.deltaTime * 6f;
            _scoreHeaderLabel.transform.localScale = Vector3.Lerp(startScale, endScale, Mathf.SmoothStep(0f, 1f, lerp));
            yield return null;
        }

        if (isNewHighScore)
        {
            _highScoreHeaderLabel.transform.localScale = startScale;

            _highScoreParticles.gameObject.SetActive(true);
            _highScoreParticles.Clear();
            _highScoreParticles.Play();

            yield return new WaitForSeconds(0.04f);

            lerp = 0f;

            while (lerp < 1f)
            {
                lerp += Time.deltaTime * 6f;
                _highScoreHeaderLabel.transform.localScale = Vector3.Lerp(startScale, endScale, Mathf.SmoothStep(0f, 1f, lerp));
                yield return null;
            }
        }

        // The level-clear sticker comes after the score effects, and the levels-unlocked sticker
        // follows only when new levels opened.
        foreach (var tmp in StickerCoroutine(_background, _levelClearBackground, _levelClearLabel, _levelClearEndPos, _levelClearEndEuler))
            yield return tmp;

        if (isNewLevelsUnlocked)
            foreach (var tmp in StickerCoroutine(_background, _levelsUnlockedBackground, _levelsUnlockedLabel, _levelsUnlockedEndPos, _levelsUnlockedEndEuler))
                yield return tmp;

        // The last step of the success reveal releases input.
        UI.Instance.InputBlocker.gameObject.SetActive(false);
    }

    /// <summary>
    /// Switches the anchor to MiddleCenter and moves the sprite down by half its height, so the
    /// visible rectangle stays put but now scales about its centre. It jumps to the given scale,
    /// waits 0.04 s, runs onMiddle, and eases back to full size in about 0.125 s.
    /// </summary>
    private static IEnumerable BackScaleCoroutine(tk2dSlicedSprite background, Vector3 scale, Action onMiddle)
    {
        background.anchor = tk2dBaseSprite.Anchor.MiddleCenter;
        background.transform.ReplaceXYLocal(0f, -background.dimensions.y / 2f);
        background.scale = scale;

        yield return new WaitForSeconds(0.04f);

        if (onMiddle != null)
        {
            onMiddle();
        }

        var lerp = 0f;

        while (lerp < 1f)
        {
            lerp += Time.deltaTime * 8f;
            background.scale = Vector3.Lerp(scale, BackgroundEndScale, Mathf.SmoothStep(0f, 1f, lerp));
            yield return null;
        }
    }

    #endregion

    #region Private Methods

    private void SetHighScore(string value)
    {
        _highScoreLabel.SetText(value);
    }

    /// <summary>
    /// With no revives left it opens the store instead. Otherwise it flashes back to the game and
    /// revives, falling back to a restart when Game.Revive returns false.
    /// </summary>
    private void Revive()
    {
        if (!UI.CanHandleBackButton)
            return;

        if (Settings.Revives <= 0)
        {
            ShowStore();
            return;
        }

        ReturnToGame(() =>
        {
            if (!Game.Revive())
            {
                Game.Restart(true);
            }
        }, true);
    }

    /// <summary>
    /// Ignored when the UI cannot take back-button input, as with Revive and OnBackClick.
    /// </summary>
    private void Restart(bool playLocationIn)
    {
        if (!UI.CanHandleBackButton)
            return;

        if (_isSuccess)
        {
            Game.Player.LevelIndex = Game.Player.LevelIndex;
        }

        ReturnToGame(() => Game.Restart(true), playLocationIn);
    }

    /// <summary>
    /// Plays the location-in sound only when asked, then stops game sounds. In the middle of the
    /// screen flash it hides this window, releases the input blocker and runs onMiddle.
    /// </summary>
    private void ReturnToGame(Action onMiddle, bool playLocationIn)
    {
        if (playLocationIn)
            SoundManager.Instance.PlayLocationIn();

        SoundManager.Instance.StopGameSounds();

        ScreenFlash.Instance.Show(
            () =>
            {
                Hide();
                UI.Instance.InputBlocker.SetActive(false);
                onMiddle();
            }, null);
    }

    /// <summary>
    /// Goes to the location list behind a screen flash; the location window's OnExchangeComplete is
    /// passed as the flash's second callback.
    /// </summary>
    private void ShowLocationSelect(int index)
    {
        SoundManager.Instance.PlayLocationOut();

        ScreenFlash.Instance.Show(
            () =>
            {
                Hide();
                LocationSelectWindow.Instance.Show(index);
            }, LocationSelectWindow.Instance.OnExchangeComplete);
    }

    /// <summary>
    /// The background width is the text width plus twice the label's x offset, giving equal padding
    /// on both sides, plus 7 when the count is 1. For example, text 20 wide at x offset 6 gives 32.
    /// </summary>
    private void UpdateReviveCountLabel()
    {
        _reviveCountLabel.SetText(Settings.Revives.ToString());

        var width = Mathf.Abs(_reviveCountLabel.GetEstimatedMeshBoundsForString(_reviveCountLabel.text).size.x) +
                    2f * _reviveCountLabel.transform.localPosition.x;

        if (Settings.Revives == 1)
            width += 7f;

        _reviveCountBackground.dimensions = new Vector2(width,
            _reviveCountBackground.dimensions.y);
    }

    #endregion

    #region Events

    /// <summary>
    /// Passes this window's GameObject to the store and hides the banner first.
    /// </summary>
    private void ShowStore()
    {
        AdUtility.HideBanner();
        SoundManager.Instance.PlayClick();
        StoreWindow.Instance.Show(gameObject);
    }

    private void _reviveButton_OnClick()
    {
        Revive();
    }

    private void _restartButton_OnClick()
    {
        Restart(true);
    }

    /// <summary>
    /// Resets the last level and requests the animated tutorial before restarting the level.
    /// </summary>
    private void _tutorialButton_OnClick()
    {
        GameUI.Instance.ResetLastLevel();
        AnimatedTutorialWindow.Instance.RequireShow();
        Restart(true);
    }

    /// <summary>
    /// After the last level, it goes to the current location's select screen. When the next level
    /// is in another location, it goes to that location's screen. When the next level needs more
    /// stars than owned, it goes to the levels list at that level. Otherwise it advances and
    /// restarts without the location-in sound.
    /// </summary>
    private void _nextLevelButton_OnClick()
    {
        var next = Game.Player.LevelIndex + 1;
        var currentLevelSet = Consts.LevelSet.GetByLevel(Game.Player.LevelIndex);

        if (next < Consts.Levels.List.Length)
        {
            var nextLevelSet = Consts.LevelSet.GetByLevel(next);

            if (nextLevelSet.LocationIndex != currentLevelSet.LocationIndex)
            {
                ShowLocationSelect(nextLevelSet.LocationIndex);
                return;
            }

            if (nextLevelSet.UnlockStarCount > Settings.StarCount)
            {
                PauseWindow.Instance.ReturnToLevelsList(Hide, next);
                return;
            }
        }
        else
        {
            ShowLocationSelect(currentLevelSet.LocationIndex);
            return;
        }

        MusicManager.Instance.PlayJumpToNextLevel();
        Game.Player.LevelIndex = next;
        Restart(false);
    }

    private void _levelsButton_OnClick()
    {
        OnBackClick();
    }

    /// <summary>
    /// Only the Dying state opens the window, as a failure with the delay given below.
    /// </summary>
    private void Player_StateChanged(Player sender, StateChangedEventArgs<PlayerState> e)
    {
        if (e.State == PlayerState.Dying)
        {
            // Show AFTER player movement completed.
            Show(false, false, false, 0.92f);
        }
    }

    private void _storeButton_OnClick()
    {
        ShowStore();
    }

    /// <summary>
    /// A successful purchase may change the revive count, so the label and its background width are
    /// refreshed.
    /// </summary>
    private void BillingUtility_PurchaseCompleted(string sku, bool isSuccess)
    {
        if (isSuccess)
        {
            UpdateReviveCountLabel();
        }
    }

    /// <summary>
    /// While the window is shown, a click on the input blocker makes the score count-up run ten
    /// times faster.
    /// </summary>
    private void InputBlocker_OnClick()
    {
        if (gameObject.activeSelf)
            _scoreSpeedMutlipier = 10f;
    }

    /// <summary>
    /// Hides the wait screen that Show displays before a full-screen ad.
    /// </summary>
    private void AdUtility_FullScreenAdFinished()
    {
        UI.HideWaitScreen();
    }

    #endregion
}
