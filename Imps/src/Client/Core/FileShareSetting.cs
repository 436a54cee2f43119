/*
 * Gives a read-only view of file-sharing upload addresses, size limits, block sizes and retry
 * counts. Every property reads one key from the SystemSetting passed to the constructor, and
 * nothing is stored locally. A literal second argument is the fallback handed to GetPropertyValue;
 * properties without one get whatever GetPropertyValue returns for a key without a default. The
 * ConfigCategory attributes tag a property as System or LocalFixed.
 */
namespace Imps.Client.Core
{
	/// <summary>
	/// 文件分享配置
	/// </summary>
    public class FileShareSetting : PropertyDictionary
    {
        /// <summary>
        /// The single source for every value exposed here.
        /// </summary>
        private SystemSetting _sysSetting;

        internal FileShareSetting(SystemSetting sysSetting)
        {
            _sysSetting = sysSetting;
        }

		/// <summary>
		/// 文件分享文件块上传地址
		/// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public string BlockUploadUri
        {
            // No fallback is given, so the value depends entirely on the system configuration.
            get { return _sysSetting.GetPropertyValue<string>("upload-share-content"); }
        }

		/// <summary>
		/// 文件分享直转上传地址
		/// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public string RelayUploadUri
        {
            get { return _sysSetting.GetPropertyValue<string>("relay-upload-share-content"); }
        }

		/// <summary>
		/// 录音分享文件录制完成后，向分享服务器请求直转可读的标识地址
		/// </summary>
        public string RecordFinishUri
        {
            // This key uses a camel-case name and carries no ConfigCategory attribute, unlike most
            // of its neighbours.
            get { return _sysSetting.GetPropertyValue<string>("RecordFinishUri"); }
        }

		/// <summary>
		/// 分享文件最大值
		/// </summary>
        [ConfigCategory(ConfigCategory.LocalFixed)]
        public int MaxShareContentSize
        {
            get { return _sysSetting.GetPropertyValue<int>("max-share-content-size"); }
        }

		/// <summary>
		/// 超出的文件将超转存储
		/// </summary>
        public int MaxRelaySize
        {
            // The fallback int.MaxValue means that, when the key is unset, no file size exceeds
            // this threshold.
            get { return _sysSetting.GetPropertyValue<int>("MaxRelayShareContentSize", int.MaxValue); }
        }

		/// <summary>
		/// 每次分享数据的上传大小
		/// 当文件大小大于此值时才分块分享
		/// </summary>
        [ConfigCategory(ConfigCategory.LocalFixed)]
        public int OnceUploadSize
        {
            // Fallback 32 * 1024 = 32768.
            get { return _sysSetting.GetPropertyValue<int>("OnceUploadSize", 32 * 1024); }
        }

		/// <summary>
		/// 超传时将文件分块，此为分块大小
		/// </summary>
        [ConfigCategory(ConfigCategory.LocalFixed)]
        public int EveryBlockSizeWhenRelay
        {
            // Fallback 32 * 1024 = 32768, the same as OnceUploadSize.
            get { return _sysSetting.GetPropertyValue<int>("EveryBlockSizeWhenRelay", 32 * 1024); }
        }

		/// <summary>
		/// 正常分享时将文件分块，此为分块大小
		/// </summary>
        [ConfigCategory(ConfigCategory.LocalFixed)]
        public int EveryBlockSizeWhenBlock
        {
            // Fallback 128 * 1024 = 131072, four times the relay block size.
            get { return _sysSetting.GetPropertyValue<int>("EveryBlockSizeWhenBlock", 128 * 1024); }
        }

		/// <summary>
		/// 向被邀请人分享文件时，被邀请人处于离线状态时的最大文件值
		/// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public int MaxSizeWhenOffline
        {
            // Fallback 2 * 1024 * 1024 = 2097152.
            get { return _sysSetting.GetPropertyValue<int>("offline-max-share-content-size", 2 * 1024 * 1024); }
        }

		/// <summary>
		/// 会话多用户会话状态下分享文件最大值
		/// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public int MaxSizeWhenMultiConversation
        {
            // Same fallback as MaxSizeWhenOffline, 2097152, but read from its own key.
            get { return _sysSetting.GetPropertyValue<int>("temp-group-max-share-content-size", 2 * 1024 * 1024); }
        }

		/// <summary>
		/// 禁止分享的文件格式
		/// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public string ForbiddenShareContentType
        {
            // Returned as the raw configured string; no splitting happens here.
            get { return _sysSetting.GetPropertyValue<string>("forbidden-share-content-type"); }
        }

		/// <summary>
		/// 文件超转后可读取时最大尝试次数
		/// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public int RelayMaxTryTime
        {
            // Fallback 300 attempts.
            get { return _sysSetting.GetPropertyValue<int>("RelayMaxTryTime", 300); }
        }

		/// <summary>
		/// 一次会话中最多分享文件数目。
		/// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public int MaxShareContentCountOnOneDialog
        {
            // Fallback of 5 files per conversation.
            get { return _sysSetting.GetPropertyValue<int>("MaxShareContentCountOnOneDialog", 5); }
        }


        /// <summary>
        /// 文件小于此值时走分享阻塞
        /// </summary>
        [ConfigCategory(ConfigCategory.System)]
        public int BlockWhenLessThan
        {
            // Fallback 2 * 1024 * 1024 = 2097152.
            get { return _sysSetting.GetPropertyValue<int>("BlockWhenLessThan", 2 * 1024 * 1024); }
        }

    }
}
