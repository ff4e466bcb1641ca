/*
 * Base for pooled world objects that the player can hit. Configure places the object, scales its
 * sprite and sizes a trigger sphere from the idle sprite's unscaled half-width times the settings
 * scale. Touching the player reports the hit to Game.Player and disables the object. Disabling
 * either deactivates at once or plays Disappearance, whose completion deactivates the GameObject
 * and raises Deactivated. Random bonuses borrow a shared animation library, and Reset swaps the
 * original back.
 */
using System;
using UnityEngine;

public abstract class WorldObject : CachedSortedBehaviour
{
    public tk2dSpriteAnimator Animator;

    /// <summary>
    /// Cached unscaled half-size of the idle sprite; zero means not yet measured.
    /// </summary>
    [NonSerialized]
    protected int _initialHalfWidth;
    [NonSerialized]
    protected int _initialHalfHeight;
    [NonSerialized]
    private tk2dSpriteAnimation _defaultAnimationLibrary;
    [NonSerialized]
    protected Collider _boundsCollider;

    public event EventHandler<WorldObject, EventArgs> Deactivated;

    public abstract ObjectType Type { get; }
    public abstract ObjectGenerationType GenerationType { get; }
    public virtual float PlayerCollisionForceNonScaled { get { return 0; } }
    public virtual float ObjectCollisionForceNonScaled { get { return -PlayerCollisionForceNonScaled; } }
    public abstract int HealthDelta { get; }
    public ObjectSettings Settings { get; private set; }
    public virtual PlayerSpeedSettings SpeedSettings { get { return null; } }
    public virtual float ActiveTime { get { return 0f; } }
    public virtual int Score { get { return 0; } }
    public virtual Color ScoreColor { get { return Color.white; } }
    public ObjectPosition Position { get; private set; }
    public abstract bool IsNegative { get; }
    public abstract bool CanRandom { get; }
    protected virtual string StartAnimationName { get { return "Idle"; } }

    public virtual int GetHalfWidth(ObjectSettings settings)
    {
        UpdateInitialSize();
        // Example: a measured half-width of 32 and a Scale of 1.5 give 48, truncated to int.
        return (int)(_initialHalfWidth * settings.Scale);
    }
    
    public virtual int GetOffsetRadius(ObjectSettings settings)
    {
        // Negative and positive objects add different clearance lengths to the half-width.
        return GetHalfWidth(settings) + (IsNegative ? Consts.WorldObject.NegativeObjectOffsetLength : Consts.WorldObject.PositiveObjectOffsetLength);
    }

    public virtual void Configure(Vector2Int pos, ObjectPosition objPos, ObjectSettings settings, int curVisibleX)
    {
        transform.localPosition = pos;
        SortPosition = pos.x;
        // Settings must be assigned before UpdateCollider, which sizes the sphere from them.
        Position = objPos;
        Settings = settings;
        Animator.Sprite.scale = new Vector3(settings.Scale, settings.Scale, settings.Scale);
        UpdateCollider(false);

        if(settings.Type == ObjectType.RandomBonus)
        {
            // The library in use before the first swap is remembered once, so Reset can restore
            // it.
            if(_defaultAnimationLibrary == null)
            {
                _defaultAnimationLibrary = Animator.Library;
            }
            string playingAnimation = null;
            if(Animator.Playing)
            {
                playingAnimation = Animator.CurrentClip.name;
            }
            Animator.Library = World.Instance.RandomBonusAnimation;
            // A clip that was playing restarts under the same name from the bonus library.
            if(playingAnimation != null)
            {
                Animator.Play(playingAnimation, true);
            }
        }
    }

    public override void Reset()
    {
        base.Reset();
        transform.ReplaceZLocal(0);
        Position = null;
        Settings = null;
        // createOnly avoids sizing the collider, since Settings was just cleared to null.
        UpdateCollider(true);
        EnableColliders();
        if (_defaultAnimationLibrary != null)
        {
            Animator.Library = _defaultAnimationLibrary;
        }
        Animator.Play(StartAnimationName, true);
    }

    public override void ReturnToPool()
    {
        base.ReturnToPool();
        Position = null;
        Settings = null;
    }

    public void Disable(bool immediate)
    {
        // Ignored when the object is already inactive or mid-disappearance, so repeated hits do
        // not restart the animation.
        if (!gameObject.activeSelf || IsDisappearancePlaying())
        {
            return;
        }
        DisableColliders();
        if (immediate)
        {
            OnDeactivated();
        }
        else
        {
            PlayDisappearance();
        }
    }

    protected virtual void PlayDisappearance()
    {
        Animator.Play("Disappearance", false);
    }

    protected virtual bool IsDisappearancePlaying()
    {
        return Animator.IsPlaying("Disappearance");
    }

    protected virtual void Start()
    {
        Animator.AnimationCompleted += Animator_AnimationCompleted;
    }

    protected void OnTriggerEnter(Collider other)
    {
        if (other.gameObject == Game.Player.gameObject)
        {
            OnCollideWithPlayer();
        }
    }

    protected virtual void DisableColliders()
    {
        // Expects the collider created by UpdateCollider, which both Configure and Reset call.
        _boundsCollider.enabled = false;
    }

    protected virtual void EnableColliders()
    {
        if (_boundsCollider != null)
        {
            _boundsCollider.enabled = true;
        }
    }

    protected virtual void OnCollideWithPlayer()
    {
        Game.Player.CollideWithObject(this);
        Disable(false);
    }

    protected virtual void UpdateCollider(bool createOnly)
    {
        if (_boundsCollider == null)
        {
            var collider = gameObject.AddComponent<SphereCollider>();
            collider.isTrigger = true;
            // The center is shifted along z by the depth difference to the player at creation,
            // placing the sphere in the player's plane.
            collider.center = new Vector3(0, 0, Game.Player.transform.position.z - transform.position.z);
            _boundsCollider = collider;
        }
        if(!createOnly)
        {
            ((SphereCollider)_boundsCollider).radius = GetHalfWidth(Settings);
        }
    }

    protected void UpdateInitialSize()
    {
        if (_initialHalfWidth == 0)
        {
            tk2dSpriteAnimationClip clip = null;
            float time = 0;
            // The current clip and its time are saved so that measuring frame 0 of Idle does not
            // disturb playback. Afterwards the saved clip resumes, or the animator stops if
            // nothing was playing.
            if(Animator.Playing)
            {
                clip = Animator.CurrentClip;
                time = Animator.ClipTimeSeconds;
            }
            Animator.PlayFromFrame("Idle", 0);
            // Unscaled bounds keep the measurement independent of the scale set in Configure.
            var bounds = Animator.Sprite.GetBoundsNotScaled();
            _initialHalfWidth = (int)bounds.extents.x;
            _initialHalfHeight = (int)bounds.extents.y;
            if(clip != null)
            {
                Animator.PlayFrom(clip, time);
            }
            else
            {
                Animator.Stop();
            }
        }
    }

    protected void OnDeactivated()
    {
        // The GameObject is deactivated before listeners are notified.
        gameObject.SetActive(false);
        Deactivated.InvokeThreadSafe(this, EventArgs.Empty);
    }

    private void Animator_AnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        // When Disappearance ends the object is deactivated; when Appearance ends the animator
        // switches to a looping Idle.
        if (clip.name == "Disappearance")
        {
            OnDeactivated();
        }
        else if (clip.name == "Appearance")
        {
            animator.Play("Idle", true);
        }
    }
}
