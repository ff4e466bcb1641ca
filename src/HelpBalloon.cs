/*
 * A balloon that sizes its sliced background to its text and pops in by growing its scale from 0
 * to 1. Show sets the text, fits the background and starts the growth, which Update advances with
 * SmoothStep until full scale.
 */
using System;
using UnityEngine;

public class HelpBalloon : CachedBehaviour
{
    private const float AppearanceSpeed = 4f;
    private const int Padding = 20;

    public tk2dTextMesh Label;
    public tk2dSlicedSprite Background;

    [NonSerialized]
    private float _lerp = 1f;

    public void Show(string text, bool immediate)
    {
        gameObject.SetActive(true);
        Label.SetText(text);

        Vector3 textSize = Label.GetEstimatedMeshBoundsForString(text).size;
        Vector2 texel = Background.CurrentSprite.texelSize;
        // Padding goes on both sides and is scaled for the UI; dividing by the texel size turns
        // world units into sprite dimensions.
        float padding = 2 * Padding * Consts.UI.Scale;
        Background.dimensions = new Vector2(
            (Mathf.Abs(textSize.x) + padding) / texel.x,
            (Mathf.Abs(textSize.y) + padding) / texel.y);

        _lerp = immediate ? 1f : 0f;
        UpdateScale();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (_lerp < 1f)
        {
            _lerp = Mathf.Min(_lerp + Time.deltaTime * AppearanceSpeed, 1f);
            UpdateScale();
        }
    }

    private void UpdateScale()
    {
        float scale = Mathf.SmoothStep(0f, 1f, _lerp);
        transform.localScale = new Vector3(scale, scale, 1f);
    }
}
