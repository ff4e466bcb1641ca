/*
 * Exposes the tk2d UI camera's size, centre and zoom through static properties on the singleton
 * instance. Width and Height round the camera's screen extents up to whole units and cache them in
 * static fields. Center is computed once from them.
 */
using UnityEngine;

public class UICamera : SingletonBehaviour<UICamera>
{
    [System.NonSerialized]
    private static Vector2 _center = Vector2.zero;
    [System.NonSerialized]
    private static int _width;
    [System.NonSerialized]
    private static int _height;
    [System.NonSerialized]
    private tk2dCamera _tk2dCamera;

    public static int Width
    {
        get
        {
            if (_width == 0)
            {
                float preciseWidth = Instance.Tk2dCamera.ScreenExtents.width;
                // Rounds up: 640.2 becomes 641 and 640.0 stays 640. Zero marks "not computed", so
                // a zero extent is measured again on every read.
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
            Instance.UpdateCenter();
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
        }
    }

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

    private void UpdateCenter()
    {
        // Vector2.zero marks the centre as not yet set, so it is computed once and then reused.
        if (_center != Vector2.zero)
        {
            return;
        }

        // Integer division: a width of 641 gives an x of 320.
        _center.Set(Width / 2, Height / 2);
    }
}
