/*
 * Array helpers: a null-or-empty test, and membership of a value in a params list through
 * Array.IndexOf.
 */
using System;

public static class ArrayExtensions
{
    public static bool IsNullOrEmpty<T>(this T[] array)
    {
        return array == null || array.Length == 0;
    }

    public static bool In<T>(this T value, params T[] values)
    {
        return Array.IndexOf(values, value) >= 0;
    }
}
