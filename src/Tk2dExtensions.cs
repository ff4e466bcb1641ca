using UnityEngine;

public static class Tk2dExtensions
{
    public static Bounds GetBoundsNotScaled(this tk2dBaseSprite sprite)
    {
        var definition = sprite.CurrentSprite;
        return new Bounds(definition.boundsData[0], definition.boundsData[1]);
    }

    public static int GetWidth(this tk2dBaseSprite sprite)
    {
        return Mathf.RoundToInt(sprite.GetBoundsNotScaled().size.x);
    }

    public static int GetHeight(this tk2dBaseSprite sprite)
    {
        return Mathf.RoundToInt(sprite.GetBoundsNotScaled().size.y);
    }

    public static Vector3 GetSize(this tk2dBaseSprite sprite)
    {
        return sprite.GetBoundsNotScaled().size;
    }

    public static void SetText(this tk2dTextMesh textMesh, string text)
    {
        textMesh.text = text;
        textMesh.Commit();
    }

    /// <summary>
    /// restart: true plays the clip from its first frame even when it is already playing;
    /// false leaves a clip that is already playing running (used for "Disappearance").
    /// </summary>
    public static void Play(this tk2dSpriteAnimator animator, string clipName, bool restart)
    {
        if (!restart && animator.IsPlaying(clipName))
        {
            return;
        }
        animator.Play(clipName);
    }
}
