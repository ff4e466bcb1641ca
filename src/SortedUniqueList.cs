/*
 * Keeps CachedSortedBehaviour items in ascending SortPosition, with no duplicates under the List's
 * default equality. Add finds the first position at or above the new item's by binary search, then
 * steps past equal positions, so items with equal positions keep their insertion order. The order
 * is set only on Add: the list does not move an item whose SortPosition changes afterward, and
 * GetStartIndex relies on the order being intact.
 */
using System.Collections;
using System.Collections.Generic;

public class SortedUniqueList<T> : IEnumerable<T> where T : CachedSortedBehaviour
{
    private readonly List<T> _items;

    public SortedUniqueList()
    {
        _items = new List<T>();
    }

    public SortedUniqueList(int capacity)
    {
        _items = new List<T>(capacity);
    }

    public int Count
    {
        get { return _items.Count; }
    }

    public T this[int index]
    {
        get { return _items[index]; }
    }

    public void Add(T item)
    {
        // A duplicate Add is ignored. The Contains check scans the whole list, so Add is linear
        // even though the insertion point is found by binary search.
        if (_items.Contains(item))
        {
            return;
        }

        // after the items with the same position
        var index = GetStartIndex(item.SortPosition);
        // Example: positions [1, 2, 2, 5] and a new item at 2. GetStartIndex gives 1, the loop
        // stops at 3, and the new item goes after both existing 2s.
        while (index < _items.Count && _items[index].SortPosition <= item.SortPosition)
        {
            index++;
        }
        _items.Insert(index, item);
    }

    public bool Remove(T item)
    {
        return _items.Remove(item);
    }

    public void RemoveAt(int index)
    {
        _items.RemoveAt(index);
    }

    public void Clear()
    {
        _items.Clear();
    }

    public bool Contains(T item)
    {
        return _items.Contains(item);
    }

    public int IndexOf(T item)
    {
        return _items.IndexOf(item);
    }

    /// <summary>
    /// Index of the first item whose SortPosition is >= sortPosition (Count when there is none).
    /// </summary>
    public int GetStartIndex(float sortPosition)
    {
        // Binary search over [min, max). Example with [1, 2, 2, 5]: searching 2 gives 1, searching
        // 3 gives 3, and searching 6 gives 4, which equals Count.
        int min = 0, max = _items.Count;
        while (min < max)
        {
            var middle = (min + max) / 2;
            if (_items[middle].SortPosition < sortPosition)
            {
                min = middle + 1;
            }
            else
            {
                max = middle;
            }
        }
        return min;
    }

    public IEnumerator<T> GetEnumerator()
    {
        return _items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
