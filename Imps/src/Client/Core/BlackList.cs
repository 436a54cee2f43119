/*
 * Keeps a user's blocked URIs in a List<IicUri> behind the ICollection<IicUri> interface and
 * announces changes through the Changed event. Add and Remove lock SyncRoot, change the list, then
 * pass the Changed handler to FuncDispatcher.InvokeEventHandlerInUiThread while still holding that
 * lock. Contains, Count, Clear and enumeration work on the list without taking the lock.
 * Membership is decided by IicUri.EqualsSmartly rather than by plain equality.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;


using Imps.Common;
using Imps.Client.Base;
using Imps.Client.Utils;

namespace Imps.Client.Core
{
    /// <summary>
    /// 黑名单
    /// </summary>
    public class BlackList : ICollection<IicUri>, IEnumerable<IicUri>
    {
        private EventHandler _eventChanged;
        /// <summary>
        /// 黑名单列表改变时触发
        /// </summary>
        public event EventHandler Changed
        {
            // Synchronized on an instance accessor locks the BlackList object itself, not
            // SyncRoot, so subscribing is not blocked by the lock that Add and Remove hold.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _eventChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _eventChanged -= value;
            }
        }

        /// <summary>
        /// 初始化黑名单
        /// </summary>
        public BlackList(User owner)
        {
            _col = new List<IicUri>();
            _owner = owner;
        }

        /// <summary>
        /// A dedicated lock object, handed out by SyncRoot so callers can group several calls under
        /// the same lock that Add and Remove use.
        /// </summary>
        private object _syncObj = new object();
        /// <summary>
        /// 谨用于线程同步
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return _syncObj;
            }
        }

        private ICollection<IicUri> _col;
        private User _owner;
        #region ICollection

        /// <summary>
        /// 黑名单的所属人
        /// </summary>
        public User Owner
        {
            get
            {
                return _owner;
            }
        }

        /// <summary>
        /// 向黑名单添加一项
        /// </summary>
        public void Add(IicUri item)
        {
            lock (SyncRoot)
            {
                // Duplicates are not checked, so adding a URI that is already present stores it a
                // second time and Count grows by one.
                _col.Add(item);

                // Raised inside the lock, so each change notification is issued before another Add
                // or Remove on this list can proceed.
                FuncDispatcher.InvokeEventHandlerInUiThread(this, _eventChanged, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 清除
        /// </summary>
        public void Clear()
        {
            _col.Clear();
        }

        /// <summary>
        /// 判断是否存在
        /// </summary>
        public bool Contains(IicUri item)
        {
            // A linear scan, O(n) per call, that stops at the first entry EqualsSmartly accepts;
            // an empty list returns false.
            foreach (IicUri uri in _col)
            {
                if (uri.EqualsSmartly(item))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// 拷贝不支持
        /// </summary>
        public void CopyTo(IicUri[] array, int arrayIndex)
        {
            // Anything that copies through ICollection<T>.CopyTo, such as new
            // List<IicUri>(blackList) or LINQ ToArray, throws here; copy by enumerating instead.
            throw new NotSupportedException();//不支持的
        }
        /// <summary>
        /// 存在项的数目
        /// </summary>
        public int Count
        {
            get
            {
                return _col.Count;
            }
        }
        /// <summary>
        /// 返回列表是否只读
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // Delegates to the List created in the constructor, whose
                // ICollection<T>.IsReadOnly is false.
                return _col.IsReadOnly;
            }
        }
        /// <summary>
        /// 移除项目
        /// </summary>
        public bool Remove(IicUri item)
        {
            lock (SyncRoot)
            {
                // Both tests must pass: Contains matches with EqualsSmartly, while List.Remove
                // drops the first entry equal by Equals. Changed is raised only when an entry was
                // actually removed.
                if (Contains(item) && _col.Remove(item))
                {
                    FuncDispatcher.InvokeEventHandlerInUiThread(this, _eventChanged, EventArgs.Empty);
                    return true;
                }

                return false;
            }
        }

        #endregion

        #region IEnumerable<IicUri> Members

        /// <summary>
        /// 黑名单
        /// </summary>
        public IEnumerator<IicUri> GetEnumerator()
        {
            // Hands out the List's own enumerator, which throws InvalidOperationException if Add
            // or Remove changes the list mid-walk, so enumerating callers should hold SyncRoot.
            return _col.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
