using System;

namespace Lantedor
{
    /// <summary>
    /// Argument checks that throw the matching argument exception.
    /// </summary>
    public static class Guard
    {
        /// <summary>
        /// Ensures a string argument is neither null nor empty.
        /// </summary>
        /// <param name="value">The argument value.</param>
        /// <param name="argumentName">The argument name, reported in the exception.</param>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="value"/> is empty.</exception>
        public static void ArgumentNotNullOrEmptyString(string value, string argumentName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(argumentName);
            }
            if (value.Length == 0)
            {
                throw new ArgumentException("The string must not be empty.", argumentName);
            }
        }
    }
}
