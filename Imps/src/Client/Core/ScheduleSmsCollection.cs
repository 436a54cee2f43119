/*
 * Wraps a list of ScheduleSms entries and can keep them sorted. Add and Remove lock SyncRoot; Add
 * skips items already contained and re-sorts after every call. The other members do not lock.
 * Turning Sorted on with no comparer installs the nested comparer, which orders entries by
 * SendTime and then by Message. Lookup by id is a linear scan.
 */
namespace Imps.Client.Core
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class ScheduleSmsCollection : ICollection<ScheduleSms>, IEnumerable<ScheduleSms>, IEnumerable
    {
        private List<ScheduleSms> _col;
        private IComparer<ScheduleSms> _comparer;
        private bool _sorted;
        private object _syncObj = new object();

        public ScheduleSmsCollection()
        {
            this._col = new List<ScheduleSms>();
        }

        /// <summary>
        /// An item already contained is not added twice, but the sort still runs.
        /// </summary>
        public void Add(ScheduleSms item)
        {
            lock (this.SyncRoot)
            {
                if (!this._col.Contains(item))
                {
                    this._col.Add(item);
                }
                this.InnerDoSort();
            }
        }

        public void Clear()
        {
            // Empties the list without taking SyncRoot, unlike Add and Remove.
            this._col.Clear();
        }

        public bool Contains(ScheduleSms item)
        {
            return this._col.Contains(item);
        }

        public void CopyTo(ScheduleSms[] array, int arrayIndex)
        {
            throw new Exception();
        }

        public IEnumerator<ScheduleSms> GetEnumerator()
        {
            return this._col.GetEnumerator();
        }

        /// <summary>
        /// Does nothing unless Sorted is true. With no comparer it falls back to List.Sort with the
        /// default comparer for ScheduleSms.
        /// </summary>
        internal void InnerDoSort()
        {
            if (this._sorted)
            {
                if (this.SortComparer != null)
                {
                    this._col.Sort(this.SortComparer);
                }
                else
                {
                    this._col.Sort();
                }
            }
        }

        /// <summary>
        /// Returns false without touching the list when the item is absent. Otherwise it returns
        /// the result of List.Remove, which removes only the first occurrence.
        /// </summary>
        public bool Remove(ScheduleSms item)
        {
            lock (this.SyncRoot)
            {
                if (this._col.Contains(item))
                {
                    return this._col.Remove(item);
                }
                return false;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Returns the first entry whose Id equals the given string, or null when there is none.
        /// The scan does not lock.
        /// </summary>
        public ScheduleSms this[string id]
        {
            get
            {
                foreach (ScheduleSms sms in this._col)
                {
                    if (sms.Id == id)
                    {
                        return sms;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// An out-of-range index throws ArgumentOutOfRangeException from the underlying List.
        /// </summary>
        public ScheduleSms this[int index]
        {
            get
            {
                return this._col[index];
            }
        }

        public int Count
        {
            get
            {
                return this._col.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return ((ICollection<ScheduleSms>)this._col).IsReadOnly;
            }
        }

        /// <summary>
        /// Acts only on a real change. Turning it on with no comparer installs ScheduleSmsComparer
        /// and sorts right away. Turning it off leaves the current order in place, because
        /// InnerDoSort then does nothing.
        /// </summary>
        public bool Sorted
        {
            get
            {
                return this._sorted;
            }
            set
            {
                if (this._sorted != value)
                {
                    this._sorted = value;
                    if (this._sorted && (this._comparer == null))
                    {
                        this._comparer = new ScheduleSmsComparer();
                    }
                    this.InnerDoSort();
                }
            }
        }

        /// <summary>
        /// Replacing the comparer re-sorts at once when Sorted is on. Setting it to null makes
        /// later sorts use the default comparer.
        /// </summary>
        public IComparer<ScheduleSms> SortComparer
        {
            get
            {
                return this._comparer;
            }
            set
            {
                this._comparer = value;
                this.InnerDoSort();
            }
        }

        public object SyncRoot
        {
            get
            {
                return this._syncObj;
            }
        }

        private class ScheduleSmsComparer : IComparer<ScheduleSms>
        {
            /// <summary>
            /// Nulls sort first, then entries by ascending SendTime, with ties broken by Message
            /// through culture-sensitive string.Compare. For example, two entries with the same
            /// time and messages "b" and "a" end up in the order "a", "b".
            /// </summary>
            public int Compare(ScheduleSms x, ScheduleSms y)
            {
                if (x == null)
                {
                    if (y == null)
                    {
                        return 0;
                    }
                    return -1;
                }
                if (y == null)
                {
                    return 1;
                }
                int num = DateTime.Compare(x.SendTime, y.SendTime);
                if (num != 0)
                {
                    return num;
                }
                return string.Compare(x.Message, y.Message);
            }
        }
    }
}
