/*
 * Returns the first element of a list or array, throwing ArgumentNullException for null input.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 提供了取集合首个元素的方法
/// </summary>
internal static class CollectionHelper
{
    internal static T FirstOrDefaultFromList<T>(List<T> list)
    {
        if (list == null)
        {
            throw new ArgumentNullException();
        }

        if (list.Count > 0)
        {
            return list[0];
        }

        // An empty list gives default(T), such as 0 for int, which callers cannot tell from a
        // stored 0.
        return default(T);
    }

    internal static T FirstOrDefaultFromArray<T>(T[] array)
    {
        if (array == null)
        {
            throw new ArgumentNullException();
        }

        if (array.Length != 0)
        {
            return array[0];
        }

        return default(T);
    }
}
