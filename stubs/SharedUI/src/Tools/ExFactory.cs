// Stand-in for the missing SharedUI UI helper library: exception factory.
using System;

namespace SharedUI.Tools
{
    /// <summary>
    /// Each method builds an exception and returns it without throwing, so callers write "throw
    /// ExFactory.X(...)".
    /// </summary>
    public static class ExFactory
    {
        /// <summary>
        /// Returns an <see cref="ArgumentException"/> for the named parameter.
        /// </summary>
        public static ArgumentException Argument(string paramName, string message)
            => new ArgumentException(message, paramName);

        /// <summary>
        /// Returns an <see cref="ArgumentNullException"/> saying the value of the type is null.
        /// </summary>
        public static ArgumentNullException ArgumentNull(string paramName, Type paramType)
            => new ArgumentNullException(paramName, $"The provided {paramType} is null.");

        /// <summary>
        /// Returns an <see cref="ArgumentNullException"/> saying the value of the type is null or
        /// empty.
        /// </summary>
        public static ArgumentNullException ArgumentNullOrEmpty(string paramName, Type paramType)
            => new ArgumentNullException(paramName, $"The provided {paramType} is null or empty.");
    }
}
