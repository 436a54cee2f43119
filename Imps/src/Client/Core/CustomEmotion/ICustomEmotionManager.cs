using System;
using System.Collections.Generic;

namespace Imps.Client.Core.CustomEmotion
{
    using System.Drawing;

    /// <summary>
    /// Manages the user's own and received custom emoticons: image paths, shortcut checks, changes,
    /// and uploading or downloading images. IDisposable because it holds resources that must be
    /// released.
    /// </summary>
    public interface ICustomEmotionManager : IDisposable
    {
        /// <summary>
        /// 获取本地自己定义的图片储存的地址
        /// </summary>
        /// <param name="id">转换成Base64的图片名</param>
        string GetOwnerEmotionImagePath(string id);

        /// <summary>
        /// 获取接收到的图片储存的地址
        /// </summary>
        /// <param name="id">转换成Base64的图片名</param>
        string GetReceivedCustomEmotionImagePath(string id);

        #region property
        /// <summary>
        /// The user's own emoticons, keyed in a dictionary; the adding, updating and deleting
        /// methods below change it.
        /// </summary>
        CustomEmotionDictionary OwnerEmotions { get; }
        #endregion

        /// <summary>
        /// 存在图片
        /// </summary>
        bool ExistEmotionImage(string id);

        /// <summary>
        /// 是否存在相同开头的快捷键
        /// </summary>
        /// <param name="shortCut">快捷键</param>
        /// <param name="ceID">ID</param>
        bool ExistSameStartShortCut(string shortCut, string ceID);

        /// <summary>
        /// 检查与系统表情快捷键是否相同
        /// </summary>
        /// <param name="shortCut">快捷键</param>
        bool ExistSameStartShortCutInSystemEmotions(string shortCut);

        /// <summary>
        /// 根据ID返回图片
        /// </summary>
        /// <param name="id">转换成Base64的图片名</param>
        Image GetEmotionImageById(string id);

        /// <summary>
        /// Gets a small preview image for an emoticon, probably built from its thumbnail file.
        /// </summary>
        Image GetThumbnailEmotionImage(CustomEmotion emotion);

        #region Add Delete And Modify Emotions

        /// <summary>
        /// 保存自定义表情
        /// </summary>
        /// <param name="shortcut">快捷键</param>
        /// <param name="name">名称、描述</param>
        /// <param name="filepath">自定义表情的路径</param>
        /// <param name="status"> 表情的状态</param>
        CustomEmotion AddOwnerEmotion(string shortcut, string name, string filepath, out CustomEmotionStatus status);


        /// <summary>
        /// 更新个人表情信息
        /// </summary>
        /// <param name="emotion">个人表情信息</param>
        /// <param name="shortCut">快捷键</param>
        /// <param name="name">描述</param>
        CustomEmotionStatus UpdateOwnerEmotion(CustomEmotion emotion, string shortCut, string name);
        /// <summary>
        /// 删除自定义表情
        /// </summary>
        /// <param name="emotion">表情对象</param>
        void DeleteOwnerEmotion(CustomEmotion emotion);
        #endregion

        /// <summary>
        /// 异步把图片下载到本地
        /// </summary>
        /// <param name="emotion">表情对象</param>
        /// <param name="op">异步操作对象</param>
        void AsyncDownLoadEmotionImage(CustomEmotion emotion, AsyncBizOperation op);

        /// <summary>
        /// 异步上传图片
        /// </summary>
        void AsyncUploadEmotionImages(List<CustomEmotion> emotions);

        /// <summary>
        /// 为表情增加计数值
        /// </summary>
        /// <param name="emotion">表情</param>
        void AddClicks(CustomEmotion emotion);

    }
}
