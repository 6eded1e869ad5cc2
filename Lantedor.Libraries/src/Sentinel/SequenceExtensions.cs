using System.Collections.Generic;

namespace Lantedor.Sentinel.Common
{
    /// <summary>
    /// Extension methods on sequences.
    /// </summary>
    public static class SequenceExtensions
    {
        /// <summary>
        /// Joins the text of the elements of a sequence with a separator.
        /// </summary>
        /// <typeparam name="T">The element type.</typeparam>
        /// <param name="source">The elements.</param>
        /// <param name="separator">The text put between two elements.</param>
        /// <returns>The joined text; empty for an empty sequence.</returns>
        public static string StringJoin<T>(this IEnumerable<T> source, string separator)
        {
            return string.Join(separator, source);
        }
    }
}
