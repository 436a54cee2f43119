/*
 * Manages the signed-in user's custom emoticons: own images are stored as <id>.fce with a
 * <id>.thumb thumbnail in a per-user folder, images received from others go to a Received
 * subfolder, and map.dat holds an XML index of the own ones. The in-memory list is loaded lazily
 * from map.dat on first access to OwnerEmotions, and adding, editing, deleting and clicking update
 * both that list and map.dat. Adding checks shortcut conflicts, file size, format and dimensions,
 * and uses the file's MD5 as the id. Downloads run on the thread pool, with concurrent requests
 * for one id merged and every waiting operation notified on the UI thread. Uploads first ask the
 * server in one batch which ids it already holds, refresh their expiry, then upload the rest one
 * by one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using Imps.Client.Base;
using Imps.Client.Resource;

namespace Imps.Client.Core.CustomEmotion
{
    /// <summary>
    /// 自定义表情管理类
    /// </summary>
    public class CustomEmotionManager : ICustomEmotionManager, IDisposable
    {

        #region 当前登录用户
        /// <summary>
        /// The user whose Sid names the storage folder and whose configuration supplies the size
        /// limits and service URIs read below.
        /// </summary>
        private User _currentUser;
        public User CurrentUser
        {
            get
            {
                return _currentUser;
            }
            set
            {
                _currentUser = value;
            }
        }
        #endregion

        #region 保存当前用户的自定义表情目录
        /// <summary>
        /// Set in Init to ApplicationDataDir\&lt;Sid&gt;\CustomEmotion. It holds this user's own
        /// images as &lt;id&gt;.fce, their thumbnails as &lt;id&gt;.thumb, and map.dat.
        /// </summary>
        private string _customEmotionSavePath;
        public string CustomEmotionSavePath
        {
            get
            {
                return _customEmotionSavePath;
            }
        }
        #endregion

        #region 保存别人发的自定义表情目录
        /// <summary>
        /// Subfolder Received under the save folder. Downloaded images from other people are
        /// written here, and image lookups fall back to it after the own folder.
        /// </summary>
        private string _customEmotionRecivedPath;
        public string CustomEmotionRecivedPath
        {
            get
            {
                return _customEmotionRecivedPath;
            }
        }
        #endregion

        #region 自定义表情索引文件路径
        /// <summary>
        /// map.dat in the save folder: an XML document whose root holds one object element per own
        /// emotion, with shortcut, name, animated, id, clicks and expiredate attributes.
        /// </summary>
        private string _customEmotionConfigPath;
        #endregion

        #region 获取当前用户自定义表情的路径
        /// <summary>
        /// Builds &lt;save folder&gt;\&lt;id&gt;.fce without checking that the file exists. For id
        /// "ab12" the result ends in CustomEmotion\ab12.fce.
        /// </summary>
        public string GetOwnerEmotionImagePath(string id)
        {
            string iconFileFullPath = System.IO.Path.Combine(_customEmotionSavePath, string.Format("{0}.{1}", id, "fce"));
            return iconFileFullPath;
        }
        #endregion

        #region 获取别人发的自定义表情的路径
        /// <summary>
        /// Uses the same naming as the owner path, but under Received. The download worker writes
        /// to this path after checking that it resolves inside the Received folder.
        /// </summary>
        public string GetReceivedCustomEmotionImagePath(string id)
        {
            string iconFileFullPath = System.IO.Path.Combine(_customEmotionRecivedPath, string.Format("{0}.{1}", id, "fce"));
            return iconFileFullPath;
        }
        #endregion

        #region 最大表情文件大小，保存在本机的配置里
        /// <summary>
        /// 最大图片大小
        /// </summary>
        private long MaxCustomEmotionLength
        {
            // Compared against the byte length of the source file in AddOwnerEmotion. It is read
            // from configuration on every call, so a changed setting takes effect at once.
            get
            {
                return CurrentUser.Configuration.SystemSetting.SysConversationSetting.MaxEmotionPicSize;
            }
        }
        #endregion

        #region 每页显示个数
        /// <summary>
        /// Page size of the emotion list. In this class it only bounds thumbnail caching: only the
        /// first 20 entries of the list get cached thumbnails.
        /// </summary>
        private int ShowCountEveryPage
        {
            get
            {
                return 20;
            }
        }
        #endregion

        #region 最大表情数量
        /// <summary>
        /// AddOwnerEmotion refuses once the dictionary already holds this many entries.
        /// </summary>
        private int MaxCustomEmotionLimit
        {
            get
            {
                return 1000;
            }
        }
        #endregion

        #region 最多可设置快捷键的个数
        /// <summary>
        /// AddOwnerEmotion applies this limit by truncation, not rejection, and to both the
        /// shortcut and the name. A 10-character shortcut keeps its first 8 characters.
        /// </summary>
        private int MaxShortCutLength
        {
            get
            {
                return 8;
            }
        }
        #endregion

        #region 最大表情宽高，保存在本机的配置里
        /// <summary>
        /// Cached on first read. The configuration string is split on '*' into width then height,
        /// so a setting of "120*96" gives Size(120, 96). Later configuration changes are not seen
        /// by this instance.
        /// </summary>
        private Size? _maxSize = null;
        private Size MaxCustomEmotionSize
        {
            get
            {
                if (!_maxSize.HasValue)
                {
                    int intWidth = Convert.ToInt32(CurrentUser.Configuration.SystemSetting.SysConversationSetting.MaxEmotionPicRect.Split(new char[] { '*' })[0]);
                    int intHeight = Convert.ToInt32(CurrentUser.Configuration.SystemSetting.SysConversationSetting.MaxEmotionPicRect.Split(new char[] { '*' })[1]);
                    _maxSize = new Size(intWidth, intHeight);
                }
                return _maxSize.Value;
            }
        }
        #endregion

        #region 表情图片接受的格式
        /// <summary>
        /// Matched case-sensitively against the ImageCodecInfo.FormatDescription of the loaded
        /// image in AddOwnerEmotion. Any other description is rejected as FileFormatError.
        /// </summary>
        private string[] _imageAccpetFormt = new string[] { "JPG", "JPEG", "PNG", "GIF", "BMP" };
        #endregion

        #region 自定义表情的缩略图大小,25px*25px
        /// <summary>
        /// Edge length in pixels of the square thumbnail generated when an emotion is added.
        /// </summary>
        private int ThumbImageSize
        {
            get
            {
                return 25;
            }
        }
        #endregion

        #region 缩略图
        /// <summary>
        /// Thumbnail cache keyed by emotion object. It is filled only by ManageThumbImages and
        /// emptied in Dispose, which disposes each image. Cached images are shared, so a caller
        /// given one by GetThumbnailEmotionImage does not own it.
        /// </summary>
        private Dictionary<CustomEmotion, Image> _emotionthumbImages = new Dictionary<CustomEmotion, Image>();
        private Dictionary<CustomEmotion, Image> EmotionthumbImages
        {
            get
            {
                return _emotionthumbImages;
            }
            set
            {
                _emotionthumbImages = value;
            }
        }
        #endregion

        #region 构造
        /// <summary>
        /// Only prepares the paths and folders. The emotion list itself is loaded lazily, the first
        /// time OwnerEmotions is read.
        /// </summary>
        internal CustomEmotionManager(User owner)
        {
            _currentUser = owner;
            Init();
        }
        private void Init()
        {
            // The Sid-based folder keeps each user's emotions apart, and the Received folder and
            // map.dat are derived from it. This must run before any path method is used.
            _customEmotionSavePath = Path.Combine(Imps.Client.Resource.ImpsPathInfo.ApplicationDataDir, _currentUser.Sid.ToString() + "\\CustomEmotion");
            _customEmotionRecivedPath = Path.Combine(_customEmotionSavePath, "Received");
            _customEmotionConfigPath = Path.Combine(_customEmotionSavePath, "map.dat");

            // Both folders are created up front, so the later File.Copy, Save and FileStream
            // writes can assume the directories exist.
            if (!Directory.Exists(_customEmotionSavePath))
            {
                Directory.CreateDirectory(_customEmotionSavePath);
            }
            if (!Directory.Exists(_customEmotionRecivedPath))
            {
                Directory.CreateDirectory(_customEmotionRecivedPath);
            }
        }
        #endregion

        #region 快捷键需要唯一
        /// <summary>
        /// Normalizes a shortcut for use as a key: null and empty both map to string.Empty, and any
        /// other value is returned unchanged.
        /// </summary>
        internal static string GetShortCutDictionaryKey(string shortCut)
        {
            if (string.IsNullOrEmpty(shortCut))
            {
                return string.Empty;
            }
            return shortCut;
        }
        #endregion

        #region 添加表情到自己的大字典对象中
        /// <summary>
        /// Keys are the upper-cased id. Passing sort as false lets bulk loading insert many entries
        /// and sort once at the end. Any exception from Add or the sorts, such as a duplicate key,
        /// is only logged, so the caller cannot tell that the insert failed.
        /// </summary>
        private void AddOwnerEmotionToMemory(CustomEmotion emotion, bool sort)
        {
            try
            {
                OwnerEmotions.Add(emotion.Id.ToUpper(), emotion);
                if (sort)
                {
                    OwnerEmotions.Sort();
                    OwnerEmotions.SortShortCuts();
                }
            }
            catch (Exception ex)
            {
                Imps.Client.Utils.ClientLogger.WriteException(ex);
            }
        }
        #endregion

        #region 维持缩略图略表
        /// <summary>
        /// Caches the image only when the emotion is among the first ShowCountEveryPage entries of
        /// the list and is not cached yet. Otherwise nothing is stored, and the image stays with
        /// the caller.
        /// </summary>
        private void ManageThumbImages(CustomEmotion emotion, Image image)
        {
            for (Int32 i = 0; i < ShowCountEveryPage; i++)
            {
                if (OwnerEmotions.LstEmoitons[i]==emotion)
                {
                    if (!EmotionthumbImages.ContainsKey(emotion))
                    {
                        EmotionthumbImages.Add(emotion, image);
                    }
                    else
                    {
                        break;
                    }
                    return;
                }
            }
            
        }
        #endregion

        #region map.dat索引表情
        //记录自己表情和快捷键到本地
        private void CreateNewEmotionConfig()
        {
            // Overwrites map.dat with an empty root CustomEmotions element that carries version 1
            // and has no object children.
            using (XmlWriter doc = XmlWriter.Create(_customEmotionConfigPath))
            {
                doc.WriteStartElement("CustomEmotions");
                doc.WriteAttributeString("version", "1");
                doc.WriteEndElement();
            }
        }
        /// <summary>
        /// Always returns a loaded document. A missing file is created empty first. A file that
        /// fails to parse is logged and replaced by an empty one, which drops every stored entry.
        /// </summary>
        private XmlDocument LoadEmotionConfigXmlDocument()
        {
            XmlDocument doc = new XmlDocument();
            if (!File.Exists(_customEmotionConfigPath))
            {
                CreateNewEmotionConfig();
            }
            try
            {
                doc.Load(_customEmotionConfigPath);
            }
            catch (Exception ex)
            {
                Imps.Client.Utils.ClientLogger.WriteGeneral("自定义表情配置读取异常", ex.ToString());
                CreateNewEmotionConfig();
                doc.Load(_customEmotionConfigPath);
            }
            return doc;
        }
        /// <summary>
        /// Each config change is a full load, edit and save of map.dat, and no document is kept
        /// open between calls.
        /// </summary>
        private void SaveEmotionConfigXmlDocument(XmlDocument doc)
        {
            doc.Save(_customEmotionConfigPath);
        }
        /// <summary>
        /// Rebuilds the in-memory list from map.dat and prunes the file in the same pass. An entry
        /// is dropped when its image exists in neither the own nor the Received folder, or when its
        /// thumbnail is missing from the own folder. The pruned document is saved back at the end.
        /// </summary>
        private void LoadLocalCustomEmotions()
        {
            XmlDocument doc = LoadEmotionConfigXmlDocument();
            for (int i = 0; i < doc.DocumentElement.ChildNodes.Count; i++)
            {
                XmlNode node = doc.DocumentElement.ChildNodes[i];
                if (node is XmlElement && node.Name.Equals("object"))
                {
                    CustomEmotion emotion = CustomEmotion.FromXml(node.OuterXml);

                    string fce = Path.Combine(_customEmotionSavePath, string.Format("{0}.{1}", emotion.Id, "fce"));
                    string fceOthers = Path.Combine(_customEmotionRecivedPath, string.Format("{0}.{1}", emotion.Id, "fce"));
                    string thumb = Path.Combine(_customEmotionSavePath, string.Format("{0}.{1}", emotion.Id, "thumb"));
                    // Example: an entry whose .fce exists only under Received but whose .thumb is
                    // present stays. If the .thumb is gone, the entry is removed whatever the .fce
                    // state.
                    if (((!File.Exists(fce)) && (!File.Exists(fceOthers))) || !File.Exists(thumb))
                    {
                        //如果自己发的表情找不到则删除掉
                        doc.DocumentElement.RemoveChild(node);
                        // RemoveChild shifts the following siblings down by one. The index steps
                        // back so the node that moved into this position is not skipped.
                        i--;
                    }
                    else
                    {
                        // A stored shortcut that now overlaps a system emoticon by prefix is
                        // cleared on the object and in the XML, so the saved file matches memory.
                        if (ExistSameStartShortCutInSystemEmotions(emotion.ShortCut))
                        {
                            emotion.ShortCut = "";
                            if (node.Attributes["shortcut"] != null)
                            {
                                node.Attributes["shortcut"].Value = "";
                            }
                        }
                        if (emotion != null && !string.IsNullOrEmpty(emotion.Id.Trim()))
                        {
                            AddOwnerEmotionToMemory(emotion, false);
                        }
                    }
                }
            }
            SaveEmotionConfigXmlDocument(doc);
            // Sorting happens once here because the entries above were inserted with sorting
            // disabled.
            if (OwnerEmotions.Count > 0)
            {
                OwnerEmotions.Sort();
                OwnerEmotions.SortShortCuts();
            }
        }
        /// <summary>
        /// Appends a new object element with all six attributes. expiredate is written as an empty
        /// string when there is no expiry, otherwise in yyyy-MM-dd HH:mm:ss form.
        /// </summary>
        private void AddEmotionConfig(CustomEmotion emotion)
        {
            XmlDocument doc = LoadEmotionConfigXmlDocument();
            XmlNode objItemNode = doc.CreateElement("object");
            XmlAttribute attr = doc.CreateAttribute("shortcut");

            attr.Value = emotion.ShortCut;
            objItemNode.Attributes.Append(attr);

            attr = doc.CreateAttribute("name");
            attr.Value = emotion.Name;
            objItemNode.Attributes.Append(attr);

            attr = doc.CreateAttribute("animated");
            attr.Value = emotion.Animated ? "1" : "0";
            objItemNode.Attributes.Append(attr);

            attr = doc.CreateAttribute("id");
            attr.Value = emotion.Id;
            objItemNode.Attributes.Append(attr);

            attr = doc.CreateAttribute("clicks");
            attr.Value = emotion.Clicks.ToString();
            objItemNode.Attributes.Append(attr);

            attr = doc.CreateAttribute("expiredate");
            attr.Value = emotion.ExpireDate == null ? string.Empty : emotion.ExpireDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
            objItemNode.Attributes.Append(attr);

            doc.DocumentElement.AppendChild(objItemNode);
            SaveEmotionConfigXmlDocument(doc);
        }
        /// <summary>
        /// Updates every object element with this id, but only attributes that already exist are
        /// changed. expiredate is overwritten only when the emotion has a value, so clearing
        /// ExpireDate in memory leaves the stored date. The animated attribute is not touched here.
        /// </summary>
        private void UpdateEmotionConfig(CustomEmotion emotion)
        {
            XmlDocument doc = LoadEmotionConfigXmlDocument();
            XmlNodeList nodes = doc.SelectNodes(string.Format("//object[@id='{0}']", emotion.Id));
            foreach (XmlNode node in nodes)
            {
                if (node != null)
                {
                    if (node.Attributes["name"] != null)
                    {
                        node.Attributes["name"].Value = emotion.Name;
                    }
                    if (node.Attributes["clicks"] != null)
                    {
                        node.Attributes["clicks"].Value = emotion.Clicks.ToString();
                    }
                    if (node.Attributes["shortcut"] != null)
                    {
                        node.Attributes["shortcut"].Value = emotion.ShortCut;
                    }
                    if (emotion.ExpireDate.HasValue && (node.Attributes["expiredate"]) != null)
                    {
                        node.Attributes["expiredate"].Value = emotion.ExpireDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }
            }
            SaveEmotionConfigXmlDocument(doc);
        }
        /// <summary>
        /// Removes every object element whose id attribute matches, then saves. An id with no entry
        /// just rewrites the file unchanged.
        /// </summary>
        private void RemoveEmotionConfig(CustomEmotion emotion)
        {
            XmlDocument doc = LoadEmotionConfigXmlDocument();
            XmlNodeList nodes = doc.SelectNodes(string.Format("//object[@id='{0}']", emotion.Id));
            foreach (XmlNode node in nodes)
            {
                if(node!=null)
                {
                    doc.DocumentElement.RemoveChild(node);
                }
            }
            SaveEmotionConfigXmlDocument(doc);
        }
        #endregion

        #region 检查该文件id的表情是否已经存在
        /// <summary>
        /// Checks the own folder first, then Received, and returns true if either holds
        /// &lt;id&gt;.fce. The thumbnail is not considered.
        /// </summary>
        public bool ExistEmotionImage(string id)
        {
            string owneremotion = GetOwnerEmotionImagePath(id);
            string othersemotion = GetReceivedCustomEmotionImagePath(id);
            if (File.Exists(owneremotion))
            {
                return true;
            }
            else if (File.Exists(othersemotion))
            {   
                return true;
            }
            return false;
        }
        #endregion

        #region 初始化自己的表情到字典

        /// <summary>
        /// The field is assigned before LoadLocalCustomEmotions runs, so the
        /// AddOwnerEmotionToMemory calls made during loading reach this same instance instead of
        /// starting another load. The first access from any method, Dispose included, reads and
        /// rewrites map.dat.
        /// </summary>
        public CustomEmotionDictionary OwnerEmotions
        {
            get
            {
                if (_ownerEmotions == null)
                {
                    _ownerEmotions = new CustomEmotionDictionary();
                    LoadLocalCustomEmotions();
                }
                return _ownerEmotions;
            }
        }

        private CustomEmotionDictionary _ownerEmotions;//key=id,value=CustemEmotion对象

        #endregion

        #region 检查是否存在这样快捷键
        /// <summary>
        /// 检查快捷键与已存的快捷键是否有相互前缀重复的情况
        /// </summary>
        /// <param name="shortCut"></param>
        /// <returns></returns>
        public bool ExistSameStartShortCut(string shortCut)
        {
            // Passes an empty id, so none of the own emotions with a shortcut is excluded from the
            // comparison. AddOwnerEmotion uses this form for a new emotion.
            return ExistSameStartShortCut(shortCut, "");
        }

        /// <summary>
        /// 检查快捷键与系统表情快捷键有相互前缀重复的情况
        /// </summary>
        /// <param name="shortCut"></param>
        /// <returns></returns>
        public bool ExistSameStartShortCutInSystemEmotions(string shortCut)
        {
            if (string.IsNullOrEmpty(shortCut))
            {
                return false;
            }
            // Checks both directions against every system key. With a system key ":)", both ":)x"
            // and ":" conflict. A null or empty shortcut never conflicts.
            return Array.Exists<string>(ImpsEmoticons.Instance.SortedKeys, delegate(string s)
            {
                return shortCut.StartsWith(s) || s.StartsWith(shortCut);
            });
        }

        /// <summary>
        /// 检查快捷键与已存的快捷键是否有相互前缀重复的情况
        /// </summary>
        /// <param name="ceID">要设置的快捷键对对应的表情Id</param>
        /// <returns></returns>
        public bool ExistSameStartShortCut(string shortCut, string ceID)
        {
            if (string.IsNullOrEmpty(shortCut))
            {
                return false;
            }
            foreach (CustomEmotion emotion in OwnerEmotions.LstEmoitons)
            {
                string cur = emotion.ShortCut;
                // Own emotions with no shortcut are skipped, and so is the emotion being edited
                // (ceID), so an emotion does not conflict with its own current shortcut.
                if (cur == null || cur.Trim().Equals(string.Empty) || emotion.Id.Equals(ceID))
                {
                    continue;
                }
                // Mutual prefix test: an existing "ab" and a new "abc" conflict, as do "abc" and
                // "ab", while "abc" and "abd" do not.
                if (shortCut.StartsWith(cur) || cur.StartsWith(shortCut))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region 通过id获取表情图片
        /// <summary>
        /// Looks in the own folder, then in Received, and returns null if neither has the file. The
        /// image comes from Image.FromFile, so the caller owns it and the file stays locked until
        /// it is disposed. A load failure is logged and also yields null.
        /// </summary>
        public Image GetEmotionImageById(string id)
        {
            string fileFullName = string.Empty;
            string fileName = string.Format("{0}.{1}", id, "fce");
            if (fileName.Length>0)
            {
                fileFullName = Path.Combine(_customEmotionSavePath, fileName);
                if (!File.Exists(fileFullName))
                {
                    fileFullName = Path.Combine(_customEmotionRecivedPath, fileName);
                    if (!File.Exists(fileFullName))
                    {
                        return null;
                    }
                }
            }

            Image image = null;
            try
            {
                image = Image.FromFile(fileFullName);
            }
            catch (Exception ex)
            {
                Imps.Client.Utils.ClientLogger.WriteGeneral("读取自定义表情图片出错", ex.ToString());
            }

            return image;
        }
        #endregion

        #region 获取表情缩略图
        /// <summary>
        /// Only own emotions get thumbnails, and they are always read from the own folder. A cached
        /// image is returned as is. Otherwise the .thumb file is loaded and offered to the cache; a
        /// read failure is logged and returns null.
        /// </summary>
        public Image GetThumbnailEmotionImage(CustomEmotion emotion)
        {
            if (!OwnerEmotions.ContainsKey(emotion.Id))
            {
                return null;
            }
            if (EmotionthumbImages.ContainsKey(emotion))
            {
                return EmotionthumbImages[emotion];
            }
            string thumb = Path.Combine(_customEmotionSavePath, string.Format("{0}.{1}", emotion.Id, "thumb"));
            try
            {
                Image image = Image.FromFile(thumb);
                ManageThumbImages(emotion, image);
                return image;
            }
            catch (Exception ex)
            {
                Imps.Client.Utils.ClientLogger.WriteGeneral("读取自定义表情缩略图出错", ex.ToString());
                return null;
            }
        }
        #endregion

        #region 下载表情
        /// <summary>
        /// Merges requests per id. The first caller for an id creates the waiting list and queues a
        /// worker. Callers that arrive while that download is pending are only appended, and are
        /// notified when it finishes. ContextForBiz carries the emotion so the worker can recover
        /// it.
        /// </summary>
        public void AsyncDownLoadEmotionImage(CustomEmotion emotion, AsyncBizOperation op)
        {
            op.ContextForBiz = emotion;

            if (_downloadingEmotions == null)
            {
                _downloadingEmotions = new Dictionary<string, List<AsyncBizOperation>>();
            }
            if (_syncDownloadingObject == null)
            {
                _syncDownloadingObject = new object();
            }

            // The check-and-add runs under the lock so only one worker is queued per pending id.
            // The queue call itself happens after the lock is released.
            lock (_syncDownloadingObject)
            {
                if (_downloadingEmotions.ContainsKey(emotion.Id))
                {
                    _downloadingEmotions[emotion.Id].Add(op);
                    return;
                }
                else
                {
                    List<AsyncBizOperation> toFireEvents = new List<AsyncBizOperation>();
                    toFireEvents.Add(op);
                    _downloadingEmotions.Add(emotion.Id, toFireEvents);
                }
            }
            ThreadPool.QueueUserWorkItem(new WaitCallback(DownLoadCustomEmotionInThread), op);
        }
        /// <summary>
        /// Runs on a pool thread after a 500 ms pause. Errors rethrown inside the loop are not
        /// caught by the neighbouring catch blocks; they reach the outer catch, which logs them and
        /// reports failure to all waiting operations.
        /// </summary>
        private void DownLoadCustomEmotionInThread(object data)
        {
            Thread.Sleep(500);
            AsyncBizOperation op = data as AsyncBizOperation;
            CustomEmotion emotion = op.ContextForBiz as CustomEmotion;
            try
            {
                string uri = CurrentUser.Configuration.SystemSetting.SysConversationSetting.UriGetEmotion;
                if (string.IsNullOrEmpty(uri))
                {
                    Imps.Client.Utils.ClientLogger.WriteGeneral("自定义表情下载失败,下载地址为null");
                    FireEventAfterDownLoadEmotion(emotion.Id, false);
                    return;
                }

                // The id becomes a file name, so an id whose resolved path leaves the Received
                // folder is refused before any request is made.
                if (!IsPathInsideFolder(GetReceivedCustomEmotionImagePath(emotion.Id), _customEmotionRecivedPath))
                {
                    Imps.Client.Utils.ClientLogger.WriteGeneral("自定义表情下载失败,表情id无效: " + emotion.Id);
                    FireEventAfterDownLoadEmotion(emotion.Id, false);
                    return;
                }

                uri = string.Format("{0}?id={1}", uri, emotion.Id);

                // Counts retries for status 426 or 520. Trace: each failure raises the counter
                // from 0 up to 6 with a 3-second wait in between. The seventh failing attempt
                // finds it above 5 and gives up, so at most seven requests are made.
                int intCountError = 0;
                while (true)
                {
                    HttpWebRequest request = ConnectionFactory.CreateHttpWebRequest(uri, emotion, false, true) as HttpWebRequest;
                    request.Accept = "image/*";
                    try
                    {
                        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                        {
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                // If the file is already on disk, the body is not read. The worker
                                // waits 500 ms and then reports success as if it had written the
                                // file.
                                string certainplacefile = GetReceivedCustomEmotionImagePath(emotion.Id);
                                if (File.Exists(certainplacefile))
                                {
                                    System.Threading.Thread.Sleep(500);
                                }
                                else
                                {
                                    // Copies the response body in 10240-byte chunks. The explicit
                                    // Position places each chunk at the running total, so for
                                    // 25000 bytes the writes land at 0, 10240 and 20480.
                                    const int bufferSize = 10240;
                                    using (Stream resStream = response.GetResponseStream())
                                    {
                                        using (FileStream writeFile = new FileStream(certainplacefile, FileMode.Create))
                                        {
                                            byte[] buffer = new byte[bufferSize];
                                            int total = 0;
                                            int count;
                                            while ((count = resStream.Read(buffer, 0, buffer.Length)) > 0)
                                            {
                                                writeFile.Position = total;
                                                writeFile.Write(buffer, 0, count);
                                                total += count;
                                            }
                                        }
                                    }
                                }
                                FireEventAfterDownLoadEmotion(emotion.Id, true);
                            }
                            response.Close();
                        }
                        break;
                    }
                    catch (IOException ex)
                    {
                        // An I/O failure while writing counts as success if the target file exists
                        // anyway. Otherwise it is rethrown, and the outer catch reports failure.
                        string certainplacefile = GetReceivedCustomEmotionImagePath(emotion.Id);
                        if (File.Exists(certainplacefile))
                        {
                            FireEventAfterDownLoadEmotion(emotion.Id, true);
                        }
                        else
                        {
                            throw ex;
                        }
                        break;
                    }
                    catch (WebException ex)
                    {
                        // A WebException without an HTTP response is treated as 426, so
                        // connection-level failures are retried the same way as 426 and 520
                        // answers.
                        HttpWebResponse response = ex.Response as HttpWebResponse;
                        HttpStatusCode statusCode = response == null ? HttpStatusCode.UpgradeRequired : response.StatusCode;
                        if ((int)statusCode == 426 || (int)statusCode == 520)
                        {
                            if (intCountError > 5)
                            {
                                Imps.Client.Utils.ClientLogger.WriteGeneral(string.Format("自定义表情下载{0}此后失败!",intCountError), ex.ToString());
                                throw ex;
                            }
                            System.Threading.Thread.Sleep(1000 * 3);
                            intCountError++;
                            continue;
                        }
                        else
                        {
                            throw ex;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                Imps.Client.Utils.ClientLogger.WriteGeneral("自定义表情下载失败", ex.ToString());
                FireEventAfterDownLoadEmotion(emotion.Id, false);
            }
        }
        /// <summary>
        /// Guards _downloadingEmotions. Both fields are created on first use in
        /// AsyncDownLoadEmotionImage.
        /// </summary>
        private object _syncDownloadingObject;
        /// <summary>
        /// Maps an id to the operations waiting for its download. An entry exists only while a
        /// download for that id is pending.
        /// </summary>
        private Dictionary<string, List<AsyncBizOperation>> _downloadingEmotions;

        /// <summary>
        /// Resolves both paths to full form and adds one separator to the folder, so
        /// "...\Received2\x" is not taken as inside "...\Received". The comparison ignores case.
        /// </summary>
        private static bool IsPathInsideFolder(string path, string folder)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Notifies each waiting operation on the UI thread with success or an error. The entry is
        /// then removed in finally, so a later request starts a new download even if a notification
        /// throws. An id with no entry is ignored.
        /// </summary>
        private void FireEventAfterDownLoadEmotion(string id, bool success)
        {
            lock (_syncDownloadingObject)
            {
                if (_downloadingEmotions.ContainsKey(id))
                {
                    //通知
                    try
                    {
                        foreach (AsyncBizOperation op in _downloadingEmotions[id])
                        {
                            if (success)
                                op.FireSuccessedInUiThread(EventArgs.Empty);
                            else
                                op.FireImpsErrorInUiThread(new ImpsErrorEventArgs(string.Empty));
                        }
                    }
                    finally
                    {
                        _downloadingEmotions.Remove(id);
                    }
                }
            }
        }
        #endregion

        #region 上传表情
        #region 批量上传
        /// <summary>
        /// 处理不存在监测结果的Uri
        /// </summary>
        /// <param name="emotions"></param>
        public void AsyncUploadEmotionImages(List<CustomEmotion> emotions)
        {
            // Null or empty input queues nothing.
            if (emotions == null || emotions.Count == 0)
            {
                return;
            }

            //去重
            List<CustomEmotion> emotionsNoRepeat = new List<CustomEmotion>();
            // Walks from the end and skips repeats by equality. An emotion is kept only if it has
            // no expiry or its expiry is already past, so an emotion whose expiry is still ahead
            // is neither checked nor uploaded.
            for (int i = emotions.Count - 1; i >= 0; i--)
            {
                if (!emotionsNoRepeat.Contains(emotions[i]))
                {
                    if (emotions[i].ExpireDate != null)
                    {
                        if (emotions[i].ExpireDate.Value < DateTime.Now)
                        {
                            emotionsNoRepeat.Add(emotions[i]);
                        }
                    }
                    else
                    {
                        emotionsNoRepeat.Add(emotions[i]);
                    }
                }
            }
            // The filtered list is handed to one pool thread, which owns it and changes it.
            if (emotionsNoRepeat.Count > 0)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(UploadAfterCheckInThread), emotionsNoRepeat);
            }
        }
        /// <summary>
        /// 批量检测
        /// 如果不存在会执行单个上传
        /// 如果存在会更新本地ExpireDate
        /// </summary>
        /// <param name="data"></param>
        private void UploadAfterCheckInThread(object data)
        {
            // All ids go to the server in one request. Ids it reports with status-code 200 are
            // removed from the list; when their expires value in seconds parses, they also get a
            // new ExpireDate saved to map.dat. Whatever is left is uploaded one by one.
            List<CustomEmotion> emotions = data as List<CustomEmotion>;
            string uri = CurrentUser.Configuration.SystemSetting.SysConversationSetting.UriCheckEmotion;
            // With no check URI configured, nothing is uploaded at all, not even one by one.
            if (string.IsNullOrEmpty(uri))
            {
                Imps.Client.Utils.ClientLogger.WriteGeneral("自定义表情检测失败: uri null");
                return;
            }

            try
            {
                HttpWebRequest request = ConnectionFactory.CreateHttpWebRequest(uri, null, true, true) as HttpWebRequest;
                using (Stream sout = request.GetRequestStream())
                {
                    using (XmlTextWriter doc = new XmlTextWriter(sout, Encoding.UTF8))
                    {
                        // Request body shape: args, then files, then one file element carrying the
                        // id attribute per emotion.
                        doc.WriteStartDocument();
                        doc.WriteStartElement("args");
                        doc.WriteStartElement("files");

                        foreach (CustomEmotion emotion in emotions)
                        {
                            doc.WriteStartElement("file");
                            doc.WriteAttributeString("id", emotion.Id);
                            doc.WriteEndElement();
                        }

                        doc.WriteEndElement();
                        doc.WriteEndElement();
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (Stream s = response.GetResponseStream())
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        using (StreamReader reader = new StreamReader(s))
                        {
                            doc.LoadXml(reader.ReadToEnd());
                        }
                        // The per-file results are read from the children of the first child of
                        // the response's root element.
                        foreach (XmlNode xn in doc.DocumentElement.ChildNodes[0].ChildNodes)
                        {
                            if (xn.Attributes["status-code"] != null && xn.Attributes["status-code"].Value == "200")
                            {
                                // Loops from the end because matched items are removed from the
                                // list in place.
                                for (int i = emotions.Count - 1; i >= 0; i--)
                                {
                                    if (emotions[i].Id == xn.Attributes["id"].Value)
                                    {
                                        double expires;
                                        if (xn.Attributes["expires"] != null && double.TryParse(xn.Attributes["expires"].Value, out expires))
                                        {
                                            // Example: expires "86400" sets ExpireDate to one day
                                            // after now.
                                            emotions[i].ExpireDate = DateTime.Now.AddSeconds(expires);
                                            UpdateEmotionConfig(emotions[i]);
                                        }
                                        emotions.Remove(emotions[i]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Imps.Client.Utils.ClientLogger.WriteException(ex);
            }

            // Also reached after any exception in the check, in which case every emotion not yet
            // removed is uploaded.
            foreach (CustomEmotion item in emotions)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(UploadEmotionInThread), item);
            }
        }
        #endregion

        #region 单个上传
        /// <summary>
        /// Uploads one own image and records the expiry the server returns. The Image loaded by id
        /// only serves as a presence check and to pick the content type; the bytes sent are read
        /// from the own-folder path. Failures at any stage are logged and not reported to callers.
        /// </summary>
        private void UploadEmotionInThread(object context)
        {
            CustomEmotion emotion = context as CustomEmotion;
            try
            {
                string uri = CurrentUser.Configuration.SystemSetting.SysConversationSetting.UriSetEmotion;
                Image image = GetEmotionImageById(emotion.Id);
                if (string.IsNullOrEmpty(uri))
                {
                    Imps.Client.Utils.ClientLogger.WriteGeneral("自定义表情上传失败,uri = null");
                    return;
                }
                if (image == null)
                {
                    Imps.Client.Utils.ClientLogger.WriteGeneral("自定义表情上传失败,image = ull");
                    return;
                }
                HttpWebRequest request = null;
                try
                {
                    uri = string.Format("{0}?id={1}", uri, emotion.Id);
                    request = ConnectionFactory.CreateHttpWebRequest(uri, null, true, true) as HttpWebRequest;
                    ImageCodecInfo info = Imps.Utils.ImageHelper.GetImageCodecInfo(image.RawFormat);
                    // The content type is image/ plus the lower-cased codec description, so PNG
                    // gives image/png. With no codec found, it falls back to image/jpg.
                    request.ContentType = string.Format("image/{0}", info == null ? "jpg" : info.FormatDescription.ToLower());

                    using (Stream sout = request.GetRequestStream())
                    {
                        string imgPath = GetOwnerEmotionImagePath(emotion.Id);
                        using (FileStream fileStream = new FileStream(imgPath, FileMode.Open, FileAccess.Read))
                        {
                            // Sends the whole file as one buffer sized to its length.
                            byte[] data = new Byte[fileStream.Length];
                            fileStream.Read(data, 0, data.Length);
                            sout.Write(data, 0, data.Length);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Imps.Client.Utils.ClientLogger.WriteException(ex);
                }
                finally
                {
                    // The image is disposed before the response is read, which releases the file
                    // lock taken by GetEmotionImageById.
                    if (image != null)
                    {
                        image.Dispose();
                        image = null;
                    }
                }
                HttpWebResponse response = null;
                try
                {
                    using (response = (HttpWebResponse)request.GetResponse())
                    {
                        string result = string.Empty;
                        using (Stream resStream = response.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(resStream))
                            {
                                result = reader.ReadToEnd();
                            }
                        }
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.LoadXml(result);
                        // A missing status attribute on the root counts as success.
                        string status = "200";
                        if (doc.DocumentElement.Attributes["status"] != null)
                        {
                            status = doc.DocumentElement.Attributes["status"].Value;
                        }

                        if (status != "200")
                        {
                            Imps.Client.Utils.ClientLogger.WriteGeneral("上传自定义表情失败,status=" + status);
                        }
                        else
                        {
                            // On success, the first child of the root may carry expires in
                            // seconds. That value sets ExpireDate relative to now and is saved to
                            // map.dat.
                            XmlNode node = doc.DocumentElement.ChildNodes[0];
                            double expires;

                            if (node.Attributes["expires"] != null && double.TryParse(node.Attributes["expires"].Value, out expires))
                            {
                                emotion.ExpireDate = DateTime.Now.AddSeconds(expires);
                                UpdateEmotionConfig(emotion);
                            }
                        }
                        response.Close();
                    }
                }
                catch (Exception ex)
                {
                    Imps.Client.Utils.ClientLogger.WriteException("上传自定义表情失败", ex);
                }
            }
            catch (Exception ex)
            {
                Imps.Client.Utils.ClientLogger.WriteException(ex);
            }
        }
        #endregion
        #endregion

        #region 添加自定义表情
        /// <summary>
        /// 添加自定义表情
        /// </summary>
        /// <param name="shortcut">快捷键</param>
        /// <param name="name">名称</param>
        /// <param name="filepath">文件路径</param>
        /// <returns>返回添加操作的结果</returns>
        /// <remarks>会检测快捷键以及文件的合法性</remarks>
        public CustomEmotion AddOwnerEmotion(string shortcut, string name, string filepath, out CustomEmotionStatus status)
        {
            // Validation runs in a fixed order and stops at the first failure, which is reported
            // through status. The order is: count limit, exact system shortcut, exact own
            // shortcut, prefix overlap with system then own shortcuts, file existence, byte size,
            // image format, pixel size, and duplicate content. Files are copied and the map and
            // memory updated only after all checks pass.
            if (shortcut.Length > MaxShortCutLength)
            {
                shortcut = shortcut.Substring(0, MaxShortCutLength);
            }
            if (name.Length > MaxShortCutLength)
            {
                name = name.Substring(0, MaxShortCutLength);
            }
            if (OwnerEmotions.Count >= MaxCustomEmotionLimit)
            {
                status = CustomEmotionStatus.LimitExceeded;
                return null;
            }
            if (ImpsEmoticons.Instance.ContainsKey(shortcut))
            {
                status = CustomEmotionStatus.ShortCutExistSystemEmotion;
                return null;
            }
            if (OwnerEmotions.GetEmotionByShortCut(shortcut) != null)
            {
                status = CustomEmotionStatus.ShortCutExist;
                return null;
            }
            if (ExistSameStartShortCutInSystemEmotions(shortcut))
            {
                status = CustomEmotionStatus.ExistSameStartShortInSystemEmotions;
                return null;
            }
            if (ExistSameStartShortCut(shortcut))
            {
                status = CustomEmotionStatus.ExistSameStartShort;
                return null;
            }
            if (!File.Exists(filepath))
            {
                status = CustomEmotionStatus.FileNotFound;
                return null;
            }
            FileInfo finfo = new FileInfo(filepath);

            if (finfo.Length > MaxCustomEmotionLength)
            {
                status = CustomEmotionStatus.FileLengthError;
                return null;
            }


            //check image format
            Image image = null;
            try
            {
                // Loading the file proves it is an image and supplies the RawFormat and dimensions
                // checked below.
                image = Image.FromFile(filepath);
            }
            catch
            {
                if (image != null)
                {
                    image.Dispose();
                }
                status = CustomEmotionStatus.FileFormatError;
                return null;
            }

            ImageCodecInfo info = Imps.Utils.ImageHelper.GetImageCodecInfo(image.RawFormat);
            if (info == null || Array.IndexOf<string>(_imageAccpetFormt, info.FormatDescription) == -1)
            {
                status = CustomEmotionStatus.FileFormatError;
                if (image != null)
                {
                    image.Dispose();
                }
                return null;
            }

            // Either dimension over the limit rejects the image. With a limit of 120*96, a 100x100
            // image fails on its height.
            if (image.Size.Width > MaxCustomEmotionSize.Width || image.Size.Height > MaxCustomEmotionSize.Height)
            {
                status = CustomEmotionStatus.FileSizeError;
                if (image != null)
                {
                    image.Dispose();
                }
                return null;
            }

            //MD5
            string filemd5 = Imps.Client.Utils.Cryptography.MD5Helper.GetFileMD5(filepath);
            if (OwnerEmotions.ContainsKey(filemd5))
            {
                status = CustomEmotionStatus.FileExist;
                if (image != null)
                {
                    image.Dispose();
                }
                return null;
            }
            //copy file
            string iconFileFullPath = Path.Combine(_customEmotionSavePath, string.Format("{0}.{1}", filemd5, "fce"));
            string thumbFileFullPath = Path.Combine(_customEmotionSavePath, string.Format("{0}.{1}", filemd5, "thumb"));
            try
            {
                // Existing files are kept, so a leftover image or thumbnail with the same MD5 is
                // reused instead of being copied or generated again.
                if (!File.Exists(iconFileFullPath))
                {
                    File.Copy(filepath, iconFileFullPath);
                }
                //生成并保存缩略图
                if (!File.Exists(thumbFileFullPath))
                {
                    Image t = Imps.Utils.ImageHelper.GetSquareThumbnailImage(image, ThumbImageSize);
                    t.Save(thumbFileFullPath); //默认为png格式
                }

                CustomEmotion emotion = new CustomEmotion();
                emotion.Id = filemd5;
                emotion.ShortCut = shortcut;
                emotion.Name = name;
                // Animated means the image has more than one frame, as a multi-frame GIF does.
                emotion.Animated = Imps.Utils.ImageHelper.GetImageFrameCount(image) > 1;
                // The map entry is written before the in-memory insert, and the insert also
                // re-sorts the list.
                AddEmotionConfig(emotion);
                AddOwnerEmotionToMemory(emotion, true);
                status = CustomEmotionStatus.OK;
                return emotion;
            }
            catch (IOException)
            {
                status = CustomEmotionStatus.SaveError;
                return null;
            }
            catch (Exception)
            {
                status = CustomEmotionStatus.UnKonwError;
                return null;
            }
            finally
            {
                // The source image is disposed on every path that reaches here, success or
                // failure, which releases its file lock.
                if (image != null)
                {
                    image.Dispose();
                }
            }
        }
        #endregion

        #region 编辑自定义表情
        /// <summary>
        /// 修改自定义表情的快捷键和名称
        /// </summary>
        /// <returns>返回修改操作的结果</returns>
        public CustomEmotionStatus UpdateOwnerEmotion(CustomEmotion emotion, string shortCut, string name)
        {
            // Returns OK without writing anything when neither value changes.
            if (emotion.ShortCut == shortCut && emotion.Name == name)
            {
                return CustomEmotionStatus.OK;
            }
            if (emotion.ShortCut != shortCut)
            {
                // Conflict checks run only for a changed, non-empty shortcut; an empty one clears
                // the shortcut with no checks. An exact match on another emotion is checked first,
                // then system and prefix overlaps, and the prefix check excludes this emotion's
                // own id.
                if (!string.IsNullOrEmpty(shortCut))
                {
                    CustomEmotion e = OwnerEmotions.GetEmotionByShortCut(shortCut);
                    if (e != null && e.Id != emotion.Id)
                    {
                        return CustomEmotionStatus.ShortCutExist;
                    }
                    if (ImpsEmoticons.Instance.ContainsKey(shortCut))
                    {
                        return CustomEmotionStatus.ShortCutExistSystemEmotion;
                    }
                    if (ExistSameStartShortCutInSystemEmotions(shortCut))
                    {
                        return CustomEmotionStatus.ExistSameStartShortInSystemEmotions;
                    }
                    if (ExistSameStartShortCut(shortCut, emotion.Id))
                    {
                        return CustomEmotionStatus.ExistSameStartShort;
                    }
                }
                // Called while the emotion still carries its old shortcut, before the new value is
                // assigned. The list is then re-sorted.
                OwnerEmotions.UpdateEmotionsByShortCut(emotion, shortCut);
                emotion.ShortCut = shortCut;
                OwnerEmotions.Sort();
                OwnerEmotions.SortShortCuts();
            }
            if (emotion.Name != name)
            {
                emotion.Name = name;
            }
            // The name is not length-checked here, unlike in AddOwnerEmotion.
            UpdateEmotionConfig(emotion);
            return CustomEmotionStatus.OK;
        }

        #endregion

        #region 删除自定义表情
        /// <summary>
        /// 删除自定义表情
        /// </summary>
        public void DeleteOwnerEmotion(CustomEmotion emotion)
        {
            // Removes the emotion from memory first. The shortcut list is re-sorted only if the
            // removed emotion had a shortcut.
            OwnerEmotions.Remove(emotion.Id);
            if (!string.IsNullOrEmpty(emotion.ShortCut))
            {
                OwnerEmotions.SortShortCuts();
            }
            RemoveEmotionConfig(emotion);
            // Only the own folder's files are deleted, and a copy under Received stays. If an
            // image is still open elsewhere, the delete fails with IOException, which is logged,
            // while the map entry is already gone.
            string fce = Path.Combine(_customEmotionSavePath, string.Format("{0}.{1}", emotion.Id, "fce"));
            string thumb = Path.Combine(_customEmotionSavePath, string.Format("{0}.{1}", emotion.Id, "thumb"));
            try
            {
                if (File.Exists(fce))
                {
                    File.Delete(fce);
                }
                if (File.Exists(thumb))
                {
                    File.Delete(thumb);
                }
            }
            catch (IOException)
            {
                Imps.Client.Utils.ClientLogger.WriteGeneral("自定义表情图片删除失败,图片正在被使用!" + emotion.Id);
            }
            catch (Exception ex)
            {
                Imps.Client.Utils.ClientLogger.WriteException(ex);
            }
        }

        #endregion

        #region 添加使用点击次数
        public void AddClicks(CustomEmotion emotion)
        {
            // Increments the count, re-sorts both lists, and saves the new clicks value to
            // map.dat.
            emotion.Clicks += 1;
            OwnerEmotions.Sort();
            OwnerEmotions.SortShortCuts();
            UpdateEmotionConfig(emotion);
        }
        #endregion

        #region 释放资源
        public void Dispose()
        {
            // Reading OwnerEmotions here first loads the list from disk if it was never loaded.
            OwnerEmotions.Clear();
            // Disposes each cached thumbnail, so a caller still holding one from
            // GetThumbnailEmotionImage has a disposed image afterwards.
            foreach (Image image in _emotionthumbImages.Values)
            {
                image.Dispose();
            }
            _emotionthumbImages.Clear();
        }
        #endregion
    }
}
