using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Resources;
using System.Drawing;
using System.Xml;
using Imps.Utils;


namespace Imps.Client.Resource
{
	#region Emoticons
	/// <summary>
	/// 表情资源类
	/// </summary>
	public class ImpsEmoticons : System.Collections.Generic.IDictionary<string, Emoticon>
	{	
		#region static fields

		/// <summary>
		/// 所有表情集合
		/// </summary>
		private static Dictionary<string, Emoticon> _emoticons = new Dictionary<string, Emoticon>();

		/// <summary>
		/// 应用唯一实例
		/// </summary>
		private static ImpsEmoticons _impsEmoticons = new ImpsEmoticons();

		/// <summary>
		/// 表情列表 用在AmigoTextBox
		/// </summary>
		private static List<Emoticon> _emoticonList;

		#endregion
		
		#region fields
		private string[] sortedKeys;
		private const string BaseNameSpace = "emoticons.";
		#endregion

		#region Constructor
		private ImpsEmoticons()
		{
			Init();
            
			sortedKeys = new string[this.Count]; 
			this.Keys.CopyTo(this.sortedKeys,0);
			Array.Sort(this.sortedKeys, StringHelper.ComparsionByCharValue);
		}
		#endregion

		#region Methods
		#region Private Methods

		/// <summary>
		/// 初始化表情
		/// </summary>
		void Init()
		{
			XmlDocument doc = new XmlDocument();
            doc.Load(ImpsResources.GetResourceStream("emoticons.emoticons.xml"));
			XmlNodeList nodes = doc.DocumentElement.SelectNodes("Faces/Face");
			_emoticonList = new List<Emoticon>(nodes.Count);
			foreach (XmlNode node in nodes)
			{
				string name = XmlHelper.ReadXmlAttributeString(node, "name");
				string desc = XmlHelper.ReadXmlAttributeString(node, "desc");

                string patterns = XmlHelper.ReadXmlAttributeString(node, "patterns");
				int circle = XmlHelper.ReadXmlAttributeInt32(node, "circles", 0);
				bool visible = XmlHelper.ReadXmlAttributeBoolean(node, "visible", true);

				name = BaseNameSpace + name;
				Image staticImage = ImpsResources.GetImage(name + ".png");
				Image animatedImage = ImpsResources.GetImage(name + ".gif");
				string[] epatterns = patterns.Split(' ');
				Emoticon e = null;
				for (int i = 0; i < epatterns.Length; ++i)
				{
					if (i == 0)
					{
						e = new Emoticon(epatterns[i], staticImage, animatedImage, desc, circle);
						if (visible)
						{
							_emoticonList.Add(e);
						}
					}
					_emoticons.Add(epatterns[i], e);
				}
			}
		}

		#endregion
		#endregion
		#region Propertys
		/// <summary>
		/// The default size of emoticon.
		/// </summary>
		public static Size EmoticonSize
		{
			get
			{
				return new Size(48, 48);
			}
		}

		/// <summary>
		/// The default size of emoticon for controls displaying multiple emoticons.
		/// </summary>
		public static Size Size
		{
			get
			{
				return new Size(19, 19);
			}
		}

		/// <summary>
		/// 应用唯一实例
		/// </summary>
		public static ImpsEmoticons Instance { get { return _impsEmoticons; } }

		/// <summary>
		/// 用于显示的表情
		/// </summary>
		public static List<Emoticon> DistinctEmoticonList { get { return _emoticonList; } }

		/// <summary>
		/// The sorted instances of Emoticon.
		/// </summary>
		public string[] SortedKeys { get { return sortedKeys; } }
		#endregion

		#region IDictionary<string,Emoticon> Members
		/// <summary>
		/// 添加单个新表情
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public void Add(string key, Emoticon value)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// 是否包含某个表情
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool ContainsKey(string key)
		{
			return _emoticons.ContainsKey(key);
		}

		/// <summary>
		/// 包含的所有键
		/// </summary>
		public ICollection<string> Keys
		{
            get { return _emoticons.Keys; }
		}

		/// <summary>
		/// 移除某个键
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool Remove(string key)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// 试图获取某个Emoticon
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool TryGetValue(string key, out Emoticon value)
		{
			if (_emoticons.ContainsKey(key))
			{
				value = _emoticons[key];
				return true;
			}
			value = null;
			return false;
		}

		/// <summary>
		/// The emoticon indexer.
		/// </summary>
		/// <param name="key">The emoticon pattern to get.</param>
		/// <returns>The emoticon with the given pattern, or null if the specified pattern does not exist.</returns>
		public Emoticon this[string key]
		{
            get { return ContainsKey(key) ? _emoticons[key] : null; }
            set { throw new Exception("The method or operation is not implemented."); }
		}

		/// <summary>
		/// 重新加载表情信息
		/// </summary>
		public void ResetEmotions()
		{ 
			try
			{
				string encodedPattern = NativeConstants.In_ANSI;
				string pattern = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(encodedPattern));
				if (this.ContainsKey(pattern))
				{
					return;
				}
				Image staticImage = ImpsResources.GetImage("Images." + pattern);
        if(staticImage != null)
        {
				Emoticon emo = new Emoticon(pattern, staticImage, staticImage, pattern, 0);
				_emoticons.Add(pattern, emo);
				//重新排序
				this.sortedKeys = new string[this.Count];
				this.Keys.CopyTo(this.sortedKeys, 0);
				Array.Sort(this.sortedKeys, StringHelper.ComparsionByCharValue);
			}
			}
			catch (Exception)
			{
			}
		}
		#endregion

		#region ICollection<KeyValuePair<string,Emoticon>> Members

		/// <summary>
		/// 添加
		/// </summary>
		/// <param name="item"></param>
		public void Add(KeyValuePair<string, Emoticon> item)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// 清空
		/// </summary>
		public void Clear()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// 是否包含指定项
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public bool Contains(KeyValuePair<string, Emoticon> item)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// 复制
		/// </summary>
		/// <param name="array"></param>
		/// <param name="arrayIndex"></param>
		public void CopyTo(KeyValuePair<string, Emoticon>[] array, int arrayIndex)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// 集合项总数
		/// </summary>
		public int Count
		{
			get { return _emoticons.Count; }
		}

		/// <summary>
		/// 是否只读
		/// </summary>
		public bool IsReadOnly
		{
			get { return true; }
		}

		/// <summary>
		/// 移除指定项
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public bool Remove(KeyValuePair<string, Emoticon> item)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion

		#region IEnumerable<KeyValuePair<string,Emoticon>> Members
		/// <summary>
		/// 获取枚举实例
		/// </summary>
		/// <returns></returns>
		public IEnumerator<KeyValuePair<string, Emoticon>> GetEnumerator()
		{
			return ((IDictionary<string, Emoticon>)_emoticons).GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return ((IDictionary<string, Emoticon>)_emoticons).GetEnumerator();
		}

		#endregion
				
		#region IDictionary<string,Emoticon> Members

		/// <summary>
		/// 表情值集合
		/// </summary>
		public ICollection<Emoticon> Values
		{
			get { return _emoticons.Values; }
		}

		#endregion
	}
	#endregion
}
