/*
 * Spins the object about its z axis at 360 degrees per second, independent of frame rate.
 */
using UnityEngine;

public class LoadingAnimation : CachedBehaviour
{
    private const float Speed = 360.0f;
    
    private void Update()
    {
        Vector3 v = transform.localEulerAngles;
        v.z += Time.deltaTime * Speed;
        transform.localEulerAngles = v;
    }
}
