/*
 * Keeps per-prefab free lists of instances for reuse. Get takes the last free instance or creates
 * one and records it as in use; Free and FreeAll deactivate in-use instances and put each back on
 * its prefab's free list, found through the map that Create fills.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps instances of prefabs for reuse. Get hands out an active instance (Reset() called on CachedBehaviours,
/// isNew on its first hand-out), Free deactivates it again (then ReturnToPool() on CachedSortedBehaviours).
/// Prepared instances wait inactive under their container.
/// </summary>
public class Pool<T> where T : Component
{
    private readonly Dictionary<T, List<T>> _freeByPrefab = new Dictionary<T, List<T>>();
    /// <summary>
    /// Every created instance maps to its prefab so Release can find the right free list; entries
    /// are never removed.
    /// </summary>
    private readonly Dictionary<T, T> _prefabByInstance;
    /// <summary>
    /// Holds every instance ever handed out; HashSet.Add is true only the first time, which gives
    /// isNew.
    /// </summary>
    private readonly HashSet<T> _handedOut;
    private readonly List<T> _used;

    public Pool(int capacity)
    {
        _prefabByInstance = new Dictionary<T, T>(capacity);
        _handedOut = new HashSet<T>();
        _used = new List<T>(capacity);
    }

    public void Prepare(T prefab, Transform container, int count)
    {
        var free = GetFreeList(prefab);
        for (var i = 0; i < count; i++)
        {
            var obj = Create(prefab, container);
            obj.gameObject.SetActive(false);
            free.Add(obj);
        }
    }

    public T Get(T prefab, Transform container)
    {
        bool isNew;
        return Get(prefab, container, out isNew);
    }

    public T Get(T prefab, Transform container, out bool isNew)
    {
        var free = GetFreeList(prefab);
        T obj = null;
        // Free instances destroyed meanwhile compare equal to null under Unity and are dropped.
        while (obj == null && free.Count > 0)
        {
            obj = free[free.Count - 1];
            free.RemoveAt(free.Count - 1);
        }

        if (obj == null)
        {
            obj = Create(prefab, container);
        }
        else if (obj.transform.parent != container)
        {
            obj.transform.parent = container;
        }

        isNew = _handedOut.Add(obj);
        _used.Add(obj);

        var cached = obj as CachedBehaviour;
        if (cached != null)
        {
            // Reset runs before SetActive(true), so the instance is reset before it becomes active
            // again.
            cached.Reset();
        }
        obj.gameObject.SetActive(true);

        return obj;
    }

    public void Free(T obj)
    {
        // Objects not currently handed out, including ones freed twice, are ignored.
        if (!_used.Remove(obj))
        {
            return;
        }

        Release(obj);
    }

    public void FreeAll()
    {
        // _used is cleared before releasing, so a Free made during the loop finds nothing and
        // returns.
        var used = _used.ToArray();
        _used.Clear();
        foreach (var obj in used)
        {
            Release(obj);
        }
    }

    private void Release(T obj)
    {
        if (obj == null)
        {
            return;
        }

        obj.gameObject.SetActive(false);

        var sorted = obj as CachedSortedBehaviour;
        if (sorted != null)
        {
            sorted.ReturnToPool();
        }

        GetFreeList(_prefabByInstance[obj]).Add(obj);
    }

    private T Create(T prefab, Transform container)
    {
        var obj = (T)Object.Instantiate(prefab);
        obj.gameObject.name = prefab.gameObject.name;
        obj.transform.parent = container;
        // Position is zeroed under the container, while rotation and scale are copied from the
        // prefab.
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localRotation = prefab.transform.localRotation;
        obj.transform.localScale = prefab.transform.localScale;
        _prefabByInstance.Add(obj, prefab);
        return obj;
    }

    private List<T> GetFreeList(T prefab)
    {
        List<T> free;
        if (!_freeByPrefab.TryGetValue(prefab, out free))
        {
            free = new List<T>();
            _freeByPrefab.Add(prefab, free);
        }
        return free;
    }
}
