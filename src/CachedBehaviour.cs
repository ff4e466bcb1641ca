using UnityEngine;

/// <summary>
/// Base of the game's behaviours. Reset() is called by Pool when an instance is handed out again
/// (it is not Unity's editor message).
/// </summary>
public class CachedBehaviour : MonoBehaviour
{
    public virtual void Reset()
    {
    }
}
