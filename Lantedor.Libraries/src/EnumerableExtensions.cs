using System;
using System.Collections.Generic;

namespace Lantedor
{
    /// <summary>
    /// Extension methods on sequences.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs an action on each element of a sequence, in order.
        /// </summary>
        /// <typeparam name="T">The element type.</typeparam>
        /// <param name="source">The elements.</param>
        /// <param name="action">The action to run on each element.</param>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            foreach (T item in source)
            {
                action(item);
            }
        }
    }
}
