/*
 * A label that briefly grows and shrinks back each time Show is called; Update runs the pop over
 * PopTime and OnDisable cuts it short.
 */
using System;
using UnityEngine;

public class PopupLabel : CachedBehaviour
{
    private const float PopTime = 0.25f;

    public tk2dTextMesh Label;
    public Range<float> ScaleRange = new Range<float>(1f, 1.5f);

    [NonSerialized]
    private float _lerp = 1f;
    [NonSerialized]
    private float _maxScale;
    [NonSerialized]
    private Vector3 _baseScale;
    [NonSerialized]
    private bool _hasBaseScale;

    /// <summary>
    /// Pops the label; value (0..1) picks the peak scale within ScaleRange.
    /// </summary>
    public void Show(float value)
    {
        // The base scale is captured on the first Show only, so later pops scale from it rather
        // than from a mid-pop size.
        if (!_hasBaseScale)
        {
            _baseScale = Label.scale;
            _hasBaseScale = true;
        }

        // Mathf.Lerp clamps value; with the default range, 0.5 peaks at 1.25.
        _maxScale = Mathf.Lerp(ScaleRange.Min, ScaleRange.Max, value);
        _lerp = 0f;
        Label.Commit();
    }

    private void Update()
    {
        if (_lerp >= 1f)
        {
            return;
        }

        _lerp = Mathf.Min(_lerp + Time.deltaTime / PopTime, 1f);
        // A triangle 0 to 1 to 0 over the pop, then smoothed: at _lerp 0.25 with peak 1.25 the
        // scale is 1.125.
        float upDown = _lerp < 0.5f ? _lerp * 2f : (1f - _lerp) * 2f;
        SetScale(Mathf.Lerp(1f, _maxScale, Mathf.SmoothStep(0f, 1f, upDown)));
    }

    private void OnDisable()
    {
        if (_lerp < 1f)
        {
            _lerp = 1f;
            SetScale(1f);
        }
    }

    private void SetScale(float scale)
    {
        Label.scale = new Vector3(_baseScale.x * scale, _baseScale.y * scale, _baseScale.z);
        Label.Commit();
    }
}
