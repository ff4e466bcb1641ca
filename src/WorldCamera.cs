/*
 * Moves the world camera after the player, looking ahead to the right, keeping a floor it won't
 * drop below, and adding an optional shake. Width, Height and Center are static values cached from
 * the tk2d camera's screen extents and cleared when Zoom is set. Update eases toward the player
 * each frame unless the player is inactive or dying. The public UpdatePosition snaps at once and
 * ends any shake.
 */
using UnityEngine;

public class WorldCamera : SingletonBehaviour<WorldCamera>
{
    // Part of the screen width left of the player: the camera looks ahead.
    private const float PlayerScreenX = 0.35f;
    private const float FollowSpeed = 5f;
    private const float ShakeTime = 0.4f;
    private const float ShakeAmplitude = 12f;

    [System.NonSerialized]
    private static Vector2 _center = Vector2.zero;
    [System.NonSerialized]
    private static int _width;
    [System.NonSerialized]
    private static int _height;
    [System.NonSerialized]
    private tk2dCamera _tk2dCamera;
    [System.NonSerialized]
    private Vector2 _position;
    [System.NonSerialized]
    private float _bottomUpdateX;
    [System.NonSerialized]
    private float _shakeTimer;

    #region Properties

    public static int Width
    {
        get
        {
            if (_width == 0)
            {
                float preciseWidth = Instance.Tk2dCamera.ScreenExtents.width;
                // Rounds up to a whole number: 1023.4 gives 1024, while 1024.0 stays 1024.
                _width = (int)preciseWidth + ((preciseWidth % 1f > 0) ? 1 : 0);
            }

            return _width;
        }
    }

    public static int Height
    {
        get
        {
            if (_height == 0)
            {
                float preciseHeight = Instance.Tk2dCamera.ScreenExtents.height;
                _height = (int)preciseHeight + ((preciseHeight % 1f > 0) ? 1 : 0);
            }

            return _height;
        }
    }

    public static Vector2 Center
    {
        get
        {
            // Zero means not yet computed. The halves use integer division, so an odd width of
            // 1025 gives 512.
            if (_center == Vector2.zero)
            {
                _center.Set(Width / 2, Height / 2);
            }

            return _center;
        }
    }

    public static float Zoom
    {
        get { return Instance.Tk2dCamera.ZoomFactor; }
        set
        {
            Instance.Tk2dCamera.ZoomFactor = value;
            Instance.Tk2dCamera.UpdateCameraMatrix();
            // Clearing the caches makes Width, Height and Center recompute from the new zoom on
            // their next read.
            _width = _height = 0;
            _center = Vector2.zero;
        }
    }

    // The bottom line of the camera (world y) near the lowest visible point; the player dies below it.
    public float? FixedCameraY { get; private set; }

    private tk2dCamera Tk2dCamera
    {
        get
        {
            if (_tk2dCamera == null)
            {
                _tk2dCamera = GetComponent<tk2dCamera>();
            }

            return _tk2dCamera;
        }
    }

    #endregion

    public void UpdatePosition()
    {
        _shakeTimer = 0;
        UpdatePosition(0, true);
    }

    public void Shake()
    {
        _shakeTimer = ShakeTime;
    }

    private void Update()
    {
        if (Game.Player.gameObject.activeSelf && Game.Player.State != PlayerState.Dying)
        {
            UpdatePosition(Time.deltaTime, false);
        }
    }

    private void UpdatePosition(float deltaTime, bool immediate)
    {
        // Exponential easing: at 60 fps, 5/60 ≈ 0.083 of the remaining gap is closed each frame,
        // and the clamp keeps a long frame from overshooting.
        var lerp = immediate ? 1f : Mathf.Clamp01(deltaTime * FollowSpeed);
        var playerPos = Game.Player.transform.localPosition;

        // The transform is the view's lower-left corner, so this puts the player PlayerScreenX of
        // the width from the left edge, and the y below centres it vertically.
        _position.x = Mathf.Lerp(_position.x, playerPos.x - Width * PlayerScreenX, lerp);
        transform.ReplaceXYLocal(_position);

        // The bottom point is queried again only on a snap or after the camera has moved
        // CameraBottomYCacheUpdateInterval horizontally.
        if (immediate || Mathf.Abs(_position.x - _bottomUpdateX) >= Consts.World.CameraBottomYCacheUpdateInterval)
        {
            _bottomUpdateX = _position.x;
            var bottomPointY = World.Instance.GetBottomPointY();
            FixedCameraY = bottomPointY == null ? (float?)null : bottomPointY.Value - Consts.World.MaxBottomPointOffset;
        }

        var y = playerPos.y - Center.y;
        if (FixedCameraY != null)
        {
            // The camera never goes below the floor, even while the player falls under it.
            y = Mathf.Max(y, FixedCameraY.Value);
        }
        _position.y = Mathf.Lerp(_position.y, y, lerp);

        var pos = _position;
        if (_shakeTimer > 0)
        {
            _shakeTimer -= deltaTime;
            // The amplitude shrinks linearly to zero over ShakeTime. The shake is added to the
            // drawn position only, not to _position, so the easing is undisturbed.
            var amplitude = ShakeAmplitude * Consts.World.Scale * _shakeTimer / ShakeTime;
            pos.x += Random.Range(-amplitude, amplitude);
            pos.y += Random.Range(-amplitude, amplitude);
        }
        transform.ReplaceXYLocal(pos);
    }
}
