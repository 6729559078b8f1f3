// Stand-in for the maker's shared library: searches over sorted interval lists, and grouping.
using System;
using System.Collections.Generic;

namespace C1.Silverlight
{
    public static class Algorithms
    {
        /// <summary>
        /// Binary search in items sorted by start with disjoint [start, end) intervals: -1 when the
        /// list is empty or the value comes before the first start, Count when it comes after the
        /// last end, else the last item whose start is at or before the value (the one holding it,
        /// or the one before the gap it falls in). A value equal to the last end gives the last item.
        /// </summary>
        public static int FindValue<T, TKey>(this IList<T> list, Func<T, TKey> start, Func<T, TKey> end, TKey value)
        {
            Comparer<TKey> comparer = Comparer<TKey>.Default;
            if (list.Count == 0 || comparer.Compare(value, start(list[0])) < 0)
            {
                return -1;
            }
            if (comparer.Compare(value, end(list[list.Count - 1])) > 0)
            {
                return list.Count;
            }
            int low = 0, high = list.Count - 1;
            while (low < high)
            {
                int middle = (low + high + 1) / 2;
                if (comparer.Compare(start(list[middle]), value) <= 0)
                {
                    low = middle;
                }
                else
                {
                    high = middle - 1;
                }
            }
            return low;
        }

        /// <summary>
        /// The items, in order, whose [start, end) meets [from, to); one starting at to is left out.
        /// </summary>
        public static IEnumerable<T> FindRange<T, TKey>(this IList<T> list, Func<T, TKey> start, Func<T, TKey> end, TKey from, TKey to)
        {
            Comparer<TKey> comparer = Comparer<TKey>.Default;
            for (int i = Math.Max(0, list.FindValue(start, end, from)); i < list.Count && comparer.Compare(start(list[i]), to) < 0; i++)
            {
                if (comparer.Compare(end(list[i]), from) > 0 || comparer.Compare(start(list[i]), from) >= 0)
                {
                    yield return list[i];
                }
            }
        }

        /// <summary>
        /// Splits the sequence into runs of consecutive items; an item joins the current run when
        /// sameGroup(previous item, item) is true.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> GroupSequences<T>(this IEnumerable<T> source, Func<T, T, bool> sameGroup)
        {
            List<T> group = null;
            foreach (T item in source)
            {
                if (group != null && !sameGroup(group[group.Count - 1], item))
                {
                    yield return group;
                    group = null;
                }
                (group ??= new List<T>()).Add(item);
            }
            if (group != null)
            {
                yield return group;
            }
        }
    }
}
