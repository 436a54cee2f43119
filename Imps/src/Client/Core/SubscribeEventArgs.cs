/*
 * Carries a subscription result on top of HttpAppEventArgs as five settable values that handlers
 * read back unchanged.
 */
using System;
using Imps.Client.Base.Comm;

namespace Imps.Client.Core
{
    public class SubscribeEventArgs : HttpAppEventArgs
    {
        private bool _isFreshUser;
        private bool _isFreeUser;
        private string _freeEndMonth;
        private string _uri;
        private string _sid;

        /// <summary>
        /// Only the strings need setting here; the two bools already default to false, so a fresh
        /// instance reports neither a fresh nor a free user.
        /// </summary>
        public SubscribeEventArgs()
        {
            _freeEndMonth = string.Empty;
            _uri = string.Empty;
            _sid = string.Empty;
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

        public string FreeEndMonth
        {
            get { return _freeEndMonth; }
            set { _freeEndMonth = value; }
        }
        public string Uri
        {
            get { return _uri; }
            set { _uri = value; }
        }
        public string Sid
        {
            set { _sid = value; }
            get { return _sid; }
        }
    }
}
