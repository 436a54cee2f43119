/*
 * Holds what login reads from the Reg2 response: the personal-info, permission and contact
 * versions, and whether setting the presence succeeded. LoadFromXml reads both parts from the
 * response document. Each part is reset before it is read, so a missing user-info or presence node
 * leaves empty versions or false, not values from an earlier load. Other login stages compare
 * these versions with their local ones to decide whether to fetch again.
 */
using System.Xml;
using Imps.Client.Base;
using Imps.Client.Core.Login;
using Imps.Utils;

namespace Imps.Client.Core
{
    public sealed class Reg2Result
    {
        public Reg2Result()
        {
            // The constructor clears every field, so a new instance starts with empty versions and
            // presence not OK.
            Clear();
        }

        /// <summary>
        /// 个人信息版本
        /// </summary>
        private string _personalInfoVer;

        /// <summary>
        /// 设置状态是否成功
        /// </summary>
        private bool _isSetPresenceOK;

        /// <summary>
        /// 联系人列表的版本
        /// </summary>
        private string _contactVer;

        /// <summary>
        /// 权限列表的版本
        /// </summary>
        private string _permissionVer;

        /// <summary>
        /// Returned for any attribute that is missing or empty, and used as the reset value for
        /// every version.
        /// </summary>
        public static readonly string INVALID_VALUE = string.Empty;

        /// <summary>
        /// 设置状态是否成功
        /// </summary>
        public bool IsSetPresenceOK
        {
            get { return _isSetPresenceOK; }
        }
        /// <summary>
        /// 获取个人信息的版本
        /// </summary>
        public string PersonalInfoVer
        {
            get { return _personalInfoVer; }
        }

        /// <summary>
        /// 获取联系人列表的版本
        /// </summary>
        public string ContactVer
        {
            get { return _contactVer; }
        }

        /// <summary>
        /// 获取权限列表的版本
        /// </summary>
        public string PermissionVer
        {
            get { return _permissionVer; }
        }

        /// <summary>
        /// 从Reg2返回结果中获取各种数据版本
        /// </summary>
        /// <param name="xmlDoc"></param>
        private void GetVersions(XmlDocument xmlDoc)
        {
            // The old versions are cleared before reading. A response without a user-info node
            // then yields three empty versions.
            ClearUserInfoResult();
            XmlNode retNode;
            retNode = xmlDoc.DocumentElement.SelectSingleNode("user-info");
            if (retNode == null)
                return;
            _personalInfoVer = GetAttributeValue(retNode, "personal-info-version");
            _permissionVer = GetAttributeValue(retNode, "permission-version");
            _contactVer = GetAttributeValue(retNode, "contact-version");
        }

        /// <summary>
        /// 从Reg2返回结果中判断设置状态是否成功
        /// </summary>
        /// <param name="xmlDoc"></param>
        private void CheckPresenceResult(XmlDocument xmlDoc)
        {
            ClearPresenceResult();
            XmlNode retNode;
            retNode = xmlDoc.DocumentElement.SelectSingleNode("presence");
            if (retNode == null)
                return;
            // The result attribute is parsed as an integer, and only codes from 200 to 299 count
            // as OK. For example, "200" gives true, while "404" or "abc" gives false.
            string result = GetAttributeValue(retNode, "result");
            if (INVALID_VALUE == result)
            {
                _isSetPresenceOK = false;
            }
            int resultCode;
            if (int.TryParse(result, out resultCode))
            {
                _isSetPresenceOK = ((resultCode >= 200)
                    && (resultCode < 300));
            }
            else
            {
                _isSetPresenceOK = false;
            }
        }

        /// <summary>
        /// 从Reg2返回结果Xml文档中获取成功登录所需要的各种信息
        /// </summary>
        /// <param name="xmlDoc"></param>
        public void LoadFromXml(XmlDocument xmlDoc)
        {
            GetVersions(xmlDoc);
            CheckPresenceResult(xmlDoc);
        }

        /// <summary>
        /// 清除内容
        /// </summary>
        public void Clear()
        {
            ClearUserInfoResult();
            ClearPresenceResult();
        }

        /// <summary>
        /// 获取节点的属性值
        /// </summary>
        /// <param name="node"></param>
        /// <param name="attrName"></param>
        /// <returns></returns>
        private static string GetAttributeValue(XmlNode node, string attrName)
        {
            // A missing attribute and an attribute with an empty value both come back as
            // INVALID_VALUE.
            XmlNode attrNode = node.Attributes[attrName];
            if (attrNode == null)
                return INVALID_VALUE;
            if (!string.IsNullOrEmpty(attrNode.Value))
                return attrNode.Value;
            return INVALID_VALUE;
        }

        /// <summary>
        /// 清空UserInfo中的值
        /// </summary>
        private void ClearUserInfoResult()
        {
            _personalInfoVer = INVALID_VALUE;
            _permissionVer = INVALID_VALUE;
            _contactVer = INVALID_VALUE;
        }

        /// <summary>
        /// 清空Presence中的结果
        /// </summary>
        private void ClearPresenceResult()
        {
            _isSetPresenceOK = false;
        }

        /// <summary>
        /// 转化为字符串输出
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Builds a one-line summary of the three versions and the presence outcome.
            return string.Format("Personal info version:{0}, Contact version:{1}, Premission version:{2}, Set presence {3}.",
                _personalInfoVer, _contactVer, _permissionVer, _isSetPresenceOK ? "OK" : "failed");
        }
    }
}
