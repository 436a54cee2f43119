using System;
using System.Collections.Generic;

namespace Imps.Utils
{
    /// <summary>
    /// Helper class for collections
    /// </summary>
    public static class CollectionHelper
    {
        /// <summary>
        /// Orders pairs by key, with null keys placed first.
        /// </summary>
        private static int KeyValueArrayComparison<T, TContext>(KeyValuePair<T, TContext> x, KeyValuePair<T, TContext> y)
        where T : IComparable
        {
            if (x.Key == null && y.Key != null)
            {
                return -1;
            }
            else if ((x.Key == null && y.Key == null))
            {
                return 0;
            }
            else
            {
                return x.Key.CompareTo(y.Key);
            }
        }
        /// <summary>
        /// Get difference of different versions of one array
        /// </summary>
        /// <typeparam name="T">Element type of arrays</typeparam>
        /// <param name="colCurrent">Current version of array</param>
        /// <param name="colNew">New version of array</param>
        /// <param name="includeUpdate">Whether the elements present in new and current array will be included as updated element.</param>
        /// <returns>An instance of RefreshResult object contains delete, add, and update elements.</returns>
        public static RefreshResult<T, TContext> RefreshCollection<T, TContext>(T[] colCurrent, KeyValuePair<T, TContext>[] colNew, bool includeUpdate)
            where T : IComparable
        {
            // The larger input length bounds every result collection, so they need not grow during
            // the walk.
            RefreshResult<T, TContext> rr = new RefreshResult<T, TContext>(Math.Max(colCurrent.Length, colNew.Length));
            int i = 0;
            int j = 0;
            // Both arrays are sorted in place, so callers see their arrays reordered. The merge
            // walk below depends on both being in the same ascending order.
            Array.Sort(colCurrent);
            Array.Sort(colNew, KeyValueArrayComparison);

            // Example: current [1,3,5] and new [3,6] give delete {1,5}, update {3} and add {6}.
            for (i = 0; i < colCurrent.Length; i++)
            {
                T c = colCurrent[i];
                if (j < colNew.Length)
                {
                    //still not reach end of colNew
                    while (j < colNew.Length)
                    {
                        KeyValuePair<T, TContext> n = colNew[j];
                        T kn = n.Key;
                        // Elements of colCurrent must be non-null, since CompareTo is called on
                        // them.
                        int r = c.CompareTo(kn);
                        if (r == 0)
                        {
                            if (includeUpdate)
                            {
                                // ToUpdate and ToAdd are dictionaries, so a duplicate or null key
                                // in colNew makes Add throw.
                                rr.ToUpdate.Add(c, n.Value);
                            }
                            j++;
                            //break inner loop to read next c
                            break;
                        }
                        else if (r < 0)
                        {
                            // c sorts before the current new key, so it is absent from the new
                            // array. j is kept so the next c compares against the same key.
                            rr.ToDelete.Add(c);
                            //break inner loop to read next c
                            break;
                        }
                        else
                        {
                            // The new key sorts before c, so it is absent from the current array.
                            // j advances while c stays.
                            rr.ToAdd.Add(kn, n.Value);
                            j++;
                            if (j == colNew.Length)
                            {
                                // The new array is exhausted with c still unmatched, so c is deleted.
                                rr.ToDelete.Add(c);
                            }
                            continue;
                        }
                    }
                }
                else
                {
                    // The new array is exhausted, so every remaining current element is deleted.
                    rr.ToDelete.Add(c);
                }
            }
            // New keys greater than the last current element are all added.
            while (j < colNew.Length)
            {
                rr.ToAdd.Add(colNew[j].Key, colNew[j].Value);
                j++;
            }
            return rr;
        }

        /// <summary>
        /// Strongly typed refresh result for collection
        /// </summary>
        public class RefreshResult<T, TContext>
        {
            private List<T> _toDel;
            private Dictionary<T, TContext> _toUpdate;
            private Dictionary<T, TContext> _toAdd;

            /// <summary>
            /// Initialize a refresh result instance
            /// </summary>
            public RefreshResult()
                : this(-1)
            {
            }

            /// <summary>
            /// Initialize a refresh result instance
            /// </summary>
            /// <param name="capacity">Initial capacity of lists and dictionary used in the instance.</param>
            public RefreshResult(int capacity)
            {
                // A capacity of zero or less uses default sizes. The parameterless constructor
                // passes -1 to select this.
                if (capacity <= 0)
                {
                    _toDel = new List<T>();
                    _toUpdate = new Dictionary<T, TContext>();
                    _toAdd = new Dictionary<T, TContext>();
                }
                else
                {
                    _toDel = new List<T>(capacity);
                    _toUpdate = new Dictionary<T, TContext>(capacity);
                    _toAdd = new Dictionary<T, TContext>(capacity);

                }

            }

            /// <summary>
            /// Deleted items
            /// </summary>
            public List<T> ToDelete
            {
                get { return _toDel; }
            }

            /// <summary>
            /// Updataed items
            /// </summary>
            public Dictionary<T, TContext> ToUpdate
            {
                get { return _toUpdate; }
            }

            /// <summary>
            /// Added items
            /// </summary>
            public Dictionary<T, TContext> ToAdd
            {
                get { return _toAdd; }
            }

        }
    }
}
