// Replacement for 2D Toolkit (tk2d): an animation library, i.e. a list of clips looked up by name.
using UnityEngine;

public class tk2dSpriteAnimation : MonoBehaviour
{
    public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

    public tk2dSpriteAnimationClip GetClipByName(string name)
    {
        int id = GetClipIdByName(name);
        return id < 0 ? null : clips[id];
    }

    public int GetClipIdByName(string name)
    {
        for (int i = 0; i < clips.Length; i++)
        {
            if (clips[i].name == name)
            {
                return i;
            }
        }

        return -1;
    }
}
