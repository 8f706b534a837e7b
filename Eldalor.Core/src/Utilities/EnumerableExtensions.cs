namespace Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class EnumerableExtensions
    {
        /// <summary>
        /// The items with all their descendants, at every depth, each item before its children.
        /// </summary>
        public static IEnumerable<T> Flatten<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> children)
        {
            return source.SelectMany(item => new[] { item }.Concat((children(item) ?? Enumerable.Empty<T>()).Flatten(children)));
        }
    }
}
