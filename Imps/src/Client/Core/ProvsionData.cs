/*
 * Gathers the state of a provisioning session in one mutable object: the endpoint set, the step
 * flags, the phone number, the picture and SMS codes, the password, the resulting user data and
 * the images. Callers fill and read the properties as each step completes. No property validates
 * its value or reacts to another, and IsModified changes only when someone sets it.
 * GetAttributeListString builds the fixed request text naming which personal profile attributes to
 * fetch.
 */
using System;
using System.Text;
using System.IO;
using Imps.Utils;
using System.Drawing;
using System.Xml;
using System.Xml.Serialization;


namespace Imps.Client.Core
{
    public class ProvsionData
    {
        /// <summary>
        /// Created eagerly, like _flag, so ProvsionUrl and Flag are non-null until a caller assigns
        /// null.
        /// </summary>
        private ProvsionUrl _ProvsionUrl = new ProvsionUrl();
        /// <summary>
        /// Starts at 1, not 0; nothing here bounds or checks the index.
        /// </summary>
        private int _ProvinceIndex = 1;
        private string _Agreement = string.Empty;
        private string _mobileNo = string.Empty;
        private string _picCertCode = string.Empty;
        private string _picCertSessionId = string.Empty;
        private string _smsValiCode = string.Empty;
        private string _password = string.Empty;
        private string _SsiCredential = string.Empty;
        private User _currentUser = null;
        /// <summary>
        /// The image fields start null, so readers of Portrait and ImgCertCode must handle null
        /// until an image is assigned.
        /// </summary>
        private Image _portrait = null;
        private string _uri = string.Empty;
        /// <summary>
        /// Kept as a string; nothing here parses it or checks it as a month.
        /// </summary>
        private string _freeEndMonth = string.Empty;
        private bool _isFreshUser = false;
        private bool _isFreeUser = false;
        /// <summary>
        /// The only field with a non-empty default, so AgreementName reads "Imps" until it is
        /// replaced.
        /// </summary>
        private string agreementName = "Imps";
        private ProvsionFlag _flag = new ProvsionFlag();
        private Boolean _isModified = false;
        private Image _imgCertCode = null;

        #region Contructor

        public ProvsionData()
        {

        }

        #endregion

        #region Properties
        public int ProvinceIndex
        {
            set { _ProvinceIndex = value; }
            get { return _ProvinceIndex; }
        }

        public bool IsFreshUser
        {
            get { return _isFreshUser; }
            set { _isFreshUser = value; }
        }

        public bool IsFreeUser
        {
            get { return _isFreeUser; }
            set { _isFreeUser = value; }
        }

        public string Uri
        {
            get { return _uri; }
            set { _uri = value; }
        }

        public string FreeEndMonth
        {
            get { return _freeEndMonth; }
            set { _freeEndMonth = value; }
        }

        public Image Portrait
        {
            get { return _portrait; }
            set { _portrait = value; }
        }

        public User CurrentUser
        {
            get { return _currentUser; }
            set { _currentUser = value; }
        }

        public string AgreementName
        {
            get { return agreementName; }
            set { agreementName = value; }
        }
        public string Agreement
        {
            get { return _Agreement; }
            set { _Agreement = value; }
        }
        public string PicCertSessionId
        {
            get { return _picCertSessionId; }
            set { _picCertSessionId = value; }
        }
        public string MobileNo
        {
            set { _mobileNo = value; }
            get { return _mobileNo; }
        }
        public string CertPicCode
        {
            get { return _picCertCode; }
            set { _picCertCode = value; }
        }
        public string SmsValiCode
        {
            set { _smsValiCode = value; }
            get { return _smsValiCode; }
        }
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        public Image ImgCertCode
        {
            get { return _imgCertCode; }
            set { _imgCertCode = value; }
        }

        public ProvsionUrl ProvsionUrl
        {
            get { return _ProvsionUrl; }
            set { _ProvsionUrl = value; }
        }

        public ProvsionFlag Flag
        {
            get { return _flag; }
            set { _flag = value; }
        }
        public bool IsModified
        {
            get { return _isModified; }
            set { _isModified = value; }
        }

        #endregion

        #region Public Funtions
        /// <summary>
        /// Builds the profile-attribute request text by letting XmlHelper drive an XmlWriter over a
        /// StringWriter; the delegate adds one personal element, and the context argument is null.
        /// </summary>
        public string GetAttributeListString()
        {
            using (StringWriter sw = new StringWriter())
            {
                XmlHelper.CreateXmlWriterForSipRequest(sw, null, delegate(XmlWriter writer, object context)
                {
                    //Start personal element
                    writer.WriteStartElement("personal");
                    // Joins 25 attribute names with semicolons; the last name is appended without
                    // one, so the value has no trailing separator, as in
                    // "nickname;gender;...;company-website".
                    StringBuilder sb = new StringBuilder();
                    sb.Append("nickname"); sb.Append(";");
                    sb.Append("gender"); sb.Append(";");
                    sb.Append("impresa"); sb.Append(";");
                    sb.Append("portrait-crc"); sb.Append(";");
                    sb.Append("name"); sb.Append(";");
                    sb.Append("birth-date"); sb.Append(";");
                    sb.Append("birthday-valid"); sb.Append(";");
                    sb.Append("nation"); sb.Append(";");
                    sb.Append("province"); sb.Append(";");
                    sb.Append("city"); sb.Append(";");
                    sb.Append("profile"); sb.Append(";");
                    sb.Append("lunar-animal"); sb.Append(";");
                    sb.Append("horoscope"); sb.Append(";");
                    sb.Append("blood-type"); sb.Append(";");
                    sb.Append("occupation"); sb.Append(";");
                    sb.Append("job-title"); sb.Append(";");
                    sb.Append("home-phone"); sb.Append(";");
                    sb.Append("work-phone"); sb.Append(";");
                    sb.Append("other-phone"); sb.Append(";");
                    sb.Append("personal-email"); sb.Append(";");
                    sb.Append("work-email"); sb.Append(";");
                    sb.Append("other-email"); sb.Append(";");
                    sb.Append("primary-email"); sb.Append(";");
                    sb.Append("company"); sb.Append(";");
                    sb.Append("company-website");
                    // The whole list becomes a single attributes attribute on personal, and the
                    // element is closed right after, so nothing else lands inside it.
                    writer.WriteAttributeString("attributes", sb.ToString());
                    writer.WriteEndElement();
                });
                // Read after the helper returns, so the result is everything written to sw,
                // including anything the helper writes around the personal element.
                return sw.ToString();
            }
        }

        #endregion
    }
}
