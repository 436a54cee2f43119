/*
 * Keeps the participants of one dialog in a synchronized ArrayList and reports adds and removals
 * to that dialog. A participant is added only if no existing entry has the same contact, and each
 * successful add or remove raises the matching dialog event. Removal by contact and the contact
 * check hold the list's SyncRoot during their scans. The indexer returns null past the end instead
 * of throwing, and the generic enumerator walks by index rather than using a list enumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Imps.Utils;

namespace Imps.Client.Core {
    /// <summary>
    /// 表示一个会话参与者集合
    /// </summary>
    public class ParticipantCollection : ICollection<ConversationParticipant> {
        IList _col;
        private Dialog _dialog;

        internal ParticipantCollection(Dialog dialog) {
            // The synchronized wrapper locks around each single call, so sequences such as
            // check-then-add are atomic only while SyncRoot is held.
            _col = ArrayList.Synchronized(new ArrayList());
            _dialog = dialog;
        }

        public object SyncRoot {
            get { return _col.SyncRoot; }
        }

        /// <summary>
        /// 成员的数量
        /// </summary>
        public int Count {
            get { return _col.Count; }
        }

        /// <summary>
        /// 只读属性
        /// </summary>
        public bool IsReadOnly {
            get { return _col.IsReadOnly; }
        }

        /// <summary>
        /// 集合所在的会话
        /// </summary>
        public Dialog CurrentDialog {
            get {
                return _dialog;
            }
            set {
                _dialog = value;
            }
        }

        /// <summary>
        /// 根据指定的切引获取成员
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ConversationParticipant this[int index] 
        {
            get 
            {
                // An index at or past Count gives null; a negative index still reaches the list
                // and throws.
                if (_col.Count > index)
                    return (ConversationParticipant)_col[index];
                return null;
            }
        }

        /// <summary>
        /// 添加一个成员
        /// </summary>
        /// <param name="item"></param>
        public void Add(ConversationParticipant item)
        {
            // Duplicates are judged by contact, not by participant object: a second participant
            // for a contact already present is ignored and raises no event.
            if (!Contains(item.Contact))
            {
                _col.Add(item);
                _dialog.RaiseAddParticipant(new ParticipantEventArgs(item));
            }
        }

        /// <summary>
        /// 移除一个成员
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove(ConversationParticipant item)
        {
            // Returns false and raises nothing when the item is absent.
            if (_col.Contains(item))
            {
                _col.Remove(item);
                _dialog.RaiseRemoveParticipant(new ParticipantEventArgs(item));
                return true;
            }
            return false;
        }

        /// <summary>
        /// 根据指定的联系人移除成员
        /// </summary>
        /// <param name="contact"></param>
        public bool Remove(Contact contact)
        {
            // The lock covers the whole foreach even without braces. Remove runs inside it and
            // returns on the first match, so at most one participant per contact is removed.
            lock (_col.SyncRoot)

            foreach (ConversationParticipant participant in _col) 
            {
                if (participant.Contact==contact) 
                {
                    return Remove(participant);
                }
            }
            return false;
        }

        /// <summary>
        /// 清楚集合
        /// </summary>
        public void Clear()
        {
            lock (_col.SyncRoot)
            {
                // Walks backwards so removals do not shift entries not yet visited; each removal
                // raises its own event.
                for (int i = _col.Count - 1; i >= 0; i--)
                {
                    Remove(((ConversationParticipant)_col[i]));
                }
            }      
        }

        /// <summary>
        /// 判断指定的对象是否存在于集合中
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(ConversationParticipant item)
        {
            return _col.Contains(item);
        }

        /// <summary>
        /// 判断指定的联系人是否是集合的成员
        /// </summary>
        /// <param name="contact"></param>
        /// <returns></returns>
        public bool Contains(Contact contact)
        {
            lock (_col.SyncRoot)
            foreach (ConversationParticipant participant in _col)
            {
                if (participant.Contact==contact)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 从集合拷贝值到数组
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(ConversationParticipant[] array, int arrayIndex){
            _col.CopyTo(array, arrayIndex);
        }

        void UpdateContactState(object sender, EventArgs e) {
            foreach (ConversationParticipant p in this) {
                if (p.State != ParticipantState.None) {
                    if (DateTime.Now.Subtract(p.StateTime).TotalSeconds > 5)
                        p.State = ParticipantState.None;
                }
            }
        }

        #region IEnumerable<ConversationParticipant> 成员

        /// <summary>
        /// Count is re-read on every step, so participants added during enumeration are visited. If
        /// entries are removed meanwhile, the indexer's bounds check can yield null instead of
        /// throwing.
        /// </summary>
        public IEnumerator<ConversationParticipant> GetEnumerator() 
        {
            int counter = 0;
            while (counter < Count)
            {
                yield return this[counter++];
            }
        }

        #endregion

        #region IEnumerable 成员

        /// <summary>
        /// The non-generic path uses ArrayList's own enumerator, which throws if the list changes
        /// during enumeration.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() 
        {
            return _col.GetEnumerator();
        }
        #endregion
    }

}
