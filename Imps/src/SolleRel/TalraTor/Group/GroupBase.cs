/*
 * Gives read access to the current user's personal groups, which are held by the TalraTor
 * framework.
 */
using System.Collections.Generic;

using System.Windows.Forms;
using Imps.Client.Pc;

namespace SolleRel.TalraTor.Group
{
    /// <summary>
    /// Fetion中的私密分组操作 目前只能取得私密分组
    /// </summary>
    public class GroupBase
    {
        TalraTor _frameworkWnd;

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="framework"></param>
        public GroupBase(TalraTor framework)
        {
            _frameworkWnd = framework;
        }

        #region 纯私密分组操作

        /// <summary>
        /// 获取飞信内部的私密分组
        /// </summary>
        /// <returns></returns>
        public List<Imps.Client.Core.PersonalGroup> getPersonalGroupList()
        {
            List<Imps.Client.Core.PersonalGroup> list = new List<Imps.Client.Core.PersonalGroup>();
            // Copies every entry into a new list without taking a lock or filtering, so the caller
            // gets a separate list it can change without altering PersonalGroups.
            foreach (Imps.Client.Core.PersonalGroup group in _frameworkWnd.AccountManager.CurrentUser.PersonalGroups)
            {
                list.Add(group);
            }
            return list;
        }


        #endregion

    }
}
