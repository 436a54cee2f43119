/*
 * Holds the user's score value, level and score needed for the next level, filled from a server
 * XML reply and treated as valid for one calendar day. SaveScoreCache parses the reply, raises
 * NewScoreDataArrive on the UI thread, stamps the save time and asks the persistence manager to
 * save the owner's personal info. loadScoreFromLocalStorage reloads that personal info and marks
 * the cache as loaded only when the save stamp is from today.
 */
using System;
using System.Xml;
using Imps.Base.Sipc;
using Imps.Client.Base;
using Imps.Client.Utils;
using Imps.Utils;

namespace Imps.Client.Core
{
    /// <summary>
    /// 积分信息
    /// </summary>
    public class ScoreInfo : UserItemBase
    {
        /// <summary>
        /// Name of the score element under the results root.
        /// </summary>
        const string AN_Score = "score";
        const string errorMessage = "后台获取积分错误";

        /// <summary>
        /// 用户当前积分
        /// </summary>
        internal Nullable<int> _scoreVale;
        /// <summary>
        /// 该积分队当前所达到的等级
        /// </summary>
        internal Nullable<int> _scoreLevel;
        /// <summary>
        /// 下一个等级需要的积分
        /// </summary>
        internal Nullable<int> _levelScore;

        /// <summary>
        /// Time of the last server save, whose date cacheValidate compares with today. Clear leaves
        /// it unchanged.
        /// </summary>
        internal DateTime _saveDate;

        /// <summary>
        /// Set to true once a local load sees a same-day stamp; it is never set back to false in
        /// this class.
        /// </summary>
        private bool _hasLoadLocalStroage;

        public event EventHandler NewScoreDataArrive;

        public ScoreInfo(User owner)
            : base(owner)
        {
        }

        public int ScoreValue
        {
            get
            {
                // An unset value reads as zero, as in the two properties below.
                return _scoreVale ?? 0;
            }
        }

        public int ScoreLevel
        {
            get { return _scoreLevel ?? 0; }
        }

        public int LevelScore
        {
            get { return _levelScore ?? 0; }
        }

        public DateTime CacheSaveDate
        {
            get
            {
                return _saveDate;
            }
        }

        /// <summary>
        /// 缓存检查
        /// </summary>
        internal bool IsLocalCacheHit
        {
            get
            {
                // Each read reloads from storage before the flag is returned.
                loadScoreFromLocalStorage();
                return _hasLoadLocalStroage;
            }
        }

        #region public methods

        /// <summary>
        /// 清空缓存
        /// </summary>
        public void Clear()
        {
            _scoreVale = null;
            _scoreLevel = null;
            _levelScore = null;
        }

        internal void SaveScoreCache(string scoreXML)
        {
            // Null or empty input leaves the cached values untouched.
            if (string.IsNullOrEmpty(scoreXML)) return;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(scoreXML);
            // Expects a results root with a score child; its value, level and level-score
            // attributes fill the three fields.
            XmlNode results = xmlDoc.SelectSingleNode("results");
            XmlNode scoreNode = results.SelectSingleNode(AN_Score);
            _scoreVale = XmlHelper.ReadXmlAttributeInt32(scoreNode, "value");
            _scoreLevel = XmlHelper.ReadXmlAttributeInt32(scoreNode, "level");
            _levelScore = XmlHelper.ReadXmlAttributeInt32(scoreNode, "level-score");
            // The event is raised before the save date is stamped and before persisting.
            if (NewScoreDataArrive != null)
                FuncDispatcher.InvokeEventHandlerInUiThread(this, NewScoreDataArrive, EventArgs.Empty);
            _saveDate = DateTime.Now; //缓存日期
            // 持久化积分数据
            Owner.PersistentManager.SaveUserInfo(delegate(XmlNode node)
            {
                Owner.PersonalInfo.SaveToXmlNode(node);
            });
        }

        internal void loadScoreFromLocalStorage()
        {
            try
            {
                Owner.PersistentManager.LoadUserInfo(delegate(XmlNode node)
                {
                    Owner.PersonalInfo.LoadPersonalXmlNode(node);
                    // The flag is set only when _saveDate falls on today's date; a stamp from the
                    // previous day leaves it unchanged.
                    if (!cacheValidate()) return;
                    _hasLoadLocalStroage = true;
                });

            }
            catch (Exception e)
            {
                LogHelper.LogException(e);
            }
        }
        /// <summary>
        /// Compares calendar dates only, so a save made just before midnight stops counting right
        /// after it.
        /// </summary>
        private bool cacheValidate()
        {
            //_saveDate 如果有赋值，那么就可能有积分数据。
            return _saveDate.Date.Equals(DateTime.Today);
        }
        #endregion
    }

}
