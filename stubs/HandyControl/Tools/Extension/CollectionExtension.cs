// Stand-in for HandyControl's collection extensions (HandyControl is served by no package registry).
using System;
using System.Collections.Generic;

namespace HandyControl.Tools.Extension
{
    public static class CollectionExtension
    {
        /// <summary>
        /// Adds the items one by one, in their order.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Runs the action on each item, in their order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }
    }
}
