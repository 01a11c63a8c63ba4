/*
 * Passes each element of a sequence through unchanged after running an action on it; nothing runs
 * until the result is enumerated, and each enumeration runs the action again.
 */
using System;
using System.Collections.Generic;

namespace AssetTracker.Reference.Extensions
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> input, Action<T> action)
        {
            foreach (var item in input)
            {
                action(item);
                yield return item;
            }
        }
    }
}
