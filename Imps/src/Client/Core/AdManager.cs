/*
 * Fetches advertisement bulletins over HTTP for a logged-on user and publishes the results through
 * events raised on the UI thread. AdInfo parses an ad element into text and image items.
 * UserItemBase gives user-owned components shortcuts to the owner's SIP request and response
 * factories. When the user logs on, AdManager registers a timer that fires once and queues a fetch
 * of all bulletin types. Each response's update-hours attribute then registers or unregisters a
 * per-type timer that later refetches only that type, and every tick does nothing unless the owner
 * is still logged on.
 */
using System.Collections.Generic;
using System.Xml;
using System.Net;
using System;
using Imps.Client.Utils;
using Imps.Utils;
using System.Threading;

using Imps.Client.Base;

namespace Imps.Client.Core
{
    /// <summary>
    /// 广告信息基类
    /// </summary>
    public abstract class AdItemBase
    {
        /// <summary>
        /// Fills the item from the single child node that AdInfo.LoadXmlNode selected for it.
        /// </summary>
        public abstract void LoadXmlNode(XmlNode node);
    }

    /// <summary>
    /// 文本类型广告
    /// </summary>
    public class TextAdItem : AdItemBase
    {
        private string _text;
        public string Text
        {
            get { return _text; }
            set { _text = value;}
        }
        public override void LoadXmlNode(XmlNode node)
        {
            // AdInfo passes only text nodes here, and a text node's Value is its text content.
            Text = node.Value;
        }
    }

    /// <summary>
    /// 图片类型广告
    /// </summary>
    public class LogoAdItem : AdItemBase
    {
        private string _src;
        private int _width;
        private int _height;
        
        public string Source
        {
            get { return _src; }
            set { _src = value;}
        }
        public int Width
        {
            get { return _width; }
            set { _width = value;}
        }
        public int Height
        {
            get { return _height; }
            set { _height = value;}
        }

        public override void LoadXmlNode(XmlNode node)
        {
            // Missing width or height attributes fall back to 0.
            this.Source = XmlHelper.ReadXmlAttributeString(node, "src");
            this.Width = XmlHelper.ReadXmlAttributeInt32(node, "width", 0);
            this.Height = XmlHelper.ReadXmlAttributeInt32(node, "height", 0);
        }
    }

    /// <summary>
    /// 广告
    /// </summary>
    public class AdInfo
    {
        private List<AdItemBase> _items;
        private string _title;
        private string _href;

        public bool IsValid
        {
            // An ad counts as valid only with a non-empty href and at least one parsed item.
            get { return !string.IsNullOrEmpty(_href) && _items.Count > 0; }
        }

        public List<AdItemBase> Items
        {
            get { return _items; }
            set { _items = value;}
        }
        public string Title
        {
            get { return _title; }
            set { _title = value;}
        }
        public string Href
        {
            get { return _href; }
            set { _href = value;}
        }

        public AdInfo()
        {
            _items = new List<AdItemBase>();
        }
        /// <summary>
        /// Clears the old items first, so each load replaces the previous content instead of
        /// appending to it.
        /// </summary>
        public void LoadXmlNode(XmlNode node)
        {
            _items.Clear();
            this._href = XmlHelper.ReadXmlAttributeString(node, "href");
            this._title = XmlHelper.ReadXmlAttributeString(node, "title");

            // Text nodes become TextAdItem and img elements become LogoAdItem; every other node is
            // skipped. For example, ad content of "Top up ", an img, then " now" yields three
            // items: Text, Logo, Text, in document order.
            foreach (XmlNode child in node.ChildNodes)
            {
                AdItemBase adItem = null;
                if(child.NodeType == XmlNodeType.Text)
                {
                    adItem = new TextAdItem();
                }
                else if (child.NodeType == XmlNodeType.Element && child.Name == "img")
                {
                    adItem = new LogoAdItem();
                }
                else
                {
                    continue;
                }

                adItem.LoadXmlNode(child);
                _items.Add(adItem);
            }
        }
    }

    /// <summary>
    /// Base class for components owned by one User. The constructor rejects a null owner, and the
    /// protected helpers forward SIP creation and sending to that owner.
    /// </summary>
    public abstract class UserItemBase
    {
        private User _owner;
        public User Owner
        {
            get { return _owner; }
        }
        public UserItemBase(User owner)
        {
            if (null == owner)
            {
                throw new ArgumentNullException("owner");
            }
            _owner = owner;
        }

        protected void SendSipMessage(SipMessageBase msg)
        {
            _owner.SendSipMessage(msg);
        }

        protected SipRequest CreateSipRequest(string method) {
            return Owner.CreateSipRequest(method);
        }
        protected SipRequestEx CreateSipRequestEx(string method ,AsyncBizOperation op) {
            return Owner.CreateSipRequestEx(method , op);
        }
        protected SipRequest CreateSipRequest(string method, long callId, int cSeq){
            return Owner.CreateSipRequest(method, callId, cSeq);
        }
        protected SipRequestEx CreateSipRequestEx(string method, long callId, int cSeq, AsyncBizOperation op)
        {
            return Owner.CreateSipRequestEx(method, callId, cSeq, op); 
        }

        protected SipResponse CreateSipResponse(SipRequest req)
        {
            return Owner.CreateSipResponse(req);
        }
        protected SipResponse CreateSipResponse(SipRequest req, int statusCode, string reasonPhrease)
        {
            return Owner.CreateSipResponse(req, statusCode, reasonPhrease);
        }
    }

    public class AdManager : UserItemBase
    {
        #region 广告标签常数
        private const string BT_StatusBar = "StatusBar";
        private const string BT_AdBar = "AdBar2008";
        private const string BT_NotifyWnd = "NotifyWnd";
        private const string BT_Logo = "Logo";
        #endregion

        /// <summary>
        /// Maps a bulletin type to its refresh tick handler. RequestBulletin indexes this map with
        /// the type it requested, so every type it is given must be one of the four keys added in
        /// the constructor.
        /// </summary>
        private Dictionary<string, EventHandler> _updateTickHandlers;

        #region 广告链接地址
        private string _urlAdBar;
        private string _urlAdNotify;
        #endregion

        public event EventHandler AdBarUrlChanged;
        public event EventHandler AdStatusBarChanged;
        public event EventHandler AdNotifyUrlChanged;

        /// <summary>
        /// 获取广告URL
        /// </summary>
        private string GetAdUrl
        {
            get
            {
                // Read from configuration on every request, so a changed server setting takes
                // effect on the next fetch.
                return Owner.Configuration.SystemSetting.ServerUriSetting.UriGetAD;
            }
        }
       
        /// <summary>
        /// 获取底栏URL
        /// </summary>
        public string AdBarUrl
        {
            get { return _urlAdBar; }
            set
            {
                // An unchanged value is ignored. When no one subscribes to AdBarUrlChanged, the
                // new value is not stored either, and the getter keeps returning the old one.
                if (_urlAdBar == value || null == AdBarUrlChanged)
                {
                    return;
                }
                _urlAdBar = value;
                // The setter runs on a thread-pool thread from InnerGetAdInfo, so the change event
                // is dispatched to the UI thread.
                FuncDispatcher.InvokeEventHandlerInUiThread(this, AdBarUrlChanged, EventArgs.Empty);
            }
        }

        /// <summary>
        /// One instance is created in the constructor and reloaded in place, so references handed
        /// out earlier see the new content.
        /// </summary>
        AdInfo _adStatusBar;
        /// <summary>
        /// 获取状态栏充值广告内容
        /// </summary>
        public AdInfo AdStatusBar
        {
            get { return _adStatusBar; }
        }
        
        /// <summary>
        /// 获取通知窗URL
        /// </summary>
        public string AdNotifyUrl
        {
            get { return _urlAdNotify; }
            set
            {
                // Same rule as AdBarUrl: the value is kept only when it changed and someone
                // subscribes to AdNotifyUrlChanged.
                if (_urlAdNotify == value || null == AdNotifyUrlChanged)
                {
                    return;
                }
                _urlAdNotify = value;
                FuncDispatcher.InvokeEventHandlerInUiThread(this,  AdNotifyUrlChanged, EventArgs.Empty);
            }
        }

        internal AdManager(User owner):base(owner)
        {
            _updateTickHandlers = new Dictionary<string, EventHandler>();
            _updateTickHandlers.Add(BT_AdBar, new EventHandler(AdBar_UpdateTick));
            _updateTickHandlers.Add(BT_StatusBar, new EventHandler(StatusBar_UpdateTick));
            _updateTickHandlers.Add(BT_NotifyWnd, new EventHandler(NotifyWnd_UpdateTick));
            _updateTickHandlers.Add(BT_Logo, new EventHandler(Logo_UpdateTick));

            _adStatusBar = new AdInfo();

            // Fetching is started only by logon, through this subscription.
            owner.RealtimeStatusChanged
                += new EventHandler<UserSatusChangedEventArgs>(owner_RealtimeStatusChanged);
        }

        void owner_RealtimeStatusChanged(object sender, UserSatusChangedEventArgs e)
        {
            if (e.NewStatus == UserAccountStatus.Logon)
            {
                // Registers the fetch-all tick at the lowest priority on every logon. That tick
                // unregisters itself when it fires, so it runs once per registration.
                GlobalTimer.Register(AdAll_UpdateTick, 1800, TimerHandlerPriority.Lowest);
            }
        }

        private void InnerGetAdInfo(object state)
        {
            try
            {
                // AdAll_UpdateTick queues no state, so state is null here and becomes the empty
                // string, which means fetch every type.
                string bulletinType = state as string == null ? string.Empty : (string)state;
                XmlNode node;

                // An empty type matches every branch; a specific type runs only its own branch.
                if (bulletinType.Length == 0 || bulletinType == BT_AdBar)
                {
                    node = RequestBulletin(BT_AdBar);
                    // A missing bulletin clears the URL to the empty string, which raises
                    // AdBarUrlChanged if the URL was set before.
                    AdBarUrl = (null == node) ? string.Empty : node.InnerText;
                }
                if (bulletinType.Length == 0 || bulletinType == BT_StatusBar)
                {
                    node = RequestBulletin(BT_StatusBar);
                    if (node != null)
                    {
                        // The status-bar content is the bulletin's "ad" child. It is loaded, and
                        // the event raised, only when that child exists.
                        node = node.SelectSingleNode("ad");
                        if (node != null)
                        {
                            _adStatusBar.LoadXmlNode(node);
                            FuncDispatcher.InvokeEventHandlerInUiThread(this, AdStatusBarChanged, EventArgs.Empty);
                        }
                    }
                }
                if (bulletinType.Length == 0 || bulletinType == BT_NotifyWnd)
                {
                    node = RequestBulletin(BT_NotifyWnd);
                    if (node != null)
                    {
                        // Unlike AdBarUrl, the notify URL is left unchanged when no bulletin comes
                        // back.
                        AdNotifyUrl = node.InnerText;
                    }
                }
            }
            catch (Exception ex)
            {
                // One try block covers all branches, so a failure in an earlier request skips the
                // remaining types in this call.
                ClientLogger.WriteBizOperation("获取广告信息", ex.ToString(), 20);
            }
        }
        /// <summary>
        /// The request URL is the configured base URL followed by "?BulletinType=" and the type,
        /// for example "?BulletinType=AdBar2008".
        /// </summary>
        private XmlNode RequestBulletin(string bulletinType)
        {
            string tx = GetAdUrl + "?BulletinType=" + bulletinType;
            ClientLogger.WriteBizOperation("获取广告信息", tx);
            HttpWebRequest req = ConnectionFactory.CreateHttpWebRequest(tx, Owner, false, true);

            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
            {
                // HttpWebResponse reports -1 when the server sends no Content-Length, so such
                // responses are treated as empty, just like a zero length.
                if (resp.ContentLength <= 0)
                {
                    ClientLogger.WriteBizOperation("广告信息为空");
                    return null;
                }
                XmlDocument doc = new XmlDocument();
                // StreamReader is asked to detect the encoding from a byte-order mark.
                using (System.IO.StreamReader reader1 = new System.IO.StreamReader(resp.GetResponseStream(), true))
                {
                    string content = reader1.ReadToEnd();
                    ClientLogger.WriteBizOperation("广告信息", content);                   
                    doc.LoadXml(content);
                }
                // Returns null when the document element has no bulletin child. In that case the
                // refresh timer for this type is left as it was.
                XmlNode bulletin = doc.DocumentElement.SelectSingleNode("bulletin");
                if (null != bulletin)
                {
                    int updateHours = XmlHelper.ReadXmlAttributeInt32(bulletin, "update-hours", 0);
                    // An unknown type throws KeyNotFoundException here, and the caller's catch
                    // block logs it.
                    EventHandler handler = _updateTickHandlers[bulletinType];
                    if (updateHours > 0)
                    {
                        // The interval is updateHours times 36000, so 2 hours gives 72000. Each
                        // response registers the handler again with the latest value.
                        GlobalTimer.Register(handler, updateHours * 36000);
                    }
                    else
                    {
                        // An update-hours value of 0, or a missing attribute, stops the periodic
                        // refresh for this type.
                        GlobalTimer.Unregister(handler); // 取消更新
                    }
                }
                resp.Close();

                return bulletin;
            }
        }

        /// <summary>
        /// Unregisters first, so the one-shot behaviour holds even when the user is no longer
        /// logged on and no fetch happens.
        /// </summary>
        private void AdAll_UpdateTick(object sender, EventArgs e)
        {
            GlobalTimer.Unregister(AdAll_UpdateTick);
            if (Owner.Status != UserAccountStatus.Logon)
            {
                return;
            }
            ThreadPool.QueueUserWorkItem(new WaitCallback(InnerGetAdInfo));
        }
        /// <summary>
        /// The per-type ticks stay registered and pass their own type, so only that bulletin is
        /// fetched again.
        /// </summary>
        private void AdBar_UpdateTick(object sender, EventArgs e)
        {
            if (Owner.Status != UserAccountStatus.Logon)
            {
                return;
            }
            ThreadPool.QueueUserWorkItem(
                new WaitCallback(InnerGetAdInfo),
                BT_AdBar);
        }
        private void StatusBar_UpdateTick(object sender, EventArgs e)
        {
            if (Owner.Status != UserAccountStatus.Logon)
            {
                return;
            }
            ThreadPool.QueueUserWorkItem(
                new WaitCallback(InnerGetAdInfo),
                BT_StatusBar);
        }
        private void NotifyWnd_UpdateTick(object sender, EventArgs e)
        {
            if (Owner.Status != UserAccountStatus.Logon)
            {
                return;
            }
            ThreadPool.QueueUserWorkItem(
                new WaitCallback(InnerGetAdInfo),
                BT_NotifyWnd);
        }
        private void Logo_UpdateTick(object sender, EventArgs e)
        {
            if (Owner.Status != UserAccountStatus.Logon)
            {
                return;
            }
            ThreadPool.QueueUserWorkItem(
                new WaitCallback(InnerGetAdInfo),
                BT_Logo);
        }
    }
}
