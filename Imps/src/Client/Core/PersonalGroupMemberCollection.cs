/*
 * Holds a group's members in a list, with lookup by raw URI and the ICollection operations. Add,
 * Remove and the URI indexer take the lock exposed as SyncObject; Contains, Clear, Count and
 * enumeration do not. Callers that enumerate while other threads modify the list can lock
 * SyncObject themselves. Removing a member also disposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Imps.Client.Core
{
    public class PersonalGroupMemberCollection : UserItemBase, ICollection<PersonalGroupMember>
    {
        internal PersonalGroupMemberCollection(User owner)
            :base(owner)
        {
            
        }

        #region 数据定义
        private List<PersonalGroupMember> _col = new List<PersonalGroupMember>();

        //成员属性，暂时保留
        private string _mainVersion;
        internal string MainVersion
        {
            get { return _mainVersion; }
            set { _mainVersion = value; }
        }

        private string _secondVersion;
        internal string SecondVersion
        {
            get { return _secondVersion; }
            set { _secondVersion = value; }
        }

        /// <summary>
        /// Exposed so callers can hold the same lock around enumeration, because the list
        /// enumerator throws if Add or Remove changes the list while it is being enumerated.
        /// </summary>
        private Object _syncObj = new Object();
        public Object SyncObject 
        {
            get { return _syncObj; }
        }

        #endregion

        public PersonalGroupMember this[string uri]
        {
            get
            {
                lock (_syncObj)
                {
                    // A linear scan that compares raw URI strings exactly. The first match wins,
                    // and an unknown URI gives null.
                    foreach (PersonalGroupMember m in _col)
                    {
                        if (m.Uri.Raw == uri)
                        {
                            return m;
                        }
                    }
                    return null;

                }
            }
        }

        /// <summary>
        /// 保留，暂时没用到
        /// </summary>
        /// <param name="node"></param>
        internal void LoadGroupsXMLNode(XmlNode node)
        {
        }

        #region ICollection<Contact> 成员
        /// <summary>
        /// 暂时未定义比较两个Contact的"相等操作符"，直接比较引用
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(PersonalGroupMember item)
        {
            return _col.Contains(item);
        }

        public void Add(PersonalGroupMember item)
        {
            lock (_syncObj)
            {
                // There is no duplicate check, so adding the same member twice stores it twice.
                _col.Add(item);
            }
        }

        public bool Remove(PersonalGroupMember item)
        {
            lock (_syncObj)
            {
                // The lock is re-entrant for the same thread, so Contains runs under it here. The
                // collection owns removed members: the removed member is disposed, so callers must
                // not use it afterwards.
                if (this.Contains(item))
                {
                    _col.Remove(item);
                    item.Dispose();
                    return true;
                }
                else
                    return false;
            }
        }

        public void Clear()
        {
            // Empties the list without disposing the members, unlike Remove.
            _col.Clear();
        }

        void ICollection<PersonalGroupMember>.CopyTo(PersonalGroupMember[] array, int arrayIndex)
        {
            _col.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _col.Count; }
        }

        bool ICollection<PersonalGroupMember>.IsReadOnly
        {
            // Reports the inner list's answer, which is false.
            get { return ((ICollection<PersonalGroupMember>)_col).IsReadOnly; }
        }

        #endregion

        #region IEnumerable<Contact> 成员

        public IEnumerator<PersonalGroupMember> GetEnumerator()
        {
            return _col.GetEnumerator();
        }

        #endregion

        #region IEnumerable 成员

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }
}
