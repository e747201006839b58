/*
 * Gives LINQ-friendly helpers: the direct children of a GameObject in transform order, and an
 * endless round-robin walk over an array from any start position.
 */
using System.Collections.Generic;
using UnityEngine;

public static class GameObjectExtensions
{
    public static IEnumerable<GameObject> Children(this GameObject source)
    {
        foreach (Transform ct in source.transform)
        {
            yield return ct.gameObject;
        }
    }

    // https://codereview.stackexchange.com/questions/6250/optimization-for-a-c-sharp-infinite-collection-implementation-is-it-possible
    public static IEnumerable<T> InfiniteCycle<T>(this T[] contents, long start = 0)
    {
        int length = contents.Length;
        // Starts one before start modulo length so the first step lands on it; with length 3 and
        // start 4 it yields items 1, 2, 0, 1 and so on.
        int index = (int)(start % length) - 1;
        while (true)
        {
            index = (index + 1) % length;
            yield return contents[index];
        }
    }
}
