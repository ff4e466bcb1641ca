// Replacement for 2D Toolkit (tk2d): one frame of a clip (the sprite to show, and an optional event).
[System.Serializable]
public class tk2dSpriteAnimationFrame
{
    public tk2dSpriteCollectionData spriteCollection;
    public int spriteId;
    public bool triggerEvent;
}
