/*
 * Forwarders that pass Unity physics callbacks from the object they sit on to the waypoint
 * component set in Receiver.
 */
using UnityEngine;

/// <summary>
/// Пробрасывает коллбэки коллизий в компонент, находящийся на типовом месте предка
/// </summary>
public class BlowingCollisionRedirector : CachedBehaviour
{
    public WaypointBlowing Receiver;

    private void OnTriggerEnter(Collider other)
    {
        Receiver.OnTriggerEnter(other);
    }

    private void OnTriggerStay(Collider other)
    {
        Receiver.OnTriggerStay(other);
    }
}

public class PinballCollisionRedirector : CachedBehaviour
{
    public WaypointPinball Receiver;

    /// <summary>
    /// Only collision entry is forwarded, as a non-trigger Collision, unlike the trigger
    /// forwarders.
    /// </summary>
    private void OnCollisionEnter(Collision other)
    {
        Receiver.OnCollisionEnter(other);
    }
}

public class RailwayCollisionRedirector : CachedBehaviour
{
    public WaypointRailway Receiver;

    private void OnTriggerEnter(Collider other)
    {
        Receiver.OnTriggerEnter(other);
    }
}
