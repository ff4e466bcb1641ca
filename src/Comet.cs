/*
 * Plays a one-shot comet animation with a given tint and uniform scale. When the clip completes,
 * the object is deactivated, so an inactive comet is free to be shown again.
 */
using UnityEngine;

public class Comet : CachedBehaviour
{
    public tk2dSpriteAnimator Animator;

    void Start()
    {
        Animator.AnimationCompleted += Animator_AnimationCompleted;
    }

    public void Show(Color color, float scale)
    {
        gameObject.SetActive(true);
        Animator.Sprite.color = color;
        Animator.Sprite.scale = new Vector3(scale, scale, 1);
        Animator.Stop();
        Animator.Play();
    }

    private void Animator_AnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        gameObject.SetActive(false);
    }
}
