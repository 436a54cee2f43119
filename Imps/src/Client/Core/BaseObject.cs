namespace Imps.Client.Core
{
    using System;
    using System.Collections.Generic;
    using Imps.Utils;
    using Imps.Common;

    /// <summary>
    /// Implement basic property containers (properties with extra related data).
    /// </summary>
    public class PropertyDictionary : ISuspendable
    {
        //	Members
        private volatile byte _suspendCount;
        /// <summary>
        /// Holds every property value by name; the reference to this dictionary is also the lock
        /// object, so replacing it replaces the lock.
        /// </summary>
        private Dictionary<string, object> _data;

        /// <summary>
        /// Collects changes made since the last event; created lazily and dropped after each fire,
        /// so each event carries only changes made since the previous one.
        /// </summary>
        private PropertiesChangedEventArgs _eventArgs;
        private object _syncRoot;
        bool _modified;
        private EventHandler<PropertiesChangedEventArgs> _propertiesChanged;
        //	Constructors
        /// <summary>
        /// 构造方法
        /// </summary>
        protected PropertyDictionary()
        {
            _data = new Dictionary<string, object>();
            // The lock is the dictionary instance itself; Clear empties it in place, so the lock
            // stays the same for the life of the object.
            _syncRoot = _data;
            _modified = false;
        }

        /// <summary>
        /// 操作锁定对象
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return _syncRoot;
            }
        }

        /// <summary>
        /// Gets/sets whether the property dictionary has a been changed.
        /// </summary>
        public bool Modified
        {
            get
            {
                return _modified;
            }
            set
            {
                _modified = value;
            }
        }

        /// <summary>
        /// 公开的事件变化对象
        /// </summary>
        protected PropertiesChangedEventArgs InnerEventArgs
        {
            get
            {
                // Created on demand, so a dictionary that never changes never allocates event
                // args.
                lock (SyncRoot)
                {
                    if (_eventArgs == null)
                    {
                        _eventArgs = new PropertiesChangedEventArgs();
                    }
                    return _eventArgs;
                }
            }
        }

        /// <summary>
        /// 属性变化事件 
        /// </summary>
        public event EventHandler<PropertiesChangedEventArgs> PropertiesChanged
        {
            // Synchronized locks on this instance, not on SyncRoot, so adding or removing handlers
            // does not contend with property access.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                _propertiesChanged += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                _propertiesChanged -= value;
            }
        }

        /// <summary>
        /// Gets underlying data contained in data object.
        /// </summary>
        protected IDictionary<string, object> InnerData
        {
            get
            {
                return _data;
            }
        }


        /// <summary>
        /// Raises a property changed event.
        /// 调用方法处理异步线程 调用 OnXXXX方法
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propertyName">属性名称</param>
        /// <param name="context">上下文信息</param>
        protected void InnerFirePropertyChanged<T>(string propertyName, ChangedValuePair<T> context)
        {
            // The change is always recorded, even while updates are suspended, so that
            // ResumeUpdate or ForceUpdate can deliver it later.
            lock (SyncRoot)
            {
                InnerEventArgs.AddChangedProperty<T>(propertyName, context);
            }
            InnerFirePropertyChanged();
        }

        /// <summary>
        /// Raises <see cref="PropertiesChanged"/> event.
        /// 处理 PropertiesChanged 异步线程调用 OnPropertiesChanged方法
        /// </summary>
        protected void InnerFirePropertyChanged()
        {
            // fire the event.
            PropertiesChangedEventArgs args;
            lock (SyncRoot)
            {
                if (_suspendCount > 0 || InnerEventArgs.Count == 0)
                    return;
                // Takes the field rather than InnerEventArgs; the Count check above has already
                // created it, so it is non-null here.
                args = _eventArgs;
                // reinitialize a new event args.
                _eventArgs = null;
            }
            OnPropertiesChanged(args);
        }


        /// <summary>
        /// 处理 调用 PropertiesChanged 主线程调用方法
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnPropertiesChanged(PropertiesChangedEventArgs e)
        {
            // Handlers run through the UI-thread dispatcher, so subscribers may touch Windows
            // Forms controls.
            FuncDispatcher.InvokeEventHandlerInUiThread(this, _propertiesChanged, e);
        }



        /// <summary>
        /// Retrieve property by its name. 
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="defaultValue">value if not exist</param>
        /// <returns>Real property value.</returns>
        protected T InnerGetPropertyValue<T>(string propertyName, T defaultValue)
        {
            // to lock data and return.
            lock (SyncRoot)
            {
                // if exist, return
                if (_data.ContainsKey(propertyName))
                {
                    // The cast throws InvalidCastException if the stored value was put there under
                    // a different type T.
                    return (T)_data[propertyName];
                }
                // otherwise, initialize it, and return.
                _data.Add(propertyName, defaultValue);
                return defaultValue;
            }
        }

        /// <summary>
        /// Retrieve property by its name. 
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>Real property value.</returns>
        protected T InnerGetPropertyValue<T>(string propertyName)
        {
            // to lock data and return.
            lock (SyncRoot)
            {
                // if exist, return
                if (_data.ContainsKey(propertyName))
                    return (T)_data[propertyName];
                // otherwise, initialize it, and return.
                T v = ReflectionHelper.GetDefaultValue<T>();
                // Stored without raising an event or setting Modified; only setters count as
                // changes.
                _data.Add(propertyName, v);
                return v;
            }
        }

        /// <summary>
        /// Sets value, with change event and without any other context data.
        /// </summary>
        /// <typeparam name="T">Type of the value.</typeparam>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="propertyValue">Value of the property to set.</param>
        protected void InnerSetPropertyValue<T>(string propertyName, T propertyValue)
        {
            InnerSetPropertyValue<T>(propertyName, propertyValue, false);
        }

        /// <summary>
        /// Sets value, with change event, and with context data if <paramref name="withContext" /> specified.
        /// </summary>
        /// <typeparam name="T">Type of the value.</typeparam>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="propertyValue">Value of the property to set.</param>
        /// <param name="withContext">true if context data is added.</param>
        protected void InnerSetPropertyValue<T>(string propertyName, T propertyValue, bool withContext)
        {
            // Stays null unless withContext is true, and then the event carries the property name
            // with no old/new pair.
            ChangedValuePair<T> context = null;
            // to lock data and set its value.
            lock (SyncRoot)
            {
                T old;
                // if key exist, do some check and set new value.
                if (_data.ContainsKey(propertyName))
                {
                    // if new is same with old, return without any change event.
                    if (object.Equals(_data[propertyName], propertyValue))
                        return;
                    old = (T)_data[propertyName];
                    _data[propertyName] = propertyValue;
                }
                else
                {
                    // otherwise, initialize it, and set its value.
                    old = ReflectionHelper.GetDefaultValue<T>();
                    _data.Add(propertyName, propertyValue);
                }
                // to create a change context.
                if (withContext)
                    context = new ChangedValuePair<T>(old, propertyValue);

                _modified = true;
            }
            // Fired outside the lock so handlers are never invoked while the data lock is held.
            InnerFirePropertyChanged<T>(propertyName, context);
        }

        /// <summary>
        /// Retrieve property by its name and without type.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public object this[string propertyName]
        {
            get
            {
                // to lock data and return.
                lock (SyncRoot)
                {
                    // A missing name returns null here without adding the key, unlike the typed
                    // getters.
                    return ForceGetDictionaryValue(_data, propertyName);
                }
            }
        }

        /// <summary>
        /// 如果包含就删除这个属性
        /// </summary>
        /// <param name="propertyName"></param>
        protected void TryRemove(string propertyName)
        {
            // Removal raises no change event.
            lock (SyncRoot)
            {
                if (this._data.ContainsKey(propertyName))
                    this._data.Remove(propertyName);
            }
        }

        #region ISuspendable 成员

        /// <summary>
        /// Calls nest: two SuspendUpdate calls need two ResumeUpdate calls before events fire
        /// again. The count is a byte, so more than 255 nested suspends wrap it to 0.
        /// </summary>
        public void SuspendUpdate()
        {
            // suspend the event.
            lock (SyncRoot)
            {
                _suspendCount++;
            }
        }

        public void ResumeUpdate()
        {
            // resume the event.
            lock (SyncRoot)
            {
                // An extra resume when nothing is suspended is ignored, so the count never goes
                // below zero.
                if (_suspendCount > 0)
                    _suspendCount--;
                // Fires even if the count is still above zero; InnerFirePropertyChanged then
                // returns without firing.
                InnerFirePropertyChanged();
            }
        }

        public void ForceUpdate()
        {
            // force to resume the event.
            lock (SyncRoot)
            {
                // Discards all nesting, so any outstanding SuspendUpdate calls no longer keep
                // events held.
                _suspendCount = 0;
                InnerFirePropertyChanged();
            }
        }

        #endregion


        #region 提案相关
        /// <summary>
        /// Judge whether any member has a proposed property.
        /// </summary>
        /// <returns>Has or not.</returns>
        public virtual bool HasProposedProperty()
        {
            lock (SyncRoot)
            {
                foreach (object o in _data.Values)
                {
                    // Only values that implement IDataCanProposed take part; all other stored
                    // values are ignored.
                    if (o is IDataCanProposed)
                        if (((IDataCanProposed)o).HasProposedValue)
                            return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Reset all proposed properties.
        /// </summary>
        internal void InnerResetProposedProperties()
        {
            lock (SyncRoot)
            {
                foreach (object o in _data.Values)
                {
                    if (o is IDataCanProposed)
                        ((IDataCanProposed)o).RemoveProposedValue();
                }
            }
        }

        /// <summary>
        /// Commit all proposed properties to norm.
        /// </summary>
        internal virtual void CommitProposedProperties(AsyncBizOperation op)
        {
        }

        #endregion



        internal virtual void Clear()
        {
            // Clears the dictionary in place, keeping the same lock. Pending event
            // args and the suspend count are left as they are.
            lock (SyncRoot)
            {
                _data.Clear();
                _modified = false;
            }
        }

        private static object ForceGetDictionaryValue(IDictionary<string, object> dict, string key)
        {
            if (!dict.ContainsKey(key))
                return null;
            return dict[key];
        }
    }


    /// <summary>
    /// 属性值变化的上下文对象
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ChangedValuePair<T>
    {
        private readonly T _old, _new;

        /// <summary>
        /// 构造方法 
        /// </summary>
        /// <param name="oldVal"></param>
        /// <param name="newVal"></param>
        public ChangedValuePair(T oldVal, T newVal)
        {
            _old = oldVal;
            _new = newVal;
        }

        /// <summary>
        /// 老信息
        /// </summary>
        public T OldValue
        {
            get
            {
                return _old;
            }
        }

        /// <summary>
        /// 新信息
        /// </summary>
        public T NewValue
        {
            get
            {
                return _new;
            }
        }
    }



    /// <summary>
    /// Event arguments used by <see cref="PropertyDictionary.PropertiesChanged"/> event and other events that return properties collection with context.
    /// </summary>
    public class PropertiesChangedEventArgs : EventArgs
    {
        //	Members
        private IList<string> _changedProperties;
        /// <summary>
        /// Created only when a change arrives with an old/new pair, so it stays null for events
        /// without context.
        /// </summary>
        private IDictionary<string, object> _changedContext;
        private object _syncRoot;


        /// <summary>
        /// 操作锁定对象
        /// </summary>
        public object SyncRoot
        {
            get { return _syncRoot; }
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        public PropertiesChangedEventArgs()
        {
            _changedProperties = new List<string>();
            _syncRoot = _changedProperties;
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="changedProperties"></param>
        public PropertiesChangedEventArgs(IEnumerable<string> changedProperties)
        {
            _changedProperties = new List<string>(changedProperties);
            _syncRoot = _changedProperties;
        }

        /// <summary>
        /// 变化的属性列表
        /// </summary>
        public int Count
        {
            get
            {
                lock (_syncRoot)
                {
                    return _changedProperties.Count;
                }
            }
        }

        /// <summary>
        /// 变化的属性列表
        /// </summary>
        public string this[int index]
        {
            get
            {
                lock (_syncRoot)
                {
                    return _changedProperties[index];
                }
            }
        }

        /// <summary>
        /// find a context object by its name.
        /// </summary>
        /// <param name="name">Name of the context object.</param>
        /// <returns>Context object with the <paramref name="name"/>, or null.</returns>
        public object this[string name]
        {
            get
            {
                lock (_syncRoot)
                {
                    if (_changedContext == null)
                        return null;
                    object context;
                    _changedContext.TryGetValue(name, out context);
                    return context;
                }
            }
        }

        /// <summary>
        /// Gets changed properties enumerator.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<string> GetEnumerator()
        {
            lock (_syncRoot)
            {
                // The enumerator is returned after the lock is released, so a change made while
                // enumerating can throw InvalidOperationException.
                return _changedProperties.GetEnumerator();
            }
        }

        /// <summary>
        /// Add one changed property.
        /// </summary>
        /// <param name="name">Name of the property.</param>
        /// <param name="context">Context of the property.</param>
        public void AddChangedProperty<T>(string name, ChangedValuePair<T> context)
        {
            lock (_syncRoot)
            {
                // A property changed several times before the event fires is listed once.
                if (!_changedProperties.Contains(name))
                    _changedProperties.Add(name);
                // add context if needs and possible.
                if (context == null)
                {
                    return;
                }
                if (_changedContext == null)
                {
                    _changedContext = new Dictionary<string, object>();
                }
                // Repeated changes to one property are merged into a single pair running from the
                // first old value to the latest new value. 1→2 then 2→3 becomes 1→3.
                if (_changedContext.ContainsKey(name))
                {
                    ChangedValuePair<T> contextAlt;
                    contextAlt = _changedContext[name] as ChangedValuePair<T>;
                    _changedContext.Remove(name);
                    // If the stored pair is of a different T, the cast yields null and the new
                    // pair simply replaces it.
                    if (contextAlt != null)
                    {
                        // If the change returns to where it started (1→2 then 2→1), the property
                        // is removed from the event altogether.
                        if (object.Equals(contextAlt.OldValue, context.NewValue))
                        {
                            _changedProperties.Remove(name);
                            return;
                        }
                        else
                        {
                            context = new ChangedValuePair<T>(contextAlt.OldValue, context.NewValue);
                        }
                    }
                }
                _changedContext.Add(name, context);
            }
        }

        /// <summary>
        /// Remove one changed property.
        /// </summary>
        /// <param name="name">Name of the property.</param>
        public void RemoveChangedProperty(string name)
        {
            lock (_syncRoot)
            {
                _changedProperties.Remove(name);
                if (_changedContext != null)
                    _changedContext.Remove(name);
            }
        }

        /// <summary>
        /// Judge whether contains one changed property with name = <paramref name="name"/>.
        /// </summary>
        /// <param name="name">Name of the property.</param>
        /// <returns>Has or not.</returns>
        public bool ContainsProperty(string name)
        {
            lock (_syncRoot)
            {
                return _changedProperties.Contains(name);
            }
        }

        /// <summary>
        /// Judge whether contains one kind of some changed properties.
        /// </summary>
        /// <param name="names">Names array of the properties.</param>
        /// <returns>Has or not.</returns>
        public bool ContainsAnyOfProperties(params string[] names)
        {
            lock (_syncRoot)
            {
                for (int i = 0; i < names.Length; i++)
                {
                    if (_changedProperties.Contains(names[i]))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Judge whether contains one kind of some changed properties.
        /// </summary>
        /// <param name="names">Names array of the properties.</param>
        /// <returns>Has or not.</returns>
        public bool ContainsAllOfProperties(params string[] names)
        {
            lock (_syncRoot)
            {
                for (int i = 0; i < names.Length; i++)
                {
                    if (!_changedProperties.Contains(names[i]))
                        return false;
                }
                return true;
            }
        }
    }
}
