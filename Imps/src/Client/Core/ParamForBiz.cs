/*
 * Plain holders for values handed between a request and its callback. RegisterData groups a mobile
 * number, a password and a verification code, and ParamForBiz carries a user plus nullable slots.
 */
using Imps.Common;

namespace Imps.Client.Core
{
    public struct RegisterData
    {
        private long _mobileNo;
        private string _password;
        private string _verCode;

        public long MobileNo
        {
            get { return _mobileNo; }
            set { _mobileNo = value; }
        }


        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }


        public string VerifyCode
        {
            get { return _verCode; }
            set { _verCode = value; }
        }
    }

    /// <summary>
    /// A context bag whose nullable slots stay null until set. For SetBuddyLists, User and Int1
    /// (the target group id) are set before sending and read back in the response handler.
    /// </summary>
    public class ParamForBiz
    {
        private User _user;
        private int? _int1;
        private IicUri _iicUri;
        private bool? _bool1;
        private bool? _bool2;

        public bool? Bool2
        {
            get { return _bool2; }
            set { _bool2 = value; }
        }


        public bool? Bool1
        {
            get { return _bool1; }
            set { _bool1 = value; }
        }


        public IicUri IicUri
        {
            get { return _iicUri; }
            set { _iicUri = value; }
        }


        public int? Int1
        {
            get { return _int1; }
            set { _int1 = value; }
        }


        public User User
        {
            get { return _user; }
            set { _user = value; }
        }
    }
}
