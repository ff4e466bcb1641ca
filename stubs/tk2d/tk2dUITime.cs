// Replacement for 2D Toolkit (tk2d): UI time, i.e. the real (unscaled) duration of the last frame.
public static class tk2dUITime
{
    private static float _deltaTime = 1f / 60f;

    public static float deltaTime
    {
        get { return _deltaTime; }
        internal set { _deltaTime = value; }
    }
}
