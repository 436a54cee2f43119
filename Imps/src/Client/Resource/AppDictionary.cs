/*
 * Exposes application name strings, loaded from the embedded AppDictionary.xml resource, as a
 * read-only string dictionary and as static named properties. The type initializer creates the
 * static Instance, whose constructor fills the static _dic through Init. Every instance and every
 * static property reads that one shared dictionary. Lookups, Keys, Values, Count and enumeration
 * pass straight to it; the mutating members, Contains and CopyTo throw instead.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Imps.Client.Resource;

namespace Imps.Client.Resource
{
    /// <summary>
    /// 资源字典
    /// </summary>
    public class AppDictionary : IDictionary<string, string>
    {
        #region 变量定义
        private const string _rootNodeName = "AppDictionary";
        /// <summary>
        /// Built during type initialization, so the first use of any static member loads the XML
        /// before that member reads _dic.
        /// </summary>
        private static AppDictionary _appDic = new AppDictionary();
        /// <summary>
        /// Static and shared by all instances, so the static properties can read it without an
        /// instance.
        /// </summary>
        private static Dictionary<string, string> _dic;
        #endregion

        #region 构造函数
        public AppDictionary()
        {
            // Each construction replaces the shared dictionary with a fresh one and reloads it, so
            // creating another instance also resets what Instance and the static properties see.
            _dic = new Dictionary<string, string>();
            Init();
        }
        #endregion

        #region 公有成员
        /// <summary>
        /// 商务名称
        /// </summary>
        public static string BizName
        {
            // Like the other static name properties, this throws KeyNotFoundException if Init did
            // not load the key.
            get { return _dic["BizName"]; }
        }
        /// <summary>
        /// 运营商门户
        /// </summary>
        public static string CarrierPortal
        {
            get { return _dic["CarrierPortal"]; }
        }
        /// <summary>
        /// 资源字典个数
        /// </summary>
        public int Count
        {
            get { return _dic.Count; }
        }
        /// <summary>
        /// 客户端名称
        /// </summary>
        public static string CurrentClientName
        {
            get { return _dic["PcClientName"]; }
        }
        /// <summary>
        /// 匹配业务英文名
        /// </summary>
        public static string ExServiceEnglishName
        {
            get { return _dic["ExServiceEnglishName"]; }
        }
        /// <summary>
        /// 匹配业务中文名
        /// </summary>
        public static string ExServiceLocalName
        {
            get { return _dic["ExServiceLocalName"]; }
        }
        /// <summary>
        /// 客户端完整英文名
        /// </summary>
        public static string FullEnglishName
        {
            get { return _dic["FullEnglishName"]; }
        }
        /// <summary>
        /// 客户端完整中文名
        /// </summary>
        public static string FullLocalName
        {
            get { return _dic["FullLocalName"]; }
        }

        /// <summary>
        /// 资源字典实例
        /// </summary>
        public static AppDictionary Instance
        {
            get { return _appDic; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Reads go to the shared dictionary and throw KeyNotFoundException for an unknown key;
        /// writes are refused, in line with IsReadOnly returning true.
        /// </summary>
        public string this[string key]
        {
            get
            {
                return _dic[key];
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// 资源字典的所有的KEY集合
        /// </summary>
        public ICollection<string> Keys
        {
            get { return _dic.Keys; }
        }
        /// <summary>
        /// 匹配业务中文名
        /// </summary>
        public static string MatchServiceLocalName
        {
            get { return _dic["MatchServiceLocalName"]; }
        }
        /// <summary>
        /// 其他业务中文名
        /// </summary>
        public static string OtherServiceLocalName
        {
            get { return _dic["OtherServiceLocalName"]; }
        }
        /// <summary>
        /// 分享内容文件夹名称
        /// </summary>
        public static string ShareContentFolderName
        {
            get { return _dic["ShareContentFolderName"]; }
        }
        /// <summary>
        /// 客户端简短英文名
        /// </summary>
        public static string ShortEnglishName
        {
            get { return _dic["ShortEnglishName"]; }
        }
        /// <summary>
        /// 客户端简短中文名
        /// </summary>
        public static string ShortLocalName
        {
            get { return _dic["ShortLocalName"]; }
        }
        /// <summary>
        /// 飞信号中文名
        /// </summary>
        public static string SidLocalName
        {
            get { return _dic["SidLocalName"]; }
        }

        /// <summary>
        /// 资源字典的所有值的集合
        /// </summary>
        public ICollection<string> Values
        {
            get { return _dic.Values; }
        }

        public void Add(KeyValuePair<string, string> item)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void Add(string key, string value)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void Clear()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool Contains(KeyValuePair<string, string> item)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool ContainsKey(string key)
        {
            return _dic.ContainsKey(key);
        }

        public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _dic.GetEnumerator();
        }

        /// <summary>
        /// Reads the AppDictionary element from the resource and adds one entry for each child
        /// element, taken from its key and value attributes. Any exception ends loading silently.
        /// Entries added before the failure stay, and nothing is rethrown, so gaps appear only
        /// later as lookup failures.
        /// </summary>
        public void Init()
        {
            try
            {
                XmlDocument xml = new XmlDocument();
                xml.Load(ImpsResources.GetResourceStream("AppDictionary.xml"));
                XmlNode xn = xml.DocumentElement;
                // The path is relative to the document element, so the AppDictionary element must
                // be a direct child of the root. If it is missing, tn is null, and the loop throws
                // into the catch below.
                XmlNode tn = xn.SelectSingleNode(_rootNodeName);
                foreach (XmlNode node in tn.ChildNodes)
                {
                    // Dictionary.Add throws on a repeated key, and a child without a key or value
                    // attribute throws on the null lookup. In either case the remaining children
                    // are skipped. For example, if the third child repeats the first key, only the
                    // first two entries are loaded.
                    _dic.Add(node.Attributes["key"].Value, node.Attributes["value"].Value);
                }
            }
            catch
            {

            }
        }

        public bool Remove(KeyValuePair<string, string> item)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool Remove(string key)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _dic.GetEnumerator();
        }

        /// <summary>
        /// Use this instead of the indexer or the static properties when a key may not have been
        /// loaded, because it reports a miss through its return value rather than throwing.
        /// </summary>
        public bool TryGetValue(string key, out string value)
        {
            return _dic.TryGetValue(key, out value);
        }
        #endregion
    }
}
