/*
 * Parses an address such as "sip:123456@domain;opt=1" or "tel:+852 61234567" once, in the
 * constructor, into scheme, id, domain, numeric sid or mobile number, options and a type. tryParse
 * splits off the ';' options and ParseOptionItem stores them. tryParseUriPart lower-cases and
 * classifies the address part, and any failure there leaves Type Unknown instead of throwing. The
 * static Create methods build such strings and parse them back. Equality, hashing and ordering use
 * the raw input, while EqualsSmartly compares sid or mobile number. All instances share one static
 * list of domains.
 */
using System;
using System.Collections.Generic;

namespace Imps.Common
{
    public class IicUri : IComparable
    {
        private      long                      _sid;
        private      IicUriType                _type;
        private      Dictionary<string,string> _options;
        private      string                    _raw    = string.Empty;
        private      string                    _scheme = string.Empty;
        private      string                    _value  = string.Empty;
        private      string                    _id     = string.Empty;
        private      string                    _domain = string.Empty;
        private      string                    _mobileNo=string.Empty;

        /// <summary>
        /// Every distinct domain parsed is appended here, and later parses reuse the stored string.
        /// The list is shared by all instances, never shrinks, and is read and written without a
        /// lock.
        /// </summary>
        static private List<string>    _knownDomain = new List<string>();

        /// <summary>
        /// Bounds of a region code in a tel address, e.g. the '+' and the space in "+852 61234567".
        /// </summary>
        const char RegionCodeStart = '+';
        const char RegionCodeEnd = ' ';


        const string PG = "PG";
        const string SG = "SG";
        const string TG = "TG";

        /// <summary>
        /// Tel numbers starting with this keep the prefix in MobileNo; other region codes are
        /// stripped.
        /// </summary>
        const string ChinaRegionCode = "+86";

        public const char DelimiterScheme  = ':';
        public const char DelimiterOptions = ';';
        public const char DelimiterDomain  = '@';

        public const string UriSchemeSip = "sip";
        public const string UriSchemeTel = "tel";

        public const string PrefixPool   = "p";

        public const string DomainGalrotro = "galrotro";
        public const string DomainLornelix = "lornelix";


        /// <summary>
        /// Does not throw for malformed text; Raw always keeps the input exactly as given.
        /// </summary>
        public IicUri(string uriString)
        {
            tryParse(uriString);
        }

        #region public method

        /// <summary>
        /// 判断是否有效
        /// </summary>
        public bool IsValid
        {
            // Relies on tryParseUriPart setting Unknown for every address part it cannot classify,
            // including any scheme other than sip or tel.
            get { return Type != IicUriType.Unknown; }
        }

        /// <summary>
        /// Scheme名
        /// 一般为“sip”或"tel"
        /// </summary>
        public string Scheme
        {
            get { return _scheme; }
        }

        /// <summary>
        /// 标准化的地址路径
        /// </summary>
        public string Value
        {
            get { return _value; }
        }


        /// <summary>
        /// Uri是否是联系人
        /// </summary>
        public bool IsContact
        {
            // IicUriType is treated as bit flags: true when Type shares the Contact bit.
            get { return (Type & IicUriType.Contact) != 0; }
        }
        #endregion


        public string Raw
        {
            // The input exactly as given, including options and original case; null if the
            // constructor got null.
            get { return _raw; }
        }

        /// <summary>
        /// 返回Uri中的Id名
        /// 一般为数字
        /// </summary>
        public string Id
        {
            // For group addresses the two-letter prefix is removed, so "sip:pg42@d" gives "42".
            get { return _id; }
        }

        /// <summary>
        /// 飞信号
        /// </summary>
        public long Sid
        {
            // Set only for sip contact addresses; it stays 0 for groups, tel addresses and failed
            // parses.
            get { return _sid; }
        }

        /// <summary>
        /// 手机号
        /// </summary>
        public string MobileNo
        {
            // Set only for tel addresses; see tryParseUriPart for how region codes are kept or
            // stripped.
            get { return _mobileNo; }
        }

        /// <summary>
        /// 域名
        /// </summary>
        public string Domain
        {
            get { return _domain; }
        }

        /// <summary>
        /// Uri类型
        /// </summary>
        public IicUriType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Uri带的所有选项
        /// </summary>
        public Dictionary<string,string> Options
        {
            // Created on first access and returned as a live dictionary. Keys keep their original
            // case, and an option without '=' maps to an empty string.
            get
            {
                if (_options == null)
                {
                    _options = new Dictionary<string, string>();
                }
                return _options;
            }
        }

        public bool IsGalrotroUri
        {
            get 
            { 
                return Type == IicUriType.GalrotroContactSip || 
                       Type == IicUriType.GalrotroContactTel; 
            }
        }

        /// <summary>
        /// Requires both the Contact flag and one of the two IMPS contact types.
        /// </summary>
        public bool IsImpsContactUri
        {
            get 
            {
                if (!IsContact)
                {
                    return false;
                }
                return Type == IicUriType.ImpsContactSip || 
                       Type == IicUriType.ImpsContactTel; 
            }
        }

        #region static method

        /// <summary>
        /// ImpsContactSip gives the decimal sid, e.g. "sip:123456@d" gives "123456". Types sharing
        /// a bit with Tel give MobileNo. Anything else falls back to the hex hash of Raw, which
        /// differs between processes on runtimes that randomize string hashing.
        /// </summary>
        public string ToUniqueString()
        {
            if (Type == IicUriType.ImpsContactSip)
            {
                return Sid.ToString();
            }
            else if(Belongs(IicUriType.Tel))
            {
                return MobileNo;
            }
            return GetHashCode().ToString("x");
        }

        static public string GenerateUniqueString(string uri)
        {
            IicUri sipUri = new IicUri(uri);
            return sipUri.ToUniqueString();
        }

        /// <summary>
        /// Returns 0 when Type shares no bit with Sip. Group addresses also give 0, because their
        /// Sid is never set.
        /// </summary>
        static public long GetSidFromUri(string uri)
        {
            IicUri sipUri = new IicUri(uri);
            if (!sipUri.Belongs(IicUriType.Sip))
            {
                return 0;
            }
            return sipUri.Sid;
        }

        /// <summary>
        /// Uses culture-sensitive string.Compare on Raw, while the Equals overloads compare
        /// ordinally.
        /// </summary>
        public int CompareTo(string uriStr)
        {
            return string.Compare(_raw, uriStr);
        }

        public bool Equals(string uriStr)
        {
            return string.Equals(_raw, uriStr);
        }

        public bool Equals(IicUri uri)
        {
            if (uri == null)
            {
                return false;
            }
            return string.Equals(_raw, uri._raw);
        }

        /// <summary>
        /// Both URIs must have the same Type. Sip contacts match on sid alone, so "sip:1@a" and
        /// "sip:1@b" are equal. Tel-flagged types match on MobileNo. Everything else compares Raw
        /// ignoring case, options included.
        /// </summary>
        public bool EqualsSmartly(IicUri uri)
        {
            if (uri == null || Type != uri.Type)
            {
                return false;
            }
            if (Type == IicUriType.ImpsContactSip)
            {
                if (Sid == uri.Sid)
                {
                    return true;
                }
                return false;
            }
            else if(Belongs(IicUriType.Tel))
            {
                if (MobileNo == uri.MobileNo)
                {
                    return true;
                }
                return false;
            }
            return string.Equals(Raw, uri.Raw, StringComparison.InvariantCultureIgnoreCase);
        }

        public override string ToString()
        {
            return _raw;
        }

        /// <summary>
        /// The text is appended right after "sip:PG", with no separator added.
        /// </summary>
        static public IicUri CreatePgUri(string pgUrl)
        {
            return new IicUri(UriSchemeSip + DelimiterScheme + PG + pgUrl);
        }

        /// <summary>
        /// "PG" is lower-cased during parsing and read as a personal group: CreatePgUri(42, "d")
        /// yields "sip:PG42@d", with Type PersonalGroup and Id "42".
        /// </summary>
        static public IicUri CreatePgUri(int groupId, string domain)
        {
            return new IicUri(UriSchemeSip + DelimiterScheme + PG + groupId.ToString() + DelimiterDomain + domain);
        }

        static public IicUri CreateTelUri(string telNo)
        {
            return new IicUri(UriSchemeTel+DelimiterScheme+telNo);
        }

        /// <summary>
        /// Puts the region code between '+' and a space: ("61234567", 852) gives "tel:+852
        /// 61234567", which parses to MobileNo "61234567". Region 86 keeps "+8661234567" instead.
        /// </summary>
        static public IicUri CreateTelUri(string telNo, int regionCode)
        {
            return new IicUri(UriSchemeTel + DelimiterScheme + RegionCodeStart + regionCode + RegionCodeEnd + telNo);
        }

        static public IicUri CreateTelUri(string telNo, string domain)
        {
            return new IicUri(UriSchemeTel + DelimiterScheme + telNo + DelimiterDomain + domain);
        }

        /// <summary>
        /// Without a domain the address is always classified ImpsContactSip, because the empty
        /// domain cannot contain galrotro.
        /// </summary>
        static public IicUri CreateSidUri(long sid)
        {
            return new IicUri(UriSchemeSip + DelimiterScheme + sid);
        }

        static public IicUri CreateSidUri(long sid, string domain)
        {
            return new IicUri(UriSchemeSip + DelimiterScheme + sid.ToString() + DelimiterDomain + domain);
        }

        #endregion

        #region internal method

        /// <summary>
        /// Accepts either an IicUri or a raw string, so uri.Equals("sip:1") can be true;
        /// GetHashCode hashes Raw to match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is IicUri)
            {
                return Equals((IicUri)obj);
            }
            if (obj is string)
            {
                return Equals((string)obj);
            }
            return false;
        }

        /// <summary>
        /// A null Raw, from a null input, hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return _raw != null ? _raw.GetHashCode() : 0;
        }

        /// <summary>
        /// Raw is stored before any check, so ToString and equality work even for invalid input.
        /// Empty ';' segments are dropped. Only the address part is lower-cased, so option names
        /// and values keep their case.
        /// </summary>
        private void tryParse(string uriString)
        {
            _raw = uriString;
            if (uriString == null || uriString.Length == 0)
            {
                return;
            }

            string[] parts = uriString.Split(new char[] { DelimiterOptions }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return;
            }

            tryParseUriPart(parts[0].ToLower());

            for (int i = 1; i < parts.Length; i++)
            {
                ParseOptionItem(parts[i]);
            }
        }

        /// <summary>
        /// Splits at the first '=' only, without trimming around it, so "a = b" gives key "a " and
        /// value " b".
        /// </summary>
        private void ParseOptionItem(string item)
        {
            item = item.Trim();
            int p = item.IndexOf('=');
            if (p < 0)
            {
                // A repeated option name keeps the last value given for it.
                Options[item] = string.Empty;
                return;
            }

            string name = item.Substring(0, p);

            string value = item.Substring(++p); 

            // Replaces the name with the constant's own string instance; the value is unchanged.
            if (name == PrefixPool)
            {
                name = PrefixPool;
            }

            Options[name] = value;
        }

        /// <summary>
        /// Type is reset to Unknown first and the whole body is guarded. Any exception below, such
        /// as Convert.ToInt64 on a non-numeric id or indexing an empty tel number, therefore ends
        /// with Unknown.
        /// </summary>
        private void tryParseUriPart(string uriString)
        {
            _type = IicUriType.Unknown;
            try
            {
                if (uriString.Length <= 0)
                {
                    return;
                }

                int p = uriString.IndexOf(DelimiterScheme);
                // Needs a scheme before ':' and something after it; "sip:" and ":123" stay
                // Unknown.
                if (p <= 0 || p == uriString.Length - 1)
                {
                    return;
                }

                _scheme = uriString.Substring(0, p);
                _value = uriString.Substring(++p);

                if (string.Equals(_scheme, UriSchemeSip))
                {
                    _scheme = UriSchemeSip;
                }

                // The domain is everything after the first '@'.
                p = _value.IndexOf(DelimiterDomain);
                if (p >= 0)
                {
                    _id = _value.Substring(0, p);
                    _domain = _value.Substring(++p);

                    // If an equal domain is already in the list, its stored instance replaces the
                    // new string.
                    int id = _knownDomain.IndexOf(_domain);
                    if (id >= 0)
                    {
                        _domain = _knownDomain[id];
                    }
                    else
                    {
                        _knownDomain.Add(_domain);
                    }
                }
                else
                {
                    _id = _value;
                }

                switch (_scheme)
                {
                    case UriSchemeSip:
                        {
                            // A sip id longer than two characters with 'g' second is a group. A
                            // first character of p, t or s selects personal group, temp group or
                            // chat room, and any other letter ends as Unknown. For example, "tg55"
                            // gives TempGroup with Id "55".
                            if (_id.Length > 2 && _id[1] == 'g')
                            {
                                switch (_id[0])
                                {
                                    case 'p':
                                        {
                                            _type = IicUriType.PersonalGroup;
                                            break;
                                        }
                                    case 't':
                                        {
                                            _type = IicUriType.TempGroup;
                                            break;
                                        }
                                    case 's':
                                        {
                                            _type = IicUriType.ChatRoom;
                                            break;
                                        }
                                    default:
                                        {
                                            _type = IicUriType.Unknown;
                                            return;
                                        }
                                }
                                _id = _id.Substring(2);
                                break;
                            }

                            // Substring match on the lower-cased domain, so any domain containing
                            // galrotro counts.
                            if (_domain.Contains(DomainGalrotro))
                            {
                                _type = IicUriType.GalrotroContactSip;
                            }
                            else
                            {
                                _type = IicUriType.ImpsContactSip;
                            }
                            
                            // Throws for a non-numeric id such as "abc" or "ab"; the catch then
                            // turns Type into Unknown, even though it was set just above.
                            _sid = Convert.ToInt64(_id);
                            break;
                        }
                    case UriSchemeTel:
                        {
                            string mobileOrRegion = _value;

                            _type = IicUriType.Tel;
                            // The domain is re-read from the tel value here; MobileNo comes only
                            // from the text before '@'.
                            p = _value.IndexOf(IicUri.DelimiterDomain);
                            if (p >= 0)
                            {
                                _domain = mobileOrRegion.Substring(p + 1);
                                mobileOrRegion = mobileOrRegion.Substring(0, p);                               
                            }

                            // Indexing throws for an empty number such as "tel:@d", which ends as
                            // Unknown. A number without '+' is taken as is and classified
                            // ImpsContactTel, whatever the domain.
                            if (mobileOrRegion[0] != RegionCodeStart)
                            {
                                _mobileNo = mobileOrRegion;
                                _type = IicUriType.ImpsContactTel;
                            }
                            else
                            {
                                // The position of the space is found before spaces are removed. It
                                // equals the length of the "+code" prefix, so it can index the
                                // space-free string directly.
                                int regionEnd = mobileOrRegion.IndexOf(RegionCodeEnd);
                                mobileOrRegion = mobileOrRegion.Replace(" ", string.Empty);
                                // A "+86" number keeps its prefix and stays plain Tel unless the
                                // domain is galrotro. Any other region drops its code up to
                                // RegionCodeEnd, e.g. "+852 61234567" gives "61234567"; without
                                // it, the first three characters go.
                                if (mobileOrRegion.StartsWith(ChinaRegionCode))
                                {
                                    _mobileNo = mobileOrRegion;
                                    if (_domain.Contains(DomainGalrotro))
                                    {
                                        _type = IicUriType.GalrotroContactTel;
                                    }
                                }
                                else
                                {
                                    _mobileNo = mobileOrRegion.Substring(regionEnd > 0 ? regionEnd : ChinaRegionCode.Length);
                                    _type = IicUriType.ImpsContactTel;
                                }
                            }
                            break;
                        }
                }
            }
            catch 
            {
                _type = IicUriType.Unknown;
            }
        }


        /// <summary>
        /// True when Type shares at least one flag bit with type.
        /// </summary>
        public bool Belongs(IicUriType type)
        {
            return (Type & type) != 0;
        }
        #endregion



        /// <summary>
        /// A null argument returns 1, placing null first. Another IicUri is ordered by
        /// culture-sensitive comparison of Raw, and any other object counts as equal.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }

            if (obj is IicUri)
            {
                return Raw.CompareTo(((IicUri)obj).Raw);
            }

            return 0;
        }
    }
}
