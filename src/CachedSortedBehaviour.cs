/// <summary>
/// A pooled behaviour kept in a SortedUniqueList, ordered by SortPosition (the world x).
/// </summary>
public class CachedSortedBehaviour : CachedBehaviour
{
    public float SortPosition { get; set; }

    /// <summary>
    /// Called by Pool.Free / FreeAll after the object was deactivated.
    /// </summary>
    public virtual void ReturnToPool()
    {
    }
}
