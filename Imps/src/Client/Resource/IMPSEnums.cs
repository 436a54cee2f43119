/*
 * Loads an embedded XML resource into a static two-level dictionary and exposes it through a
 * singleton that implements IDictionary. The outer key is an enum type's simple name, and the
 * inner key maps a member name to its description text. The static helpers convert between enum
 * values and these descriptions in both directions, using typeof(T).Name and each value's
 * ToString() as the keys. Loading runs once, from the private constructor, when the singleton is
 * created.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

namespace Imps.Client.Resource
{
    /// <summary>
    /// IMPS资源文件中的枚举
    /// </summary>
    public class IMPSEnums : IDictionary<string, Dictionary<string, string>>
    {
        private IMPSEnums()
        {
            Init();
        }

        const string NN_RootNode = "Enums";
        private const string resXml = "Enum.IMPSEnumDictionary.xml";

        /// <summary>
        /// Static initializers run in textual order, so this dictionary must be declared before
        /// _instance. Otherwise Init would run while _EnumDic is still null.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> _EnumDic = new Dictionary<string, Dictionary<string, string>>();
        private static IMPSEnums _instance = new IMPSEnums();

        public static IMPSEnums Instance {
            get  { return _instance; } 
        }

        private void Init()
        {
            try
            {
                System.Xml.XmlDocument xx = new System.Xml.XmlDocument();
                xx.Load(ImpsResources.GetResourceStream(resXml));
                // Expects the document element to contain an Enums node. Each child of that node
                // is named after an enum type, and each grandchild is named after a member and
                // holds its description as inner text.
                foreach(XmlNode en in xx.DocumentElement.SelectSingleNode(NN_RootNode).ChildNodes){
                    Dictionary<string, string> lst = new Dictionary<string, string>();;
                    foreach (XmlNode enItem in en.ChildNodes) {
                        // A duplicate member or type name makes Add throw. The empty catch below
                        // then stops loading, but entries added before the failure stay in the
                        // dictionary.
                        lst.Add(enItem.Name, enItem.InnerText);
                    }
                    _EnumDic.Add(en.Name, lst);
                }
            }
            catch { }
        }
        #region Instance Methods

        public static string GetEnumDescription<Enum>(Enum value) where Enum : struct
        {
            // Lookup goes through the indexer. For example, a value Red of an enum Color resolves
            // to ["Color"]["Red"]. An unknown type returns null from the indexer, so the second
            // index throws NullReferenceException. An unknown member throws KeyNotFoundException.
            return IMPSEnums.Instance[value.GetType().Name][value.ToString()];
        }

        public static List<EnumDescription<T>> GetEnumDescriptionList<T>() where T : struct
        {
            List<EnumDescription<T>> retVal = new List<EnumDescription<T>>();
            Type enumType = typeof(T);
            // For a non-enum T the list comes back empty. Otherwise it has one entry per value, in
            // Enum.GetValues order.
            if (enumType.IsEnum)
            {
                T[] enumVal = (T[])Enum.GetValues(enumType);
                for (int i = 0; i < enumVal.Length; i++)
                {
                    retVal.Add(new EnumDescription<T>(enumVal[i], IMPSEnums.Instance[enumType.Name][enumVal[i].ToString()]));
                }
            }
            return retVal;
        }

        #region GetEnumClass

        /// <summary>
        /// 根据xml文件中的描述返回对应的枚举值，找不到时返回默认值。
        /// </summary>
        /// <param name="p">枚举值的描述</param>
        public static T GetEnumByDescription<T>(string p)
        {
            // This default(T) is returned when T is not an enum or when no member's description
            // equals p.
            T retVal = default(T);
            Type enumType = typeof(T);
            if (enumType.IsEnum)
            {
                T[] enumVal = (T[])Enum.GetValues(enumType);
                for (int i = 0; i < enumVal.Length; i++)
                {
                    // Reads _EnumDic directly instead of the null-returning indexer, so an enum
                    // type missing from the XML throws KeyNotFoundException. The comparison is
                    // exact and case-sensitive, and the first matching value in GetValues order
                    // wins.
                    if (_EnumDic[enumType.Name][enumVal[i].ToString()] == p)
                    {
                        return enumVal[i];
                    }
                }
            }
            return retVal;
        }

        #endregion

        #endregion

        #region IDictionary<string,Dictionary<string,string>> 成员

        public void Add(KeyValuePair<string, Dictionary<string, string>> item)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void Add(string key, Dictionary<string, string> value)
        {
            // Can add a new enum type at runtime, even though IsReadOnly reports true.
            _EnumDic.Add(key, value);
        }

        public void Clear()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool Contains(KeyValuePair<string, Dictionary<string, string>> item)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool ContainsKey(string key)
        {
            return _EnumDic.ContainsKey(key);
        }

        public void CopyTo(KeyValuePair<string, Dictionary<string, string>>[] array, int arrayIndex)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public int Count{
            get { return _EnumDic.Count; }
        }

        public bool IsReadOnly {
            get { return true; }
        }

        public Dictionary<string, string> this[string key]{
            get{ 
                // Returns null for an unknown key instead of throwing, unlike TryGetValue's
                // dictionary semantics.
                if(this.ContainsKey(key))  return _EnumDic[key];                
                else return null;
            }
            set{
                    // Only replaces descriptions for enum types that already exist. Assigning to
                    // an unknown key does nothing.
                    if(this.ContainsKey(key)) _EnumDic[key] = value;
                            }
        }

        public ICollection<string> Keys {
            get { return _EnumDic.Keys; }
            }

        public ICollection<Dictionary<string, string>> Values {
            get { return _EnumDic.Values; }
                }

        public IEnumerator<KeyValuePair<string, Dictionary<string, string>>> GetEnumerator()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool Remove(KeyValuePair<string, Dictionary<string, string>> item)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool Remove(string key)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool TryGetValue(string key, out Dictionary<string, string> value)
        {
            return _EnumDic.TryGetValue(key, out value);
        }

        #endregion

        #region IEnumerable 成员

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        /// <summary>
        /// 枚举说明
        /// </summary>
        public class EnumDescription<T>
        {
            private string _description = null;
            private T _value = default(T);

            /// <summary>
            /// The constructor is internal, so instances are built by GetEnumDescriptionList, which
            /// pairs each enum value with its loaded description.
            /// </summary>
            internal EnumDescription(T value, string description)
            {
                this._value = value;
                this._description = description;
            }

            #region Properties

            public string Description{
                get{ return _description;}
                internal set { _description = value; }
            }

            public T Value{
                get { return _value; }
                internal set { _value = value; }
            }

            #endregion
        }

    }
}
