using System;
using System.Collections.Concurrent;

namespace Lantedor.Utils
{
    /// <summary>
    /// Enum-to-name conversion cached per value, with the same text as <see cref="Enum.ToString()"/>.
    /// </summary>
    public static class FastEnum
    {
        /// <summary>
        /// Gets the name of an enum value.
        /// </summary>
        /// <typeparam name="TEnum">The enum type.</typeparam>
        /// <param name="value">The value.</param>
        /// <returns>The text <see cref="Enum.ToString()"/> gives for the value.</returns>
        public static string ToString<TEnum>(TEnum value) where TEnum : struct, Enum
        {
            return Names<TEnum>.s_names.GetOrAdd(value, v => v.ToString());
        }

        /// <summary>
        /// The names already computed for one enum type.
        /// </summary>
        private static class Names<TEnum> where TEnum : struct, Enum
        {
            internal static readonly ConcurrentDictionary<TEnum, string> s_names = new ConcurrentDictionary<TEnum, string>();
        }
    }
}
