/*
 * Snapshots a user's mobile number, SID, main presence and priority, so the saved presence can
 * later be matched back to the same user.
 */
using System;
using Imps.Common;

namespace Imps.Client.Core
{
	internal class UserLastPresence
	{
		internal string _mobileNo;
		internal long _userSID;
		internal MainPresence _presence;
		internal readonly int _priority;
		
		public UserLastPresence(User currentUser) : this(currentUser, currentUser.Presence.MainPresence, 0)
		{
		}

		public UserLastPresence(User currentUser, MainPresence newPresence, int priority) 
		{
			_mobileNo = currentUser.MobileNo;
			_userSID = currentUser.Sid;
			_presence = newPresence;
			_priority = priority;
		}

		public bool IsForCurrentUser(User user) 
		{
			// Matches on an equal non-empty mobile number or an equal non-zero SID.
			return (string.Equals(user.MobileNo, _mobileNo) && !string.IsNullOrEmpty(user.MobileNo))
				|| (user.Sid == _userSID && _userSID != 0);
		}
	}
}
