using System.Collections.Generic;

namespace Mobile.Core
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The position of the first element equal to item, or -1 when there is none.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> source, T item)
        {
            if (source == null)
                return -1;

            var comparer = EqualityComparer<T>.Default;
            var index = 0;
            foreach (var element in source)
            {
                if (comparer.Equals(element, item))
                    return index;
                index++;
            }

            return -1;
        }
    }
}
