/*
 * Shows a task label beside a sprite that is either a placeholder or an active star, depending on
 * whether the item was received.
 */
using UnityEngine;

public class DroidReceiveDetail : CachedBehaviour
{
    [SerializeField]
    private tk2dTextMesh _text;
    [SerializeField]
    private tk2dSprite _droid;

    [System.NonSerialized]
    private static Vector3 _inactiveDroidScale = Vector3.zero;
    [System.NonSerialized]
    private static Vector3 _activeDroidScale = Vector3.zero;

    public tk2dSprite Sprite
    {
        get { return _droid; }
    }

    public tk2dTextMesh Text
    {
        get { return _text; }
    }

    public void Configure(string taskText, bool isReceived)
    {
        // Runs once for all instances because the scales are static and zero means unset. It
        // stores the placeholder's scale and a star scale that matches the placeholder's scaled
        // width. For example, a scaled placeholder extent of 20 and an unscaled star extent of 40
        // give 0.5.
        if (_activeDroidScale == Vector3.zero)
        {
            _inactiveDroidScale = _droid.scale;

            _droid.SetSprite("DroidPlaceholder");
            var baseSize = _droid.GetBounds().extents.x;
            _droid.SetSprite("StarActive");
            var scale = baseSize / _droid.GetBoundsNotScaled().extents.x;
            _activeDroidScale = new Vector3(scale, scale, scale);
        }

        TaskDetail.UpdateTaskLabelText(_text, taskText);
        _droid.SetSprite(isReceived ? "StarActive" : "DroidPlaceholder");
        _droid.scale = isReceived ? _activeDroidScale : _inactiveDroidScale;
    }
}
