/*
 * Holds ringback-tone records and lets the user preview one. The base class keeps name, singer,
 * preview URL and provider, and Play opens the URL in the system media player. The subclass adds
 * price, validity and download fields, filled from the child elements of an XML node by
 * TryLoadXmlNode. The collection keeps those records without duplicate instances, and FindCrbt
 * looks them up by tone code. Each object keeps its own state, and nothing is shared between
 * instances.
 */
namespace Imps.Client.Core
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Collections;
    using System.Collections.Generic;

    using Microsoft.Win32;

    
	public class Crbt
	{
        #region 私有成员
        /// <summary>
        /// The constructor starts all four fields as empty strings. IsValid calls Equals on each
        /// one, so none of the properties may be set to null before IsValid is called.
        /// </summary>
        private string _name;
        private string _singer;
        private string _url;
        private string _sp;
        #endregion

        #region 构造函数
		public Crbt()
		{
		    _name = string.Empty;
		    _singer = string.Empty;
		    _url = string.Empty;
		    _sp = string.Empty;
		}
		#endregion

        #region 成员方法
        /// <summary>
        /// 对象是否有效
        /// </summary>
        /// <remarks>
        /// 当前仅判断是否所有属性值均为空字符串
        /// </remarks>
        public virtual bool IsValid()
        {
            // One non-empty field is enough for the object to count as valid. For example, a fresh
            // object with only Singer set to "x" returns true.
            if (_name.Equals(string.Empty) && _singer.Equals(string.Empty) && _url.Equals(string.Empty) && _sp.Equals(string.Empty))
            {
                return false;
            }
            return true;
        }
        #endregion

        #region 成员属性
        /// <summary>
        /// 铃音名称
        /// </summary>
        public string ToneName
        {
            get
            {
                return _name;
            }
            set
            {
                this._name = value;
            }
        }
        /// <summary>
        /// 歌唱者
        /// </summary>
        public string Singer
        {
            get
            {
                return _singer;
            }
            set
            {
                this._singer = value;
            }
        }
        /// <summary>
        /// 试听URL
        /// </summary>
        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                this._url = value;
            }
        }
        /// <summary>
        /// 运营商名称
        /// </summary>
        public string ServiceProvider
        {
            get
            {
                return _sp;
            }
            set
            {
                _sp = value;
            }
        }
        #endregion

        #region 成员方法
        /// <summary>
        /// Finds the player's executable path in the registry, then opens the preview URL with that
        /// player.
        /// </summary>
        public void Play()
        {
            // Registry.GetValue returns null when the App Paths key is absent, and the default ""
            // when the key has no default value.
            object s = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\wmplayer.exe", "", "");

            // s as string gives null when the value is missing or is not a string. File.Exists
            // returns false for null or empty, so both of those cases end up in the exception.
            if (!File.Exists(s as string))
            {
                throw new FileLoadException("没有找到Windows Media Player，需要使用Windows Media Player才能播放彩铃", s as string);
            }

            // The player check comes before this check, so a missing player throws even when there
            // is nothing to play. An empty URL just returns without launching anything.
            if (string.IsNullOrEmpty(this.Url))
            {
                return;
            }

            // The URL goes through QuoteArgument so that spaces or quotes inside it reach the
            // player as a single command-line argument.
            Imps.Client.Utils.ShellHelper.ShellExecute(IntPtr.Zero, "open", s as string, QuoteArgument(this.Url), "", 1);
        }

        /// <summary>
        /// Wraps arg in double quotes using the Windows command-line rules. A backslash is literal
        /// unless it comes before a quote. Runs of backslashes are counted rather than copied until
        /// the next character decides how to write them. Empty input gives "". Null is not allowed,
        /// and Play only calls this after its IsNullOrEmpty check. Example: a\"b becomes "a\\\"b",
        /// which parses back to a\"b.
        /// </summary>
        private static string QuoteArgument(string arg)
        {
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in arg)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    // A backslash run before a quote is doubled, and one more backslash is added
                    // to escape the quote itself. For example, two backslashes and a quote become
                    // five backslashes and the quote.
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    // Backslashes that are not followed by a quote are copied unchanged.
                    sb.Append('\\', backslashes);
                }
                sb.Append(c);
                backslashes = 0;
            }
            // A trailing run sits just before the closing quote, so it is doubled to keep that
            // quote from being escaped. For example, c:\dir\ becomes "c:\dir\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
        #endregion

    }

    /// <summary>
    /// 彩铃类
    /// </summary>
    public class CrbtToBuddy : Crbt
    {
        #region 私有成员
        /// <summary>
        /// Unlike the base fields, Region, ToneCode and ToneInfo start as null and stay null unless
        /// the XML supplies them. FindCrbt calls ToneCode.CompareTo, so every element it scans
        /// needs a tone code.
        /// </summary>
        private string _region;
        private string _toneCode;
        /// <summary>
        /// TryLoadXmlNode writes _price, _toneValidDay, _downloadTimes and _updateTime directly
        /// through out parameters, bypassing their setters.
        /// </summary>
        private double _price;
        private string _toneInfo;
        private DateTime _toneValidDay;
        private int _downloadTimes;
        private DateTime _updateTime;
        /// <summary>
        /// Set from the tone-valid element: any nonzero number there makes it true.
        /// </summary>
        private bool m_fExpired;
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数（默认）
        /// </summary>
        public CrbtToBuddy()
        {
        }
        #endregion

        #region 成员属性
        /// <summary>
        /// 省会名称
        /// </summary>
        public string Region
        {
            get
            {
                return _region;
            }
            set
            {
                this._region = value;
            }
        }
        /// <summary>
        /// 铃音代号
        /// </summary>
        public string ToneCode
        {
            get
            {
                return _toneCode;
            }
            set
            {
                this._toneCode = value;
            }
        }
        /// <summary>
        /// 铃音信息
        /// </summary>
        public string ToneInfo
        {
            get
            {
                return _toneInfo;
            }
            set
            {
                this._toneInfo = value;
            }
        }
        /// <summary>
        /// 价格
        /// </summary>
        public double Price
        {
            get
            {
                return _price;
            }
            set
            {
                this._price = value;
            }
        }
        /// <summary>
        /// 试听链接失效时间
        /// </summary>
        public DateTime ToneValidDay
        {
            get
            {
                return _toneValidDay;
            }
            set
            {
                this._toneValidDay = value;
            }
        }
        /// <summary>
        /// 下载次数
        /// </summary>
        public int DownloadTimes
        {
            get
            {
                return _downloadTimes;
            }
            set
            {
                this._downloadTimes = value;
            }
        }
        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime UpdateTime
        {
            get
            {
                return _updateTime;
            }
            set
            {
                this._updateTime = value;
            }
        }
        /// <summary>
        /// 彩铃是否过期
        /// </summary>
        public bool IsExpired
        {
            get
            {
                return m_fExpired;
            }
            set
            {
                m_fExpired = value;
            }
        }
        #endregion

        #region 成员方法
        /// <summary>
        /// 尝试从XML节点中读取彩铃信息
        /// </summary>
        /// <param name="node">XML节点</param>
        public void TryLoadXmlNode(XmlNode node)
        {
            // Only direct children are read, and they are matched by exact element name. Unknown
            // names are ignored, and a repeated element overwrites the earlier value, so the last
            // one wins.
            foreach (XmlNode childNode in node.ChildNodes)
            {
                // Each child is parsed inside its own try, so an exception on one element does not
                // stop the rest from loading.
                try
                {
                    switch (childNode.Name)
                    {
                        case "tone-name":
                            {
                                // InnerText decodes entity escapes, so text such as &amp; is
                                // stored as the character it stands for.
                                ToneName = childNode.InnerText;
                                break;
                            }
                        case "singer":
                            {
                                Singer = childNode.InnerText;
                                break;
                            }
                        case "prelisten-url":
                            {
                                Url = childNode.InnerText;
                                break;
                            }
                        case "sp-name":
                            {
                                ServiceProvider = childNode.InnerText;
                                break;
                            }
                        case "region":
                            {
                                Region = childNode.InnerText;
                                break;
                            }
                        case "tone-code":
                            {
                                ToneCode = childNode.InnerText;
                                break;
                            }
                        case "tone-info":
                            {
                                ToneInfo = childNode.InnerText;
                                break;
                            }
                        case "price":
                            {
                                // When the text is not a number, TryParse writes 0, so a malformed
                                // price replaces any earlier value instead of keeping it. Parsing
                                // follows the current culture, and InnerXml is used, so entity
                                // escapes are not decoded here.
                                double.TryParse(childNode.InnerXml, out _price);
                                break;
                            }
                        case "tone-valid-day":
                            {
                                try
                                {
                                    // A failed parse leaves DateTime.MinValue in the field. The
                                    // same holds for update-time below.
                                    DateTime.TryParse(childNode.InnerXml , out _toneValidDay);
                                }
                                catch
                                {
                                }
                                break;
                            }
                        case "update-time":
                            {
                                try
                                {
                                    DateTime.TryParse(childNode.InnerXml, out _updateTime);
                                }
                                catch
                                {
                                }
                                break;
                            }
                        case "download-times":
                            {
                                // Text that is not a number sets the count to 0.
                                int.TryParse(childNode.InnerXml, out _downloadTimes);
                                break;
                            }
                        case "tone-valid":
                            {
                                // Text that fails to parse counts as 0. So "1" or "-1" makes
                                // IsExpired true, while "0" or "abc" makes it false.
                                int valid = 0;
                                int.TryParse(childNode.InnerXml , out  valid);
                                if (valid == 0)
                                {
                                    IsExpired = false;
                                }
                                else
                                {
                                    IsExpired = true;
                                }
                                break;
                            }
                        default:
                            break;
                    }
                }
                catch
                {
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// 彩铃集合
    /// </summary>
    public class CrbtCollection : ICollection<CrbtToBuddy>
    {
        #region 构造函数
        /// <summary>
        /// 构造函数（默认）
        /// </summary>
        public CrbtCollection()
        {
            // Backed by a List, so insertion order is kept. CrbtToBuddy declares no Equals
            // override, so Contains and Remove compare by reference.
            _col = new List<CrbtToBuddy>();
        }
        #endregion

        #region ICollection 成员
        /// <summary>
        /// 添加元素
        /// </summary>
        /// <param name="item">元素</param>
        public void Add(CrbtToBuddy item)
        {
            // Adding the same instance twice leaves Count unchanged and reports nothing. Two
            // separate objects with identical fields are both kept.
            if (Contains(item))
            {
                return;
            }
            _col.Add(item);
        }
        /// <summary>
        /// 移除所有元素
        /// </summary>
        public void Clear()
        {
            _col.Clear();
        }
        /// <summary>
        /// 是否已包含该元素
        /// </summary>
        /// <param name="item">元素</param>
        public bool Contains(CrbtToBuddy item)
        {
            return _col.Contains(item);
        }
        /// <summary>
        /// 拷贝元素到数组中
        /// </summary>
        /// <param name="array">数组</param>
        /// <param name="arrayIndex">用于指示拷贝到的位置的索引</param>
        public void CopyTo(CrbtToBuddy[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// 元素数量
        /// </summary>
        public int Count
        {
            get
            {
                return _col.Count;
            }
        }
        /// <summary>
        /// 是否只读
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // Delegates to the list, which is not read-only, so this returns false.
                return _col.IsReadOnly;
            }
        }
        /// <summary>
        /// 移除指定元素
        /// </summary>
        /// <param name="item">元素</param>
        /// <returns>移除元素是否成功</returns>
        public bool Remove(CrbtToBuddy item)
        {
            // Returns false when the instance is not present, and true once it has been removed.
            if (!_col.Contains(item))
            {
                return false;
            }
            return _col.Remove(item);
        }
        #endregion

        #region IEnumerable<CrbtToBuddy> 成员
        /// <summary>
        /// 返回一个循环访问集合的枚举器
        /// </summary>
        public IEnumerator<CrbtToBuddy> GetEnumerator()
        {
            // The enumerator comes straight from the list, so adding or removing during a foreach
            // makes the next MoveNext throw InvalidOperationException.
            return _col.GetEnumerator();
        }
        #endregion

        #region IEnumerable 成员
        /// <summary>
        /// 返回一个循环访问集合的枚举器
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion

        #region 私有成员
        /// <summary>
        /// 容器
        /// </summary>
        private ICollection<CrbtToBuddy> _col;
        #endregion

        #region 成员方法
        /// <summary>
        /// 按照铃音代号查找铃音
        /// </summary>
        /// <param name="code">铃音代号</param>
        /// <returns>彩铃</returns>
        public CrbtToBuddy FindCrbt(string code)
        {
            // Scans in insertion order and returns the first element whose ToneCode compares equal
            // to code. The comparison uses culture-sensitive string.CompareTo. The result is null
            // when nothing matches or the collection is empty. A null code matches nothing,
            // because CompareTo(null) is positive.
            foreach (CrbtToBuddy crbt in _col)
            {
                if (crbt.ToneCode.CompareTo(code) == 0)
                {
                    return crbt;
                }
            }
            return null;
        }
        #endregion
    }
}
