/*
 * Plays a short fade on a sprite and label: a wait, a quick fade-in to 90% alpha, a hold, then a
 * slower fade-out, after which the object deactivates itself. One _lerp value runs through four
 * one-unit phases, each advanced at its own rate.
 */
using UnityEngine;

public class ReviveUsedEffect : SingletonBehaviour<ReviveUsedEffect>
{
    [SerializeField]
    private tk2dSprite _sprite;
    [SerializeField]
    private tk2dTextMesh _label;
    [System.NonSerialized]
    private float _lerp = float.MaxValue;
    [System.NonSerialized]
    private Color _color = Color.white;

    public void Show()
    {
        _lerp = 0;
        gameObject.SetActive(true);
        _color.a = 0f;
        _sprite.color = _color;
        _label.color = _color;
        Update(0);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    void Update()
    {
        Update(Time.deltaTime);
    }

    /// <summary>
    /// The rates give about 0.33 s of waiting, 0.04 s of fading in, 0.125 s of holding and 0.92 s
    /// of fading out.
    /// </summary>
    void Update(float deltaTime)
    {
        if (_lerp < 1f)
        {
            _lerp += deltaTime * 3f;
        }
        else if (_lerp < 2f)
        {
            _lerp += deltaTime * 24f;
            _color.a = Mathf.Lerp(0f, 0.9f, _lerp - 1f);
            _sprite.color = _color;
            _label.color = _color;
        }
        else if (_lerp < 3f)
        {
            _lerp += deltaTime * 8f;
        }
        else if (_lerp < 4f)
        {
            _lerp += deltaTime * 1.09f;
            _color.a = Mathf.Lerp(0.9f, 0f, _lerp - 3f);
            _sprite.color = _color;
            _label.color = _color;
        }
        else
        {
            Hide();
        }
    }
}
