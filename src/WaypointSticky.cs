/*
 * Sticky waypoint with a trigger sphere that makes an airborne player catch it on contact. The
 * sphere's radius is the waypoint radius plus Consts.Waypoint.StickyZoneLength, refreshed on each
 * Radius assignment in play mode. Its center is shifted along Z to the player's depth during Init.
 * Lightning loops its Idle clip from Enable onward, and a catch replays Idle.
 */
using UnityEngine;

public class WaypointSticky : WaypointRegular
{
    public SphereCollider StickyCollider;
    
    public override WaypointStyle Style
    {
        get
        {
            return WaypointStyle.Sticky;
        }
    }

    public override int Radius
    {
        get
        {
            return base.Radius;
        }
        set
        {
            base.Radius = value;
            // Editor-time assignments leave the collider untouched.
            if (Application.isPlaying)
            {
                UpdateColliderRadius();
            }
        }
    }

    public override bool Init()
    {
        if (base.Init())
        {
            // The local center moves by the player's world Z minus the waypoint's, so the sphere
            // lies at the player's depth.
            StickyCollider.center = new Vector3(0,
                                                0,
                                                Game.Player.transform.position.z - transform.position.z);
            return true;
        }
        return false;
    }

    public override void Configure(WaypointStyle style, WaypointType type, int radius, Line line, int lineIndex, bool isPlateau,
                                   int levelIndex, Stage stage, Level level, Vector3 pos, int direction, int rotationSpeed,
                                   WaypointSettings settings)
    {
        base.Configure(style, type, radius, line, lineIndex, isPlateau, levelIndex, stage, level, pos, direction, rotationSpeed, settings);
        // The internal bound is always yellow, replacing the type color set by the base.
        BoundsInternal.color = Color.yellow;
    }

    public override void Enable(bool immediate)
    {
        base.Enable(immediate);
        Lightning.gameObject.SetActive(true);
        Lightning.Play("Idle", true);
        StickyCollider.enabled = true;
    }

    public override bool Disable(bool immediate)
    {
        StickyCollider.enabled = false;
        return base.Disable(immediate);
    }

    public override void Catch(Vector2 directionFromPlayer)
    {
        base.Catch(directionFromPlayer);
        Lightning.Play("Idle", true);
    }

    void UpdateColliderRadius()
    {
        StickyCollider.radius = Radius + Consts.Waypoint.StickyZoneLength;
    }

    void HandleCollision(Collider other)
    {
        // Ignores every other body, and the player too unless it is in the air.
        if (other.attachedRigidbody != Game.Player.rigidbody || Game.Player.State != PlayerState.InAir)
        {
            return;
        }
        // Turning the trigger off first stops OnTriggerStay from forcing the catch again; Enable
        // turns it back on.
        StickyCollider.enabled = false;
        Game.Player.ForceCatchPoint(this);
    }

    void OnTriggerEnter(Collider other)
    {
        HandleCollision(other);
    }

    void OnTriggerStay(Collider other)
    {
        // Also catches a player that was already inside the sphere when it became airborne.
        HandleCollision(other);
    }
}
