/*
 * Slides a task description panel in, keeps it up for a few seconds, then slides it out. Show and
 * Hide set a start x and an end x and reset a 0-to-1 _lerp. Update moves the panel with SmoothStep
 * while _lerp is below 1, then counts down _visibleTimer and starts the slide-out when it runs
 * out. The text gets inline colour codes, and the background height is refitted whenever the task
 * changes. Init must run before Show so the visible x and the border offset exist.
 */
using System;
using System.Text;
using UnityEngine;

public class TaskDetail : CachedBehaviour
{
    private const string DefaultColor = "^CBBBBBBFF";
    private const string BoldColor = "^CFFFFFFFF";

    private const int VisibleSeconds = 5;
    private const float Speed = 2.5f;

    public tk2dTextMesh Label;
    public tk2dSlicedSprite Background;

    [System.NonSerialized]
    private float _lerp;
    [System.NonSerialized]
    private float _visibleTimer;

    [System.NonSerialized]
    private float _startX;
    [System.NonSerialized]
    private float _endX;
    [System.NonSerialized]
    private int _visibleX;
    [System.NonSerialized]
    private int _invisibleX;
    [System.NonSerialized]
    private bool _isHiding;
    [System.NonSerialized]
    private Task _prevTask;
    [System.NonSerialized]
    private bool _isInitialized;
    [System.NonSerialized]
    private int _yBorderOffsetBoth;

    public void Init()
    {
        if (_isInitialized)
        {
            return;
        }

        _invisibleX = 0;
        // Hidden x is 0 and visible x is 280 units times the UI scale.
        _visibleX = (int)(280f * Consts.UI.Scale);

        Label.transform.ReplaceXYLocal((Vector2Int)(Label.transform.localPosition * Consts.UI.Scale));

        // Twice the label's negated local y gives the same margin above and below the text. A
        // label at y -12 gives 24.
        _yBorderOffsetBoth = (int)-(2f * Label.transform.localPosition.y);

        if (Consts.UI.FontScale != 1f)
        {
            // At a FontScale of 2, a wrap width of 400 becomes 200.
            Label.wordWrapWidth = (int)(Label.wordWrapWidth / Consts.UI.FontScale);
            Label.Commit();
        }

        _isInitialized = true;
    }

    public void Show(Task task)
    {
        // From inactive the slide starts at the hidden x. If the panel is already up or moving, it
        // starts at the current x, so showing it again does not make it jump.
        if (!gameObject.activeSelf)
        {
            _startX = _invisibleX;
            gameObject.SetActive(true);
        }
        else
        {
            _startX = transform.localPosition.x;
        }

        // Every Show restarts the five-second countdown, even for the same task.
        _visibleTimer = VisibleSeconds;
        _endX = _visibleX;
        _lerp = 0f;
        _isHiding = false;

        // Compares references, so the text and background are rebuilt only for a different Task
        // object.
        if (_prevTask != task)
        {
            UpdateTaskLabelText(Label, Locale.Task.Get(task));

            _prevTask = task;

            var height = (int)Math.Abs(Label.GetEstimatedMeshBoundsForString(Label.text).size.y)
                + _yBorderOffsetBoth;
            var dimensions = Background.dimensions;
            // The background's dimensions are in texels, so the pixel height (text height plus
            // border) is divided by the sprite's texel height.
            dimensions.y = height / Background.CurrentSprite.texelSize.y;
            Background.dimensions = dimensions;
        }
    }

    public void Hide(bool immediate)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        if (immediate)
        {
            gameObject.SetActive(false);
        }
        else
        {
            // A second Hide during a slide-out returns here, so the slide does not restart from
            // its current position.
            if (_isHiding)
            {
                return;
            }

            _isHiding = true;
            _startX = transform.localPosition.x;
            _endX = _invisibleX;
            _lerp = 0f;
        }
    }

    public static void UpdateTaskLabelText(tk2dTextMesh label, string text)
    {
        var textBuilder = new StringBuilder(text);
        // Text starts in the default colour. "^B" markers in the localized text switch to the bold
        // colour and "^D" switches back.
        textBuilder.Insert(0, DefaultColor);
        textBuilder.Replace("^B", BoldColor)
            .Replace("^D", DefaultColor);
        label.SetText(textBuilder.ToString());
    }

    void Update()
    {
        if (_lerp < 1f)
        {
            // At a Speed of 2.5, each slide takes 0.4 s.
            _lerp += Time.deltaTime * Speed;

            var pos = Mathf.SmoothStep(_startX, _endX, _lerp);
            transform.ReplaceXLocal(pos);

            // Only a finished slide-out deactivates the panel. A finished slide-in falls through
            // to the countdown branch on later frames.
            if (_lerp >= 1f && _isHiding)
            {
                gameObject.SetActive(false);
            }
        }
        else
        {
            _visibleTimer -= Time.deltaTime;

            if (_visibleTimer <= 0f)
            {
                Hide(false);
            }
        }
    }
}
