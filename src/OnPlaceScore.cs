using UnityEngine;

public class OnPlaceScore : CachedBehaviour
{
    private const float StartAlpha = 0;
    private const float EndAlpha = 1;

    private static readonly Range<int> RotationAngles = new Range<int>(30, 60);
    /// <summary>
    /// Indexed by the whole part of _lerp. Stage i lasts 1/speed s: 0.25 s fade-in and grow, 0.05 s
    /// hold, 0.25 s shrink, 0.2 s hold, 0.75 s fade-out with rise and tilt. Entry 5 only keeps the
    /// index in range once the animation is done.
    /// </summary>
    private static readonly float[] AnimationSpeeds = new[] { 4f, 20, 4, 5, 4 / 3f, 1 };
    private static readonly Vector3[] LabelScales = new[]
    {
        new Vector3(0.46f, 0.46f, 1),
        new Vector3(0.83f, 0.83f, 1),
        new Vector3(0.74f, 0.74f, 1),
        new Vector3(0.44f, 0.44f, 1),
    };
    private static readonly Color StartTopColor = new Color(1, 1, 1, 0);
    private static readonly Color EndTopColor = new Color(1, 1, 1, 1);

    public tk2dTextMesh Label;
    private int _startY;
    private int _endY;
    private int _startAngle;
    private int _endAngle;
    private float _lerp;
    private int _movementHeight = 120;
    private Color _startBottomColor = Color.clear;
    private Color _endBottomColor;
    private float _scaleMultiplier = 1f;

    public event EventHandler<OnPlaceScore, System.EventArgs> AnimationCompleted;

    /// <summary>
    /// Scales the label offset and the rise height to world units once.
    /// </summary>
    void Start()
    {
        var pos = Label.transform.localPosition;
        pos.x *= Consts.World.Scale;
        pos.y *= Consts.World.Scale;
        Label.transform.localPosition = pos;
        _startAngle = 0;
        _movementHeight = (int)(_movementHeight * Consts.World.Scale);
    }

    public void Show(string text, Color labelColor, float scaleMultilier)
    {
        InitColors(labelColor);

        _lerp = StartAlpha;
        _scaleMultiplier = scaleMultilier;

        var pos = Game.Player.transform.localPosition;
        _startY = (int)(pos.y + Game.Player.BodyRadius);
        _endY = _startY + _movementHeight;
        pos.y = _startY;
        pos.z = transform.localPosition.z;
        transform.localPosition = pos;

        Label.text = text;
        Label.Commit();
        transform.eulerAngles = new Vector3(0, 0, _startAngle);
        // A random direction and a tilt of 30 to 59 degrees, since the int overload of
        // Random.Range excludes its max.
        int sign = Random.Range(0, 2) == 0 ? 1 : -1;
        _endAngle = sign * Random.Range(RotationAngles.Min, RotationAngles.Max);

        // A zero-time step applies stage 0 values before the first render.
        Update(0f);
    }

    private void InitColors(Color labelColor)
    {
        _startBottomColor = labelColor;
        _startBottomColor.a = 0f;
        _endBottomColor = labelColor;
        _endBottomColor.a = 1f;
    }

    void Update()
    {
        Update(Time.deltaTime);
    }

    void Update(float deltaTime)
    {
        // The whole part selects the stage and the fraction is progress within it. Clamping to 5
        // keeps the array index valid after the end.
        int state = (int)_lerp;
        if (state > 5)
        {
            state = 5;
        }

        _lerp += deltaTime * AnimationSpeeds[state];
        // Computed after the increment, so this can pass 1 on a frame that crosses a stage. The
        // Unity Lerp and SmoothStep calls clamp it.
        var partLerp = _lerp - state;

        switch (state)
        {
            case 0:
                Label.color = Color.Lerp(StartTopColor, EndTopColor, partLerp);
                Label.color2 = Color.Lerp(_startBottomColor, _endBottomColor, partLerp);
                // Only the peak sizes use _scaleMultiplier. The start and end sizes stay fixed.
                Label.scale = Vector3.Lerp(LabelScales[0], LabelScales[1] * _scaleMultiplier, partLerp);
                Label.Commit();
                break;
            case 1:
                break;
            case 2:
                Label.scale = Vector3.Lerp(LabelScales[1] * _scaleMultiplier, LabelScales[2] * _scaleMultiplier, partLerp);
                Label.Commit();
                break;
            case 3:
                break;
            case 4:
                Label.color = Color.Lerp(EndTopColor, StartTopColor, partLerp);
                Label.color2 = Color.Lerp(_endBottomColor, _startBottomColor, partLerp);
                Label.scale = Vector3.Lerp(LabelScales[2] * _scaleMultiplier, LabelScales[3], partLerp);
                Label.Commit();
                var pos = transform.localPosition;
                pos.y = Mathf.SmoothStep(_startY, _endY, partLerp);
                transform.localPosition = pos;
                transform.eulerAngles = new Vector3(0, 0, Mathf.SmoothStep(_startAngle, _endAngle, partLerp));
                break;
            default:
                // Reached once _lerp is 5 or more. Deactivating stops further Update calls, so the
                // event fires once per Show.
                AnimationCompleted.InvokeThreadSafe(this, System.EventArgs.Empty);
                gameObject.SetActive(false);
                break;
        }
    }
}
