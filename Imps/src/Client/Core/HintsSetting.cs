/*
 * Exposes hint texts as read-only properties, each reading one key from the SystemSetting given to
 * the constructor. ToString serializes all of them into a single hints element that carries the
 * system setting's hints version, with each text in CDATA under an element named after its lookup
 * key.
 */
using System.Text;
using Imps.Utils;
using Imps.Client.Base;

namespace Imps.Client.Core
{
	/// <summary>
	/// 提示信息类。暂无应用。
	/// </summary>
    public class HintsSetting
    {
        /// <summary>
        /// The only source of the hint texts and of the version written by ToString.
        /// </summary>
        SystemSetting _systemSetting;

        internal HintsSetting(SystemSetting systemSetting)
        {
            _systemSetting = systemSetting;
        }

#region 当前配置实例的值

		/// <summary>
		/// 用户处于忙碌状态时（保留）
		/// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public string UserBusy
        {
            get { return _systemSetting.GetPropertyValue<string>("user-busy"); }
        }

		/// <summary>
		/// 用户处于短信在线状态时（保留）
		/// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public string UserSms
        {
            get { return _systemSetting.GetPropertyValue<string>("user-sms-status"); }
        }
		/// <summary>
		/// 用户处于离线状态时的提示语
		/// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public string UserOffline
        {
            get { return _systemSetting.GetPropertyValue<string>("user-offline"); }
        }
		
		/// <summary>
		/// 多人会话中向未在线的人分享文件时的提示语
		/// </summary>
        public string ParticipantsNotOnline
        {
            get { return _systemSetting.GetPropertyValue<string>("participants-not-online"); }
        }

		/// <summary>
		/// 分享文件时并将被邀请人放入黑名单时的提示信息（暂保留）
		/// </summary>
        public string UserInBlacklist
        {
            get { return _systemSetting.GetPropertyValue<string>("user-in-blacklist"); }
        }

		/// <summary>
		/// 自己没有登录时的提示信息（暂保留）
		/// </summary>
        public string INotLogOn
        {
            get { return _systemSetting.GetPropertyValue<string>("i-not-log-on"); }
        }
		/// <summary>
		/// 自己没有在线时的提示信息（暂保留）
		/// </summary>
        public string INotOnline
        {
            get { return _systemSetting.GetPropertyValue<string>("i-not-online"); }
        }

#endregion

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // The version attribute comes from the system setting's HintsVerion, not from this
            // class.
            sb.Append(string.Format("<{0} version=\"{1}\">", "hints", _systemSetting.HintsVerion));
            // Each element name is the same key its property reads, so the output mirrors the
            // configuration keys one to one.
            sb.Append(string.Format("<{0}><![CDATA[{1}]]></{0}>", "user-busy", UserBusy));
            sb.Append(string.Format("<{0}><![CDATA[{1}]]></{0}>", "user-sms-status", UserSms));
            sb.Append(string.Format("<{0}><![CDATA[{1}]]></{0}>", "user-offline", UserOffline));
            sb.Append(string.Format("<{0}><![CDATA[{1}]]></{0}>", "participants-not-online", ParticipantsNotOnline));
            sb.Append(string.Format("<{0}><![CDATA[{1}]]></{0}>", "user-in-blacklist", UserInBlacklist));
            sb.Append(string.Format("<{0}><![CDATA[{1}]]></{0}>", "i-not-log-on", INotLogOn));
            sb.Append(string.Format("<{0}><![CDATA[{1}]]></{0}>", "i-not-online", INotOnline));
            sb.Append("</hints>");

            return sb.ToString();
        }
    }
}
