// Replacement for 2D Toolkit (tk2d): the pixel-perfect UI camera; ScreenExtents follow the screen size and ZoomFactor.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
    [SerializeField]
    private float zoomFactor = 1f;

    public float ZoomFactor
    {
        get { return zoomFactor; }
        set { zoomFactor = value; }
    }

    // The visible area in pixels (world units), centred on the camera.
    public Rect ScreenExtents
    {
        get
        {
            float width = Screen.width / zoomFactor;
            float height = Screen.height / zoomFactor;
            Vector3 position = transform.position;
            return new Rect(position.x - width / 2f, position.y - height / 2f, width, height);
        }
    }

    // Nothing to rebuild: nothing is rendered and ScreenExtents is computed when read.
    public void UpdateCameraMatrix()
    {
    }
}
