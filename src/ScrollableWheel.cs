/*
 * Update polls the mouse every frame. A press is tracked only when CanDrag allows it, and it
 * becomes a drag once it moves more than DragStartPixels. Each held frame, the drag turns the
 * horizontal pixel movement into a change of Value. Releasing a drag starts a snap that Update
 * eases toward the nearest item. ApplyValue is the single place that writes _value and rotates
 * ContentContainer. _angleRange and _radius stay 0 until UpdateItemsParams runs, and a zero range
 * blocks dragging. Scrolled fires on every drag or snap frame, and FocusOnItemBegan fires once
 * when a snap starts.
 */
using System;
using UnityEngine;

/// <summary>
/// A wheel of items (the ship parts) around the ContentContainer's origin, turned by horizontal drags.
/// Value is the scroll position from 0 (first item on top) to 1 (last item on top); the items are evenly spaced,
/// so item i is in focus at i / (Items.Length - 1). On release it snaps to the nearest item.
/// </summary>
public class ScrollableWheel : CachedBehaviour
{
    private const float DragStartPixels = 10f;
    /// <summary>
    /// With tk2dUITime.deltaTime × 4 per frame, a snap from its start to its target takes a quarter
    /// of a second.
    /// </summary>
    private const float SnapSpeed = 4f;

    /// <summary>
    /// Rotated transform; the Items are its children.
    /// </summary>
    public Transform ContentContainer;
    public Transform[] Items;
    public tk2dUIItem BackgroundUIItem;

    public event EventHandler<ScrollableWheel, EventArgs> Scrolled;
    public event EventHandler<Transform, EventArgs> FocusOnItemBegan;

    [NonSerialized]
    private float _value;
    [NonSerialized]
    private float _startAngle;
    [NonSerialized]
    private float _angleRange;
    [NonSerialized]
    private float _radius;
    [NonSerialized]
    private bool _isPressed;
    [NonSerialized]
    private bool _isDragging;
    [NonSerialized]
    private float _pressX;
    [NonSerialized]
    private float _lastX;
    [NonSerialized]
    private float _snapFrom;
    [NonSerialized]
    private float _snapTo;
    /// <summary>
    /// 1 means no snap is running; any value below 1 makes Update move _value along the snap curve.
    /// </summary>
    [NonSerialized]
    private float _snapLerp = 1f;

    #region Properties

    public float Value
    {
        get { return _value; }
        set
        {
            // Resetting _snapLerp cancels any running snap, which would otherwise overwrite this
            // value on the next Update.
            _snapLerp = 1f;
            ApplyValue(value);
        }
    }

    public float ContentContainerOffset
    {
        // Linear in Value. Example: start angle -30 and range 60 give -30 at 0, 0 at 0.5 and 30 at
        // 1.
        get { return _startAngle + _value * _angleRange; }
    }

    #endregion

    /// <summary>
    /// Reads the items' placement around the content origin (call after moving them).
    /// </summary>
    public void UpdateItemsParams()
    {
        Vector2 first = ContentContainer.InverseTransformPoint(Items[0].position);
        Vector2 last = ContentContainer.InverseTransformPoint(Items[Items.Length - 1].position);
        _startAngle = GetAngle(first);
        // The range can be negative, depending on which side the last item lies, and Value still
        // maps linearly. If the first and last items sit at the same angle, the range is 0 and
        // Update will not drag.
        _angleRange = GetAngle(last) - _startAngle;
        _radius = first.magnitude;
        ApplyValue(_value);
    }

    private void Update()
    {
        float x = Input.mousePosition.x;

        if (Input.GetMouseButtonDown(0))
        {
            // CanDrag is checked only at the press; while the button is held it is not checked
            // again.
            _isPressed = CanDrag();
            _isDragging = false;
            _pressX = x;
            _lastX = x;
        }
        else if (_isPressed && Input.GetMouseButton(0))
        {
            // The threshold lets a tap on an item end without moving the wheel. Starting a drag
            // also cancels a snap that is still running.
            if (!_isDragging && Mathf.Abs(x - _pressX) > DragStartPixels)
            {
                _isDragging = true;
                _snapLerp = 1f;
            }

            if (_isDragging && _angleRange != 0f)
            {
                // Screen pixels are scaled to UI camera units and divided by the world radius to
                // get radians, then converted to degrees. Example: UICamera.Width 640,
                // Screen.width 1280, radius 100 and scale 1 give 0.5 / 100 rad ≈ 0.29° per pixel.
                // Dividing by _angleRange then turns degrees into Value units.
                float degreesPerPixel = (float)UICamera.Width / Screen.width / (_radius * ContentContainer.lossyScale.x) * Mathf.Rad2Deg;
                // Clamp01 keeps the wheel between the first and last item.
                ApplyValue(Mathf.Clamp01(_value - (x - _lastX) * degreesPerPixel / _angleRange));
                Scrolled.InvokeThreadSafe(this, EventArgs.Empty);
            }
            // _lastX follows the mouse on every held frame, including before the drag starts. The
            // first drag step therefore uses only the last frame's movement, not the whole 10 px
            // threshold.
            _lastX = x;
        }
        else if (_isPressed)
        {
            // Release: only a drag snaps; a tap just ends the press.
            _isPressed = false;
            if (_isDragging)
            {
                SnapToNearestItem();
            }
        }

        if (_snapLerp < 1f)
        {
            // Advancing by deltaTime makes the snap length independent of frame rate. Min stops at
            // exactly 1, which ends the snap.
            _snapLerp = Mathf.Min(_snapLerp + tk2dUITime.deltaTime * SnapSpeed, 1f);
            ApplyValue(Mathf.SmoothStep(_snapFrom, _snapTo, _snapLerp));
            Scrolled.InvokeThreadSafe(this, EventArgs.Empty);
        }
    }

    private void OnDisable()
    {
        _isPressed = false;
        // Dropping the press and the snap means a re-enabled wheel does not resume them. Value
        // stays where it was, which can be between two items.
        _snapLerp = 1f;
    }

    private static bool CanDrag()
    {
        return UI.CanHandleBackButton
            && !StoreWindow.Instance.gameObject.activeSelf
            && !RateUsWindow.Instance.gameObject.activeSelf;
    }

    private void SnapToNearestItem()
    {
        int last = Items.Length - 1;
        // Example with 5 items: last is 4, and Value 0.6 gives 2.4, which rounds to index 2, so
        // _snapTo is 2 / 4 = 0.5.
        int index = Mathf.RoundToInt(_value * last);
        _snapFrom = _value;
        _snapTo = (float)index / last;
        _snapLerp = 0f;
        // The item about to come into focus is the event's sender, and the event is raised as the
        // snap begins, not when it ends.
        FocusOnItemBegan.InvokeThreadSafe(Items[index], EventArgs.Empty);
    }

    private void ApplyValue(float value)
    {
        _value = value;
        ContentContainer.localEulerAngles = new Vector3(0f, 0f, ContentContainerOffset);
    }

    private static float GetAngle(Vector2 point)
    {
        // Gives the angle from +Y toward +X, which is clockwise. Rotating the container
        // counterclockwise by that angle, as ApplyValue's z rotation does, brings the item to the
        // top; so at Value 0 the offset equals the first item's angle.
        return Mathf.Atan2(point.x, point.y) * Mathf.Rad2Deg;
    }
}
