// Replacement for 2D Toolkit (tk2d): an animation clip (frames, frames per second, wrap mode).
[System.Serializable]
public class tk2dSpriteAnimationClip
{
    public enum WrapMode
    {
        Loop,
        LoopSection,
        Once,
        PingPong,
        RandomFrame,
        RandomLoop,
        Single
    }

    public string name = "Default";
    public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
    public float fps = 30f;
    public int loopStart;
    public WrapMode wrapMode = WrapMode.Loop;
}
