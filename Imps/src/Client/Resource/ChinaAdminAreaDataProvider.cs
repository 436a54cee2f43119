/*
 * Loads province and city lists from two embedded XML resources into a two-level
 * AdministrativeAreaTree once, when the single instance is built, and exposes that shared tree
 * through Instance and Tree. Provinces are read first and keyed by their element's first
 * attribute. Each city group then finds its province by the same key and fills that province's
 * SubArea. A failure in either pass is swallowed, so the tree can be partly or wholly empty.
 */
#region
using System.Collections.Generic;
using System.Xml;
#endregion

namespace Imps.Client.Resource
{
    ///<summary>
    ///表示中国行政区划数据的提供者
    ///</summary>
    public class ChinaAdminAreaDataProvider : IAdminAreaDataProvider
    {
        #region Static Readonly & Const Fields

        ///<summary>
        ///城市数据文件
        ///</summary>
        private const string _cities = "City.xml";

        ///<summary>
        ///资源文件夹前缀
        ///</summary>
        private const string _ourDir = "AdminArea";

        ///<summary>
        ///省份数据文件
        ///</summary>
        private const string _provinces = "Province.xml";

        #endregion

        #region Static Fields

        ///<summary>
        ///行政区划树
        ///</summary>
        private static AdministrativeAreaTree _innerTree = null;

        #endregion

        #region Readonly Static Fields

        ///<summary>
        ///行政区划数据提供者唯一实例引用
        ///</summary>
        private static ChinaAdminAreaDataProvider _provider = new ChinaAdminAreaDataProvider();

        private static object obj = new object();

        #endregion

        #region Constructors & Destructors

        ///<summary>
        ///防止外部进行实例化
        ///</summary>
        private ChinaAdminAreaDataProvider()
        {
            // Static field initializers run in textual order, so _innerTree is set to null before
            // _provider is built here; moving _provider above _innerTree would let the later null
            // initializer wipe out the loaded tree.
            _innerTree = new AdministrativeAreaTree();
            Init();
        }

        #endregion

        #region Methods

        #region Private Methods

        ///<summary>
        ///初始化行政区划信息
        ///</summary>
        private void Init()
        {
            XmlDocument provinceDoc = new XmlDocument();
            XmlDocument cityDoc = new XmlDocument();

            #region 读取省份
            try
            {

                // The resource name is the folder prefix, a dot and the file name, e.g.
                // AdminArea.Province.xml.
                provinceDoc.Load(ImpsResources.GetResourceStream(_ourDir + '.' + _provinces));
                foreach (XmlNode node in provinceDoc.DocumentElement.ChildNodes)
                {
                    // Each child gives a code (first attribute) and a display name (inner text);
                    // any exception ends the province pass at that element, keeping the provinces
                    // added before it.
                    _innerTree.SubArea.Add(node.Attributes[0].Value, new AdministrativeArea(node.Attributes[0].Value, node.InnerText));
                }
            }
            catch
            {}
            #endregion
            #region 读取城市
            try
            {
                cityDoc.Load(ImpsResources.GetResourceStream(_ourDir + '.' + _cities));
                foreach (XmlNode parents in cityDoc.DocumentElement.ChildNodes)
                {
                    // Cities can attach only to provinces loaded in the first pass; a missing
                    // parent or a repeated city code throws, which stops loading the remaining
                    // cities but keeps those already added.
                    AdministrativeArea parentArea = _innerTree.SubArea[parents.Attributes[0].Value];
                    Dictionary<string, AdministrativeArea> childDictionary = parentArea.SubArea;

                    foreach (XmlNode child in parents.ChildNodes)
                    {
                        childDictionary.Add(child.Attributes[0].Value, new AdministrativeArea(parentArea, child.Attributes[0].Value, child.InnerText));
                    }
                }
            }
            catch {}
            #endregion
            
        }

        #endregion
        #endregion

        #region Properties

        #region Static Properties

        ///<summary>
        ///行政区划数据提供者唯一实例
        ///</summary>
        public static IAdminAreaDataProvider Instance
        {
            get
            {
                return _provider;
            }
        }

        #endregion

        #region Instance Properties

        ///<summary>
        ///行政区划树
        ///</summary>
        public AdministrativeAreaTree Tree
        {
            get
            {
                return _innerTree;
            }
        }

        #endregion

        #endregion
    }
}
