/*
 * Wraps a MessageObject so that each emotion field lives as a string attribute on it, and keeps
 * the object's Text equal to the shortcut. Clicks and ExpireDate are parsed from their attributes
 * on first read and cached in nullable fields, and their setters update both the cache and the
 * attribute. FromXml rebuilds an emotion from XML, and the ToXML methods serialize it back.
 * CompareTo puts the most-clicked emotions first, then orders by shortcut in reverse string order.
 */
using System;
using System.Collections.Generic;

namespace Imps.Client.Core.CustomEmotion
{
    public class CustomEmotion:IComparable<CustomEmotion>
    {
        /// <summary>
        /// Backing store for every field. It is never null after construction, because a null
        /// constructor argument is replaced by a new object.
        /// </summary>
        private MessageObject _msgObject;

        public CustomEmotion()
            : this(null)
        {
        }

        private int? _clicks=null;
        private DateTime? _expireDate=null;

        public CustomEmotion(MessageObject msgObject)
        {

            if (msgObject!=null)
            {
                _msgObject = msgObject;
            }
            else
            {
                _msgObject = new MessageObject();
            }
            // Type is forced on any object passed in, and Text is overwritten with the SHORTCUT
            // attribute. Text read from XML is therefore lost here unless the caller restores it,
            // as FromXml does.
            _msgObject.Type = MessageObjectType.CE;
            _msgObject.Text=ShortCut;
        }

        public string ShortCut
        {
            get { return _msgObject.GetAttributeString("SHORTCUT"); }
            set { _msgObject.SetAttributeString("SHORTCUT",value);
            _msgObject.Text = value;
            }
        }

        public string Name
        {
            get { return _msgObject.GetAttributeString("NAME");}
            set { _msgObject.SetAttributeString("NAME",value);}
        }

        public bool Animated
        {
            get {
                string animatedStr=_msgObject.GetAttributeString("ANIMATED");
                // A missing or empty attribute reads as false, and so does any value other than
                // exactly "1".
                if (string.IsNullOrEmpty(animatedStr))
                {
                    return false;
                }
                return animatedStr=="1";
            }
            set { _msgObject.SetAttributeString("ANIMATED",value?"1":"0");}
        }

        public string Id
        {
            get { return _msgObject.GetAttributeString("ID").ToUpper(); }//保存的XMLID必须都是大写
            set { _msgObject.SetAttributeString("ID",value.ToUpper()); }
        }

        public int Clicks
        {
            get
            {
                if (_clicks!=null)
                {
                    return (int) _clicks;
                }
                // The cache is set to 0 before parsing, so a missing or non-numeric CLICKS value
                // such as "abc" reads as 0 and is never parsed again. A value of "12" caches 12.
                _clicks=0;
                string clickStr=_msgObject.GetAttributeString("CLICKS");
                if (!string.IsNullOrEmpty(clickStr))
                {
                    int clickValue=0;
                    if (Int32.TryParse(clickStr,out clickValue))
                    {
                        _clicks = clickValue;
                    }
                }
                return (int)_clicks;
            }
            set 
            {
                _clicks = value;
                _msgObject.SetAttributeString("CLICKS", value.ToString()); 
            }
        }

        public DateTime? ExpireDate
        {
            get
            {
                if (_expireDate != null)
                {
                    return _expireDate.Value;
                }
                // Only a successful parse is cached. An empty attribute returns null, and an
                // unparsable one also returns null but leaves the cache empty, so it is parsed
                // again on the next read.
                string expireDateStr=_msgObject.GetAttributeString("EXPIREDATE");
                if (string.IsNullOrEmpty(expireDateStr))
                {
                    return null;
                }
                else
                {
                    try
                    {
                        DateTime expiredDate;
                        if (DateTime.TryParse(expireDateStr,out expiredDate))
                        {
                            _expireDate=expiredDate;
                        }
                    }
                    catch
                    {
                    }
                }
                return _expireDate;
            }
            set
            {
                _expireDate = value;
                if (value==null)
                {
                    _msgObject.SetAttributeString("EXPIREDATE",string.Empty);
                }
                else
                {
                    // Written as 24-hour yyyy-MM-dd HH:mm:ss text. A null value is stored as an
                    // empty string, so the getter returns null.
                    _msgObject.SetAttributeString("EXPIREDATE",value.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                }
                
            }
        }

        public static CustomEmotion FromXml(string xml)
        {
            MessageObject msgObject=MessageObject.FromXML(xml);
            // Text is read before construction because the constructor overwrites it with the
            // SHORTCUT attribute. Assigning it back through ShortCut also copies it into that
            // attribute, so XML whose Text is "/a" but which has no SHORTCUT ends with both set to
            // "/a".
            string shortCut = msgObject.Text;
            CustomEmotion ce = new CustomEmotion(msgObject);
            if (!string.IsNullOrEmpty(shortCut))
            {
                ce.ShortCut = shortCut;
            }
            return ce;
            
        }

        public string ToXML()
        {
            return _msgObject.ToXML();
        }

        /// <summary>
        /// 将表情数据转XML
        /// </summary>
        /// <param name="fields">需要转换的字段</param>
        /// <returns></returns>
        public string ToXML(List<string> fields, bool ignore) 
        {
            return _msgObject.ToXML(fields,false);
        }

        public string ToMessageXML()
        {
            // NAME and ID are passed as the field list to MessageObject.ToXML with false. How that
            // list filters the output is decided inside MessageObject.
            List<string> ignoreFields = new List<string>();
            ignoreFields.Add("NAME");
            ignoreFields.Add("ID");
            return ToXML(ignoreFields,false);
        }

        public override string ToString()
        {
            return this.ShortCut;
        }

        #region IComparable<CustomEmotion> 成员

        public int CompareTo(CustomEmotion other)
        {
            int order=0;
            // Example: 5 clicks against 3 gives order 2, returned as -2, so the 5-click emotion
            // sorts first. With equal clicks, "b" sorts before "a" because the string comparison
            // is negated too.
            if (other.Clicks == this.Clicks)
            {
                order=string.Compare(this.ShortCut, other.ShortCut);
            }
            else
            {
                order=this.Clicks - other.Clicks;
            }
            return -order;
        }

        #endregion
    }
}
