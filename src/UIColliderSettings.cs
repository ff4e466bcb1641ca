/*
 * A component with a target object and a flag on whether its collider can be updated.
 */
using UnityEngine;


public class UIColliderSettings : CachedBehaviour
{
	public GameObject ColliderTarget;
	public bool CanUpdateCollider = true;
}
