namespace Imps.Client.Core
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using Imps.Client.Base;
	using Imps.Common;

	/// <summary>
	/// PersonalGroupCollection
	/// </summary>
	public class PersonalGroupCollection : UserItemBase, ICollection<PersonalGroup>
	{
		/// <summary>
		/// 群载入状态变更事件
		/// </summary>
        private EventHandler _groupLoadStatusChanged;

        /// <summary>
        /// 群载入状态变更事件
        /// </summary>
        public event EventHandler GroupLoadStatusChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                _groupLoadStatusChanged += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                _groupLoadStatusChanged -= value;
            }
        }

		//Non Inherited Variables
        private List<PersonalGroup> _col = new List<PersonalGroup>();
        private string _version;
		private PersonalGroupLoadStatus _groupLoadStatus;
		private object _syncObj = new object();

		//Constructors
		internal PersonalGroupCollection(User owner)
			: base(owner)
		{
		}

		//Properties

		/// <summary>
		/// 群载入状态
		/// </summary>
		public PersonalGroupLoadStatus GroupLoadStatus
		{
			get
			{
				return _groupLoadStatus;
			}
			internal set
			{
				// Setting the same status again raises no event.
				if (_groupLoadStatus == value)
				{
					return;
				}
				_groupLoadStatus = value;
				// No event is raised when the status enters Loading; only the other states notify
				// subscribers.
				if (value != PersonalGroupLoadStatus.Loading)
				{
					this.OnMemberLoadStatusChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets/sets version of the collection.
		/// </summary>
		internal string Version
		{
			get
			{
				return _version;
			}
			set
			{
				_version = value;
			}
		}

		/// <summary>
		/// 同步锁定对象
		/// </summary>
		public object SyncRoot
		{
			get
			{
				return this._syncObj;
			}
		}

		/// <summary>
		/// 通过URI查找个人群对象
		/// </summary>
		/// <param name="uri"></param>
		/// <returns></returns>
		public PersonalGroup this[string uri]
		{
			get
			{
				lock (_syncObj)
				{
					foreach (PersonalGroup p in _col)
					{
						if (p.Uri.Raw == uri)
						{
							return p;
						}
					}
					return null;
				}
			}
		}

		/// <summary>
		/// 通过URI查找个人群对象
		/// </summary>
		/// <param name="uri"></param>
		/// <returns></returns>
		public PersonalGroup this[IicUri uri]
		{
			get
			{
				return this[uri.Raw];
			}
		}

		/// <summary>
		/// 重载PersonalGroup中的索引
		/// </summary>
		public PersonalGroup this[int i]
		{
			get
			{
				// The int indexer, Contains, Clear, Sort and Count read or change the list without
				// taking _syncObj.
				return _col[i];
			}
		}

		/// <summary>
		/// Count of SuperManager.
		/// </summary>
		public int CountSuperManager
		{
			get
			{
				lock (SyncRoot)
				{
					int count = 0;
					foreach (PersonalGroup g in _col)
					{
						// Reads GroupUserIdentity.Value directly for each group.
						if (g.UserInfo.GroupUserIdentity.Value == UserIdentity.SuperManager)
							count++;
					}
					return count;
				}
			}
		}

		/// <summary>
		/// Count of members but Not SuperManager.
		/// </summary>
		public int CountButNotSuperManager
		{
			get
			{
				// Count and CountSuperManager are read under separate locks, so a concurrent Add
				// or Remove between the two reads can skew the result.
				return Count - CountSuperManager;
			}
		}

		//Dispatching Methods

		/// <summary>
		/// When member load status changed, fire the event.
		/// </summary>
		/// <param name="e"/>
		internal void OnMemberLoadStatusChanged(EventArgs e)
		{
			// fire event silently.
			if (_groupLoadStatusChanged != null)
			{
				FuncDispatcher.InvokeEventHandlerInUiThread(this, _groupLoadStatusChanged, e);
			}
		}

		/// <summary>
		/// 排序
		/// </summary>
		public void Sort()
		{
			this._col.Sort();
		}

		#region ICollection<PersonalGroup> members

		/// <summary>
		/// 是否包含item对象
		/// </summary>
		/// <param name="item">个人群对象</param>
		/// <returns>true已经包含 false没有</returns>
		public bool Contains(PersonalGroup item)
		{
			return _col.Contains(item);
		}

		/// <summary>
		/// 加入个人群
		/// </summary>
		/// <param name="item">个人群对象</param>
		public void Add(PersonalGroup item)
		{
		    lock (_syncObj)
		    {
		        _col.Add(item);
		    }
		}

		/// <summary>
		/// 移除个人群对象
		/// </summary>
		/// <param name="item">个人群对象</param>
		/// <returns></returns>
		public bool Remove(PersonalGroup item)
		{
		    lock (_syncObj)
		    {
		        // This calls Contains while already holding _syncObj; the lock is reentrant, so
		        // the nested call does not deadlock.
		        if (this.Contains(item))
		        {
		            _col.Remove(item);
		            return true;
		        }
		        else 
		        {
                    return false; 
		        }
		    }
		}

		/// <summary>
		/// 清空CollectionBase中的元素
		/// </summary>
		public void Clear()
		{
			this._col.Clear();
		}

	    /// <summary>
	    /// Array copying is not supported, so calling code that relies on ICollection.CopyTo, such
	    /// as the List constructor, throws here.
	    /// </summary>
	    void ICollection<PersonalGroup>.CopyTo(PersonalGroup[] array, int arrayIndex)
	    {
	        throw new NotSupportedException();
	    }

		/// <summary>
		/// 重载DictionaryBase中的元素数量
		/// </summary>
		public int Count
		{
			get
			{
				return _col.Count;
			}
		}

	    bool ICollection<PersonalGroup>.IsReadOnly
	    {
	        get
	        {
	            return ((ICollection<PersonalGroup>)_col).IsReadOnly;
	        }
	    }

	    /// <summary>
		/// 重载IEnumerable接口中的GetEnumerator方法
		/// </summary>
		/// <returns>IEnumerator的实例</returns>
        public IEnumerator<PersonalGroup> GetEnumerator()
        {
            // The list enumerator is not locked, so an Add or Remove during enumeration throws
            // InvalidOperationException.
            return (IEnumerator<PersonalGroup>)this._col.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

		#endregion
	}
}
