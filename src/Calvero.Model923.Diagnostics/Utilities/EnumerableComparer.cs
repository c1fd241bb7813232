using System.Collections.Generic;

namespace Calvero.Model923.Diagnostics.Utilities
{
    /// <summary>
    /// Orders sequences lexicographically: the first unequal pair decides, otherwise the shorter
    /// sequence is smaller.
    /// </summary>
    public class EnumerableComparer<T> : IComparer<IEnumerable<T>>
    {
        private IComparer<T> _comparer;

        /// <summary>
        /// Creates a comparer using the default comparer for the type T.
        /// </summary>
        public EnumerableComparer()
        {
            _comparer = Comparer<T>.Default;
        }

        /// <summary>
        /// Creates a comparer using a specific comparer for the type T.
        /// </summary>
        public EnumerableComparer(IComparer<T> comparer)
        {
            _comparer = comparer;
        }

        /// <summary>
        /// Compare two sequences in a somewhat dictionary-like way.
        /// </summary>
        /// <remarks>
        /// The sequences are walked in tandem, and the first different set of elements determine the return value.
        /// When one sequence is a prefix of the other, the prefix is shorter than the longer sequence.
        /// Two zero length sequences are considered equal.
        /// </remarks>
        public int Compare(IEnumerable<T> x, IEnumerable<T> y)
        {
            // compare elements of both sequences
            using (var xenumerator = x.GetEnumerator())
            using (var yenumerator = y.GetEnumerator())
            {
                // The loop ends only at a difference or at the end of a sequence, so two identical
                // infinite sequences never return.
                while (true)
                {
                    // Both enumerators advance on every pass, so their elements stay aligned. {1,
                    // 2} vs {1, 2, 3} gives -1, and {1, 3} vs {1, 2, 3} is positive.
                    var xmoved = xenumerator.MoveNext();
                    var ymoved = yenumerator.MoveNext();
                    // if both sequences run out at the same time
                    // the are equal
                    if (!xmoved & !ymoved)
                        return 0;
                    // if one sequence runs out first
                    // it is shorter
                    if (!xmoved)
                        return -1;
                    if (!ymoved)
                        return 1;

                    // compare the corresponding element
                    var comparison = _comparer.Compare(xenumerator.Current, yenumerator.Current);
                    // stop if they are different
                    if (comparison != 0)
                        return comparison;
                }
            }
        }
    }
}
