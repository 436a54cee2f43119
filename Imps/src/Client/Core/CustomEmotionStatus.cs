namespace Imps.Client.Core
{
    /// <summary>
    /// Result of adding or updating a custom emoticon; OK is 0, every other value is a reason it
    /// was refused.
    /// </summary>
    public enum CustomEmotionStatus
    {
        /// <summary>
        /// 添加成功
        /// </summary>
        OK = 0x00,
        /// <summary>
        /// 与系统表情的快捷键相同
        /// </summary>
        ExistSameStartShortInSystemEmotions = 0x01,
        /// <summary>
        /// 与已有的快捷键相同
        /// </summary>
        ExistSameStartShort = 0x02,
        /// <summary>
        /// 添加的图片已达到上限
        /// </summary>
        LimitExceeded = 0x03,
        /// <summary>
        /// 添加图片与现有图片的快捷键一样
        /// </summary>
        ShortCutExist = 0x04,
        /// <summary>
        /// 与系统表情的快捷键一样
        /// </summary>
        ShortCutExistSystemEmotion = 0x05,
        /// <summary>
        /// 图片不存在
        /// </summary>
        FileNotFound = 0x06,
        /// <summary>
        /// 文件格式错误
        /// </summary>
        FileFormatError = 0x07,
        /// <summary>
        /// 文件长度错误
        /// </summary>
        FileLengthError = 0x08,
        /// <summary>
        /// 文件大小错误
        /// </summary>
        FileSizeError = 0x09,
        /// <summary>
        /// 已存在相同文件
        /// </summary>
        FileExist = 10,
        /// <summary>
        /// 保存错误
        /// </summary>
        SaveError = 11,
        /// <summary>
        /// 未知错误
        /// </summary>
        UnKonwError = 12
    }
}
