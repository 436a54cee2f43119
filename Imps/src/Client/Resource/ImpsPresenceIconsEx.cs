/*
 * Serves contact presence icons from one shared instance. A static table built at type
 * initialization maps a (main presence, client type) pair to an image, and the two-key indexer
 * looks a pair up, falling back to the SMS-online icon when the pair is absent. Icons for
 * relationship states such as blocked, waiting or rejected are separate properties, each loading
 * its image on first read and caching it in an instance field. All images come from embedded
 * resources under the PresenceIcons. prefix.
 */
#region
using System.Collections.Generic;
using Imps.Common;
using Imps.Utils;
#endregion

namespace Imps.Client.Resource
{
    ///<summary>
    ///表示实时状态图标资源类
    ///</summary>
    public class ImpsPresenceIconsEx
    {
        #region Static Readonly & Const Fields

        ///<summary>
        ///实时状态资源文件夹前缀
        ///</summary>
        protected const string _ourNamespace = "PresenceIcons.";

        #endregion

        #region Readonly Static Fields

        ///<summary>
        ///实时状态枚举
        ///</summary>
        private static Dictionary<CompositePresence, AmigoImage> _presenceIconsEx = new Dictionary<CompositePresence, AmigoImage>();

        ///<summary>
        ///应用程序唯一实例
        ///</summary>
        private static ImpsPresenceIconsEx _instance = new ImpsPresenceIconsEx();

        #endregion

        #region Fields

        ///<summary>
        ///黑名单图标
        ///</summary>
        private AmigoImage _blockIcon;

        ///<summary>
        ///聊友图标
        ///</summary>
        private AmigoImage _chatFriendIcon;

        ///<summary>
        ///飞信会员图标
        ///</summary>
        private AmigoImage _mobileBuddy;

        ///<summary>
        ///离线图标
        ///</summary>
        private AmigoImage _offline;

        ///<summary>
        ///在线图标
        ///</summary>
        private AmigoImage _onlineIcon;

        ///<summary>
        ///拒绝添加好友图标
        ///</summary>
        private AmigoImage _rejectBuddyIcon;

        ///<summary>
        ///拒绝添加飞信会员图标
        ///</summary>
        private AmigoImage _rejectMBuddyIcon;

        ///<summary>
        ///忙碌图标
        ///</summary>
        private AmigoImage _galrotroBusy;

        ///<summary>
        ///galrotro离线图标
        ///</summary>
        private AmigoImage _galrotroOffline;

        ///<summary>
        ///galrotro在线图标
        ///</summary>
        private AmigoImage _galrotroOnline;

        ///<summary>
        ///等待好友图标
        ///</summary>
        private AmigoImage _waitingBuddyIcon;

        ///<summary>
        ///等待飞信会员的图标
        ///</summary>
        private AmigoImage _waitingMBuddyIcon;

        #endregion

        #region Constructors & Destructors

        ///<summary>
        ///初始化<see cref="ImpsPresenceIconsEx" />类的新实例
        ///</summary>
        private ImpsPresenceIconsEx()
        {
            // Runs once, inside the static initializer that creates _instance; _presenceIconsEx is
            // declared above _instance, so it already exists when InitEx fills it, and an
            // exception here surfaces as a TypeInitializationException on first use of the class.
            InitEx();
        }

        #endregion

        #region Methods

        #region Public Methods

        ///<summary>
        ///获取指定实时状态的图标
        ///</summary>
        ///<param name="key">实时状态</param>
        ///<param name="value">指定实时状态的图标</param>
        public bool TryGetValue(CompositePresence key, out AmigoImage value)
        {
            // On a miss this returns false with value null; callers wanting a guaranteed image
            // should use the indexer instead.
            return _presenceIconsEx.TryGetValue(key, out value);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the table: Online maps for PC, SmartPhone and WAP; SmsOnline and Offline map for
        /// all four client types plus null; the busy-like and away-like presences map per PC,
        /// SmartPhone and WAP. Each image is created once and shared by every key of its group, and
        /// Dictionary.Add throws if two entries end up with the same key.
        /// </summary>
        private void InitEx()
        {
            //在线 PC
            AmigoImage img;
            img = new AmigoImage(ImpsResources.GetImage(_ourNamespace + @"pc.png"));
            // Online has no SMS or null entry, so (Online, SMS) and (Online, null) fall through to
            // the indexer's SMS-online fallback.
            _presenceIconsEx.Add(new CompositePresence(MainPresence.Online, ClientTypeCategory.PC), img);

            //在线 Smartphone
            img = new AmigoImage(ImpsResources.GetImage(_ourNamespace + @"smartphone.png"));
            _presenceIconsEx.Add(new CompositePresence(MainPresence.Online, ClientTypeCategory.SmartPhone), img);

            //在线 WAP
            img = new AmigoImage(ImpsResources.GetImage(_ourNamespace + @"wap.png"));
            _presenceIconsEx.Add(new CompositePresence(MainPresence.Online, ClientTypeCategory.WAP), img);


            //在线 SMS
            img = new AmigoImage(ImpsResources.GetImage(_ourNamespace + @"sms.png"));
            // This null-client-type entry is the indexer's fallback key; without it, every lookup
            // miss would throw KeyNotFoundException.
            _presenceIconsEx.Add(new CompositePresence(MainPresence.SmsOnline, null), img);
            _presenceIconsEx.Add(new CompositePresence(MainPresence.SmsOnline, ClientTypeCategory.PC), img);
            _presenceIconsEx.Add(new CompositePresence(MainPresence.SmsOnline, ClientTypeCategory.SmartPhone), img);
            _presenceIconsEx.Add(new CompositePresence(MainPresence.SmsOnline, ClientTypeCategory.SMS), img);
            _presenceIconsEx.Add(new CompositePresence(MainPresence.SmsOnline, ClientTypeCategory.WAP), img);

            //离线
            img = new AmigoImage(ImpsResources.GetImage(_ourNamespace + @"offline.png"));
            // Offline is registered for a null client type as well, so an offline contact whose
            // client type is unknown still gets the offline image rather than the fallback.
            _presenceIconsEx.Add(new CompositePresence(MainPresence.Offline, null), img);
            _presenceIconsEx.Add(new CompositePresence(MainPresence.Offline, ClientTypeCategory.PC), img);
            _presenceIconsEx.Add(new CompositePresence(MainPresence.Offline, ClientTypeCategory.SmartPhone), img);
            _presenceIconsEx.Add(new CompositePresence(MainPresence.Offline, ClientTypeCategory.SMS), img);
            _presenceIconsEx.Add(new CompositePresence(MainPresence.Offline, ClientTypeCategory.WAP), img);

            //忙碌

            //会议中 会晤中
            img = new AmigoImage(ImpsResources.GetImage(_ourNamespace + @"pc_busy.png"));
            // InTheMeeting, Busy, OnThePhone and DoNotDisturb share one busy image per client
            // type; a new busy-like presence needs its own three entries or it falls back to the
            // SMS icon.
            _presenceIconsEx.Add(new CompositePresence(MainPresence.InTheMeeting, ClientTypeCategory.PC), img);
            _presenceIconsEx.Add(new CompositePresence(MainPresence.Busy, ClientTypeCategory.PC), img);
            _presenceIconsEx.Add(new CompositePresence(MainPresence.OnThePhone, ClientTypeCategory.PC), img);
            _presenceIconsEx.Add(new CompositePresence(MainPresence.DoNotDisturb, ClientTypeCategory.PC), img);

            //会议中 会晤中
            img = new AmigoImage(ImpsResources.GetImage(_ourNamespace + @"smartphone_busy.png"));
            _presenceIconsEx.Add(new CompositePresence(MainPresence.InTheMeeting, ClientTypeCategory.SmartPhone), img);
            _presenceIconsEx.Add(new CompositePresence(MainPresence.Busy, ClientTypeCategory.SmartPhone), img);
            _presenceIconsEx.Add(new CompositePresence(MainPresence.OnThePhone, ClientTypeCategory.SmartPhone), img);
            _presenceIconsEx.Add(new CompositePresence(MainPresence.DoNotDisturb, ClientTypeCategory.SmartPhone), img);

            //会议中 会晤中
            img = new AmigoImage(ImpsResources.GetImage(_ourNamespace + @"wap_busy.png"));
            _presenceIconsEx.Add(new CompositePresence(MainPresence.InTheMeeting, ClientTypeCategory.WAP), img);
            _presenceIconsEx.Add(new CompositePresence(MainPresence.Busy, ClientTypeCategory.WAP), img);
            _presenceIconsEx.Add(new CompositePresence(MainPresence.OnThePhone, ClientTypeCategory.WAP), img);
            _presenceIconsEx.Add(new CompositePresence(MainPresence.DoNotDisturb, ClientTypeCategory.WAP), img);

            //离开
            //外出就餐 外出用膳
            img = new AmigoImage(ImpsResources.GetImage(_ourNamespace + @"pc_away.png"));
            // OutToLunch, BeRightBack and Away share one away image per client type, following the
            // same per-client pattern as the busy group.
            _presenceIconsEx.Add(new CompositePresence(MainPresence.OutToLunch, ClientTypeCategory.PC), img);
            _presenceIconsEx.Add(new CompositePresence(MainPresence.BeRightBack, ClientTypeCategory.PC), img);
            _presenceIconsEx.Add(new CompositePresence(MainPresence.Away, ClientTypeCategory.PC), img);

            //外出就餐 外出用膳
            img = new AmigoImage(ImpsResources.GetImage(_ourNamespace + @"smartphone_away.png"));
            _presenceIconsEx.Add(new CompositePresence(MainPresence.OutToLunch, ClientTypeCategory.SmartPhone), img);
            _presenceIconsEx.Add(new CompositePresence(MainPresence.BeRightBack, ClientTypeCategory.SmartPhone), img);
            _presenceIconsEx.Add(new CompositePresence(MainPresence.Away, ClientTypeCategory.SmartPhone), img);

            //外出就餐 外出用膳
            img = new AmigoImage(ImpsResources.GetImage(_ourNamespace + @"wap_away.png"));
            _presenceIconsEx.Add(new CompositePresence(MainPresence.OutToLunch, ClientTypeCategory.WAP), img);
            _presenceIconsEx.Add(new CompositePresence(MainPresence.BeRightBack, ClientTypeCategory.WAP), img);
            _presenceIconsEx.Add(new CompositePresence(MainPresence.Away, ClientTypeCategory.WAP), img);
        }

        #endregion

        #endregion

        #region Properties

        #region Instance Properties

        ///<summary>
        ///黑名单图标
        ///</summary>
        public AmigoImage BlockIcon
        {
            // Each relationship icon below is loaded on first read and cached in its field, so
            // later reads return the same AmigoImage; no lock guards the null check.
            get
            {
                if (_blockIcon == null)
                {
                    _blockIcon = new AmigoImage(ImpsResources.GetImage(_ourNamespace + @"block.png"));
                }
                return _blockIcon;
            }
        }

        ///<summary>
        ///聊友图标
        ///</summary>
        public AmigoImage ChatFriendIcon
        {
            get
            {
                if (_chatFriendIcon == null)
                {
                    _chatFriendIcon = new AmigoImage(ImpsResources.GetImage(_ourNamespace + @"chatfriend.png"));
                }
                return _chatFriendIcon;
            }
        }

        ///<summary>
        ///离线图标
        ///</summary>
        public AmigoImage Offline
        {
            get
            {
                if (_offline == null)
                {
                    // This builds its own AmigoImage from offline.png, a separate instance from
                    // the one stored in the table for Offline keys.
                    _offline = new AmigoImage(ImpsResources.GetImage(_ourNamespace + @"offline.png"));
                }
                return _offline;
            }
        }

        ///<summary>
        ///在线图标
        ///</summary>
        public AmigoImage OnlineIcon
        {
            get
            {
                if (null == _onlineIcon)
                {
                    // Uses the same pc.png as the (Online, PC) table entry, but wraps it in a
                    // separate AmigoImage instance.
                    _onlineIcon = new AmigoImage(ImpsResources.GetImage(_ourNamespace + @"pc.png"));
                }
                return _onlineIcon;
            }
        }

        ///<summary>
        ///拒绝添加好友图标
        ///</summary>
        public AmigoImage RejectBuddyIcon
        {
            get
            {
                if (_rejectBuddyIcon == null)
                {
                    _rejectBuddyIcon = new AmigoImage(ImpsResources.GetImage(_ourNamespace + @"rejectbuddy.png"));
                }
                return _rejectBuddyIcon;
            }
        }

        ///<summary>
        ///拒绝添加飞信会员图标
        ///</summary>
        public AmigoImage RejectMobileBuddyIcon
        {
            get
            {
                if (_rejectMBuddyIcon == null)
                {
                    _rejectMBuddyIcon = new AmigoImage(ImpsResources.GetImage(_ourNamespace + @"rejectmbuddy.png"));
                }
                return _rejectMBuddyIcon;
            }
        }

        ///<summary>
        ///galrotro忙碌图标
        ///</summary>
        public AmigoImage GalrotroBusy
        {
            get
            {
                if (_galrotroBusy == null)
                {
                    _galrotroBusy = new AmigoImage(ImpsResources.GetImage(_ourNamespace + @"galrotro_busy.png"));
                }
                return _galrotroBusy;
            }
        }

        ///<summary>
        ///galrotro离线图标
        ///</summary>
        public AmigoImage GalrotroOffline
        {
            get
            {
                if (_galrotroOffline == null)
                {
                    _galrotroOffline = new AmigoImage(ImpsResources.GetImage(_ourNamespace + @"galrotro_offline.png"));
                }
                return _galrotroOffline;
            }
        }

        ///<summary>
        ///galrotro在线图标
        ///</summary>
        public AmigoImage GalrotroOnline
        {
            get
            {
                if (_galrotroOnline == null)
                {
                    _galrotroOnline = new AmigoImage(ImpsResources.GetImage(_ourNamespace + @"galrotro_online.png"));
                }
                return _galrotroOnline;
            }
        }

        ///<summary>
        ///等待好友图标
        ///</summary>
        public AmigoImage WaitingBuddyIcon
        {
            get
            {
                if (_waitingBuddyIcon == null)
                {
                    _waitingBuddyIcon = new AmigoImage(ImpsResources.GetImage(_ourNamespace + @"waitingbuddy.png"));
                }
                return _waitingBuddyIcon;
            }
        }

        ///<summary>
        ///等待飞信会员图标
        ///</summary>
        public AmigoImage WaitingMobileBuddyIcon
        {
            get
            {
                if (_waitingMBuddyIcon == null)
                {
                    _waitingMBuddyIcon = new AmigoImage(ImpsResources.GetImage(_ourNamespace + @"waitingmbuddy.png"));
                }
                return _waitingMBuddyIcon;
            }
        }

        ///<summary>
        ///飞信会员图标
        ///</summary>
        public AmigoImage MobileBuddy
        {
            get
            {
                if (_mobileBuddy == null)
                {
                    _mobileBuddy = new AmigoImage(ImpsResources.GetImage(_ourNamespace + @"mobilebuddy.png"));
                }
                return _mobileBuddy;
            }
        }

        ///<summary>
        ///应用程序唯一实例
        ///</summary>
        public static ImpsPresenceIconsEx Instance
        {
            // Created by the static initializer, so the presence table is fully built before any
            // caller can reach it.
            get { return _instance; }
        }

        ///<summary>
        ///获取指定实时状态图标
        ///</summary>
        ///<param name="mainPresence">主状态</param>
        ///<param name="clientType">客户端类型</param>
        public AmigoImage this[MainPresence mainPresence, ClientTypeCategory? clientType]
        {
            get
            {
                AmigoImage value = null;
                // A fresh key is built for every lookup, so a hit depends on CompositePresence
                // equality matching two keys with the same presence and client type.
                TryGetValue(new CompositePresence(mainPresence, clientType), out value);
                if (null != value)
                {
                    return value;
                }

                // Example: (Online, SMS) is not in the table, so the lookup misses and the sms.png
                // image registered under (SmsOnline, null) is returned.
                return _presenceIconsEx[new CompositePresence(MainPresence.SmsOnline, null)];
            }
        }

        #endregion

        #endregion
    }
}
