/*
 * Holds the dialogs of one conversation in insertion order. Adding raises the add event on the
 * dialog's own conversation. Removing closes a dialog that is still open before dropping it, so
 * Clear closes every dialog it holds.
 */
using System;
using System.Collections.Generic;

namespace Imps.Client.Core {
    /// <summary>
    /// 会话集合
    /// </summary>
    public class DialogCollection : IEnumerable<Dialog> {

        private List<Dialog> _col;

        public DialogCollection() {
            _col = new List<Dialog>();
        }

        /// <summary>
        /// 会话的数量
        /// </summary>
        public int Count {
            get { return _col.Count; }
        }

        /// <summary>
        /// 判断当前集合是否包含指定的项
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(Dialog item) {
            return _col.Contains(item);
        }

        /// <summary>
        /// 添加会话
        /// </summary>
        /// <param name="item"></param>
        public void Add(Dialog item) {
            // There is no duplicate check: adding the same dialog twice stores it twice and raises
            // the event twice.
            _col.Add(item);
            item.CurrentConversation.RaiseAddDialog(new DialogEventArgs(item));
        }

        /// <summary>
        /// 移除会话, 需要自行管理会话的数据
        /// </summary>
        /// <param name="item"></param>
        public void Remove(Dialog item) {
            // Dialogs not in the collection are ignored. Close runs before removal, so the dialog
            // is still in the list while it closes.
            if (_col.Contains(item)) {
                if (!item.IsClosed)
                    item.Close();
                _col.Remove(item);
            }
        }

        /// <summary>
        /// 清除集合中的会话
        /// </summary>
        public void Clear() {
            // Walks backwards so removing the current entry does not skip the next one.
            for (int i = _col.Count - 1; i >= 0; i--) {
                Remove(_col[i]);
            }
        }

        /// <summary>
        /// 根据切引获得指定的会话
        /// </summary>
        /// <param name="index">会话在集合中的切引</param>
        /// <returns></returns>
        public Dialog this[int index] {
            get { return _col[index]; }
        }

        #region IEnumerable<Dialog> 成员

        /// <summary>
        /// Enumerates the live list, so adding or removing dialogs during a foreach makes the
        /// List&lt;T&gt; enumerator throw.
        /// </summary>
        public IEnumerator<Dialog> GetEnumerator() {
            return _col.GetEnumerator();
        }

        #endregion

        #region IEnumerable 成员

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return _col.GetEnumerator();
        }

        #endregion
    }
}
