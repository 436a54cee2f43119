/*
 * Abstract base for a contact's presence. Values are kept in a PropertyDictionary under string
 * keys, so every change goes through InnerSetPropertyValue. Two numbers are kept: _realValue is
 * the raw value from the server, and the "value" property is what is displayed. Setting RealValue
 * calls UpdateValue, which maps the raw number to a known presence and which subclasses override.
 * SMS online time is a TimeSpan countdown kept alive by a GlobalTimer tick. LoadXmlNode fills
 * everything from a presence XML node.
 */
using System;
using System.Collections.Generic;

using Imps.Base.Sipc;
using Imps.Client.Base;
using Imps.Client.Resource;
using Imps.Common;
using Imps.Utils;
using System.Xml;

namespace Imps.Client.Core
{
    /// <summary>
    /// 表示某一联系人的在线状态信息。
    /// </summary>
    /// <remarks>对象线程安全。</remarks>
    public abstract class Presence : PropertyDictionary
    {
        /// <summary>
        /// Rebuilt only when DeviceCaps is set to a non-empty string, and it holds lower-cased
        /// entries.
        /// </summary>
        private List<string> _deviceCapsList = new List<string>();
        /// <summary>
        /// Guards only the SmsStatus setter, so the timer tick and external sets do not interleave
        /// there.
        /// </summary>
        private object _syncObjSmsStatus = new object();

        /// <summary>
        /// 创建 <see cref="Presence"/> 的新实例。
        /// </summary>
        protected Presence(MainPresence presence, string moodPhrase)
        {
            // -1 marks that no raw value has arrived; subclasses test for it in UpdateValue.
            _realValue = -1;
            Value = (int)new ProposedData<int>((int)presence);
            SmsStatus = new ProposedData<TimeSpan>(TimeSpan.Zero);
        }

        /// <summary>
        /// 获取在线状态的详细值。
        /// </summary>
        public virtual MainPresence MainPresence
        {
            get { return (MainPresence)Value; }
        }

        public MainPresence LastPresence
        {
            // The value captured by the base Value setter just before it last wrote.
            get { return (MainPresence)_lastValue; }
        }

        internal virtual int RealValue
        {
            get { return _realValue; }
            set
            {
                _realValue = value;
                UpdateValue();
            }
        }

        /// <summary>
        /// 获取或设置在线状态的详细值。
        /// </summary>
        protected virtual int Value
        {
            get
            {
                return InnerGetPropertyValue<int>("value");
            }
            set
            {
                // The old value must be read before the write, or LastPresence would equal the new
                // value.
                _lastValue = Value;
                InnerSetPropertyValue("value", value);
            }
        }

        public string PresenceDesc 
        {
            get
            {
                return InnerGetPropertyValue<string>("desc");
            }
            internal set
            {
                InnerSetPropertyValue("desc", value);
            }
        }

        /// <summary>
        /// 获取或设置发生变化的设备类型。
        /// </summary>
        public string ClientType
        {
            get
            {
                return InnerGetPropertyValue<string>("device-type");
            }
            internal set
            {
                InnerSetPropertyValue("device-type", value);
            }
        }

        public string DeviceId
        {
            get
            {
                return InnerGetPropertyValue<string>("device-id");
            }
            internal set
            {
                InnerSetPropertyValue("device-id", value);
            }
        }

        public string DeviceCaps
        {
            get
            {
                return InnerGetPropertyValue<string>("device-caps");
            }
            internal set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    _deviceCapsList.Clear();
                    // Splits on both ';' and ','; for example "A;b,C" becomes a, b, c. A null or
                    // empty value leaves the previous list in place, although the property is
                    // still overwritten.
                    foreach (var item in value.Split(';',','))
                    {
                        _deviceCapsList.Add(item.ToLower());
                    }
                }
                InnerSetPropertyValue("device-caps", value);
            }
        }

        public List<string> DeviceCapsList
        {
            get
            {
                return _deviceCapsList;
            }
        }

        /// <summary>
        /// 10 * 60 = 600, passed as the interval argument to GlobalTimer.Register.
        /// </summary>
        private const int TIMESPAN = 10 * 60;
        /// <summary>
        /// Environment.TickCount at registration or at the last tick, in milliseconds; it is the
        /// baseline for the next subtraction.
        /// </summary>
        private int _smsTickCount;

        /// <summary>
        /// 获取或设置短信在线时长已流逝的时间，<see cref="System.TimeSpan.Zero"/> 为永久短信在线或未短信在线。
        /// </summary>
        public ProposedData<TimeSpan> SmsStatus
        {
            get
            {
                return InnerGetPropertyValue<ProposedData<TimeSpan>>("sms");
            }
            internal set
            {
                lock (_syncObjSmsStatus)
                {
                    // The old value is read first so the setter can detect a change from no time
                    // to positive time.
                    var oldValue = SmsStatus.OriginalValue;
                    var newValue = value.OriginalValue;
                    InnerSetPropertyValue("sms", value);
                    // Reads the stored displayed value directly. Only when it is 0 with no time
                    // left, or 1 with time left, is the displayed value recomputed.
                    int mainPresence = InnerGetPropertyValue<int>("value");
                    if ((mainPresence == 0 && newValue <= TimeSpan.Zero)
                        || (mainPresence == 1 && newValue > TimeSpan.Zero))
                    {
                        UpdateValue();
                    }

                    if (newValue <= TimeSpan.Zero)
                    {
                        // The countdown stops as soon as the remaining time is zero or negative.
                        GlobalTimer.Unregister(SetSmsOnline_Tick);
                    }
                    else
                    {
                        // A countdown starts only when the time goes from non-positive to positive
                        // and is under 30 days. Later sets while it is running, including the
                        // tick's own sets, neither restart it nor reset the baseline.
                        if (newValue.Days < 30 && oldValue <= TimeSpan.Zero)
                        {
                            _smsTickCount = Environment.TickCount;
                            GlobalTimer.Register(SetSmsOnline_Tick, TIMESPAN);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取或设置联系人正在听的歌曲的名称。
        /// </summary>
        public ProposedData<string> Listening
        {
            get
            {
                return InnerGetPropertyValue<ProposedData<string>>("listening");
            }
            internal set
            {
                InnerSetPropertyValue("listening", value);
            }
        }

        /// <summary>
        /// 获取或设置联系人正在参加的会议名称，<see langword="null"/> 为没有参加会议。
        /// </summary>
        public ProposedData<string> Meeting
        {
            get
            {
                return InnerGetPropertyValue<ProposedData<string>>("meeting");
            }
            internal set
            {
                InnerSetPropertyValue("meeting", value);
            }
        }

        /// <summary>
        /// 获取或设置手机终端设备的状态信息。
        /// </summary>
        public PhoneStatus PhoneStatus
        {
            get
            {
                return InnerGetPropertyValue<PhoneStatus>("mobile-device-status");
            }
            set
            {
                InnerSetPropertyValue("mobile-device-status", value);
            }
        }

        /// <summary>
        /// 获取或设置位置信息。
        /// </summary>
        public LocationPresence Location
        {
            get
            {
                return InnerGetPropertyValue<LocationPresence>("location");
            }
            internal set
            {
                InnerSetPropertyValue("location", value);
            }
        }

        /// <summary>
        /// 获取或设置设置用户主叫回铃音。
        /// </summary>
        public Crbt CrbtToMe
        {
            get
            {
                return InnerGetPropertyValue<Crbt>("crbt-to-me");
            }
            internal set
            {
                InnerSetPropertyValue("crbt-to-me", value);
            }
        }

        private DateTime _crbtUpdateTime;
        /// <summary>
        /// 获取或设置主叫回铃音信息更新时间
        /// </summary>
        public DateTime CrbtUpdateTime
        {
            get { return _crbtUpdateTime; }
            set { _crbtUpdateTime = value;}
        }

        #region 成员方法

        internal AmigoImage Icon
        {
            get
            {
                return ImpsPresenceIconsEx.Instance[MainPresence, ClientTypeHelper.String2ClientTypeCategory(this.ClientType)];
            }
        }

        /// <summary>
        /// 获取在线状态的短消息文本。
        /// </summary>
        /// <returns>在线状态的短消息文本。</returns>
        public string Text
        {
            get
            {
                var rtnString = this.PresenceDesc;
                // Without a custom description, the default text for the MainPresence is used.
                if(rtnString == null || rtnString.Length <= 0)
                    rtnString = MainPresenceHelper.MainPresence2Str(this.MainPresence);
                return rtnString;
            }
            internal set
            {
                this.PresenceDesc = value;
            }
        }

        public bool  IsCustomizedPresence
        {
            get
            {
                var rtnString = this.PresenceDesc;
                // True exactly when Text would return the custom description rather than the
                // default text.
                return rtnString != null && rtnString.Length > 0;
            }
        }
        /// <summary>
        /// 获取指示当前情况的状态是否是联系人在线状态。
        /// </summary>
        public bool IsOnline
        {
            get
            {
                // Any value from 100 to 999 inclusive counts as online; 99 and 1000 do not.
                return (int)MainPresence >= 100 && (int)MainPresence <= 999;
            }
        }

        /// <summary>
        /// 获取指示当前情况的状态是否是联系人忙碌。
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return MainPresence == MainPresence.Busy;
            }
        }

        /// <summary>
        /// 获取指示当前情况的状态是否是联系人离线。
        /// </summary>
        public bool IsOffline
        {
            get
            {
                return MainPresence == MainPresence.Offline;
            }
        }

        /// <summary>
        /// 获取指示当前情况的状态是否是短信在线。
        /// </summary>
        public bool IsSmsOnline
        {
            get
            {
                return MainPresence == MainPresence.SmsOnline;
            }
        }

        /// <summary>
        /// 获取指示当前情况的状态是否是联系人短信在线。
        /// </summary>
        public bool IsSmsOffline
        {
            get
            {
                // True whenever some SMS online time remains, independent of MainPresence.
                return SmsStatus.OriginalValue > TimeSpan.Zero;
            }
        }
        #endregion

        internal void SetSmsOnline_Tick(object sender, EventArgs e)
        {
            var ticks = Environment.TickCount;
            var oldValue = SmsStatus.OriginalValue;
            // The elapsed milliseconds since the last baseline are turned into TimeSpan ticks; for
            // example, 600000 ms elapsed subtracts 10 minutes. Int subtraction of two tick counts
            // still gives the right difference when TickCount wraps.
            var value = oldValue.Subtract(new TimeSpan((ticks - _smsTickCount) * TimeSpan.TicksPerMillisecond));
            // Going through the setter means that reaching zero or below unregisters the timer and
            // may recompute the displayed value.
            SmsStatus = new ProposedData<TimeSpan>(value);
            // The baseline moves forward so the next tick subtracts only its own interval.
            _smsTickCount = ticks;
        }

        internal virtual void LoadXmlNode(XmlNode presenceNode)
        {
            if (presenceNode == null)
                return;

            // All writes below run inside a Suspender on this object, which the using block ends
            // even if parsing throws.
            using (new Suspender(this))
            {
                XmlNode basicNode = presenceNode.SelectSingleNode("basic");
                if (basicNode != null)
                {
                    XmlAttribute valueAttr;
                    XmlAttribute attr;

                    valueAttr = basicNode.Attributes["value"];
                    if (valueAttr != null)
                    {
                        // Setting RealValue runs UpdateValue immediately; a non-numeric attribute
                        // makes Convert.ToInt32 throw.
                        RealValue = Convert.ToInt32(valueAttr.Value);
                    }

                    // When the value attribute arrives without desc, the description is reset to
                    // empty so an old custom text does not outlive a new status. With neither
                    // attribute present, the description is left unchanged.
                    attr = basicNode.Attributes["desc"];
                    if (attr != null)
                    {
                        PresenceDesc = attr.Value;
                    }
                    else if (valueAttr != null)
                    {
                        PresenceDesc = String.Empty;
                    }

                    attr = basicNode.Attributes["device-id"];
                    if (attr != null)
                    {
                        DeviceId = attr.Value;
                    }

                    attr = basicNode.Attributes["device-type"];
                    if (attr != null)
                    {
                        ClientType = attr.Value;
                    }

                    attr = basicNode.Attributes["device-caps"];
                    if (attr != null)
                    {
                        DeviceCaps = attr.Value;
                    }
                }

                XmlNodeList extNodes = presenceNode.SelectNodes("extended");
                foreach (XmlNode extNode in extNodes)
                {
                    string type = XmlHelper.ReadXmlAttributeString(extNode, "type");
                    // Inside this switch, continue and break both move on to the next extended
                    // node.
                    switch (type)
                    {
                        case "sms":
                            TimeSpan ts;
                            // An unparseable sms duration is ignored and the current SmsStatus is
                            // kept.
                            if (!TimeSpan.TryParse(extNode.InnerText, out ts))
                            {
                                continue;
                            }
                            SmsStatus = new ProposedData<TimeSpan>(ts);
                            continue;
                        case "mobile-device-status":
                            var node = extNode.SelectSingleNode("mobile-device-status");
                            if (node == null)
                            {
                                continue;
                            }
                            // A missing or unreadable value attribute gives PhoneStatus.Unknown.
                            PhoneStatus = XmlHelper.ReadXmlAttributeEnum<PhoneStatus>(node, "value", PhoneStatus.Unknown);
                            continue;
                        case "listening":
                            // The inner XML is stored unparsed as the listening text.
                            Listening = new ProposedData<string>(extNode.InnerXml);
                            break;
                        case "location":
                            LocationPresence loc = new LocationPresence();
                            loc.LoadXmlNode(extNode);
                            Location = loc;
                            break;
                        case "ring-back-tone":
                            LoadCrbtXmlNode(extNode);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Gives the same result as AdjustContactPresence for the same input.
        /// </summary>
        public static int GetServerPresence(int localPresence)
        {
            return AdjustContactPresence(localPresence);
        }

        /// <summary>
        /// Every MainPresence value except Unknown, sorted ascending and built once by the static
        /// constructor.
        /// </summary>
        protected static readonly int[] _knownValues;
        static Presence()
        {
            List<int> list = new List<int>((int[])Enum.GetValues(typeof(MainPresence)));
            list.Remove((int)MainPresence.Unknown);
            list.Sort();
            _knownValues = list.ToArray();
        }

        /// <summary>
        /// Rounds down to the largest known value not above the input, after turning negatives into
        /// 0. If the known values were 100 and 400, an input of 350 would give 100. An input below
        /// every known value is returned as the clamped input.
        /// </summary>
        protected static int GetValidPresence(int presenceValue)
        {
            int value = presenceValue > 0 ? presenceValue : 0;

            int knownValueCount = _knownValues.Length;
            while ((knownValueCount--) > 0)
            {
                if (_knownValues[knownValueCount] <= value)
                {
                    value = _knownValues[knownValueCount];
                    break;
                }
            }
            return value;
        }

        public static int AdjustContactPresence(int presenceValue)
        {
            int value = presenceValue > 0 ? presenceValue : 0;
            value = GetValidPresence(value);
            // SmsOnline and Invisible are both reported as Offline, so contacts never display
            // those two states through this mapping.
            if (value == (int)MainPresence.SmsOnline || 
                value == (int)MainPresence.Invisible)
            {
                value = (int)MainPresence.Offline;
            }

            return value;
        }

        private int _realValue;
        private int _lastValue;

        internal virtual void UpdateValue()
        {
            // Maps from the _realValue field, so subclasses that change RealValue's behaviour
            // still feed this mapping the stored raw number.
            Value = AdjustContactPresence(_realValue);
        }

        internal void LoadCrbtXmlNode(XmlNode crbtNode)
        {
            // Each "tone" child replaces CrbtToMe, so when there are several, the last one wins.
            foreach (XmlNode node in crbtNode.ChildNodes)
            {
                if (node.Name == "tone")
                {
                    var crbt = new CrbtToBuddy();
                    crbt.TryLoadXmlNode(node);
                    CrbtToMe = crbt;
                }
            }
        }

        internal override void Clear()
        {
            // Updates are suspended while several properties are reset together and resumed once
            // all are restored.
            SuspendUpdate();

            base.Clear();
            // The sentinel is restored and the value set to Invisible, matching a freshly
            // constructed object.
            _realValue = -1;
            Value = (int)MainPresence.Invisible;
            // A zero SMS time makes the SmsStatus setter unregister any running countdown timer.
            SmsStatus = new ProposedData<TimeSpan>(TimeSpan.Zero);
            ResumeUpdate();
        }
    }
}
