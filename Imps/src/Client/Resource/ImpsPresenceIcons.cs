/*
 * Builds read-only tables that map presence states to icon images, once per process, and serves
 * them through a single shared instance. The static constructor loads each image through
 * ImpsResources.GetImage with the "PresenceIcons." prefix and fills two static dictionaries. One
 * is keyed by CompositePresence, which pairs a main presence with a client type category or null.
 * The other is keyed by MainPresence alone. The IDictionary members read only from the composite
 * table, so Count, Keys, Values and enumeration never include the MainPresence-only entries. A few
 * extra images (block, mobile buddy, offline, online) are loaded on the first read of their
 * properties and kept on the single instance.
 */
#define TRACE
#define DEBUG
using System;
using System.Drawing;
using System.Collections.Generic;

namespace Imps.Client.Resource
{
    /// <summary>
    /// Container object to hold Presence Icon images
    /// </summary>
    public class ImpsPresenceIcons
        : IDictionary<CompositePresence, Image>
    {
		/// <summary>
		/// Prefix joined to every file name passed to ImpsResources.GetImage in this class, so
		/// "pc.png" becomes "PresenceIcons.pc.png".
		/// </summary>
		protected const string _ourNamespace = "PresenceIcons.";

        /// <summary>
        /// Singleton instance of our class
        /// </summary>
        private static ImpsPresenceIcons _impsPresence = new ImpsPresenceIcons();

        /// <summary>
        /// Dictionary of Presence types and Images
        /// </summary>
        private static Dictionary<CompositePresence, Image> _presenceIcons =
            new Dictionary<CompositePresence, Image>();

        /// <summary>
        /// Second table keyed by MainPresence alone, so a lookup needs no client category. It is
        /// reachable only through the static UserPresenceIcons property, not through the
        /// IDictionary members.
        /// </summary>
        private static Dictionary<Imps.Common.MainPresence, Image> _userPresenceIcons =
            new Dictionary<Imps.Common.MainPresence, Image>();

		/// <summary>
		/// Static constructor to load the attribute dictionary with known presence attributes
		/// </summary>
		static ImpsPresenceIcons()
        {
			// Reused as a scratch reference: each GetImage result is added under every key that
			// shares it, so several keys point at the same Image object.
			Image image;

            #region Table mapping IMPS XML to Presence Icon

            #region user_presenceIcons

            // Dictionary.Add throws on a key that is already present, so each MainPresence and
            // each CompositePresence may be added only once in the whole constructor. An exception
            // here would make every later use of this type fail with a
            // TypeInitializationException.
            image = ImpsResources.GetImage(_ourNamespace + "user_online.png");
            _userPresenceIcons.Add(Imps.Common.MainPresence.Online, image);

            image = ImpsResources.GetImage(_ourNamespace + "user_away.png");
            _userPresenceIcons.Add(Imps.Common.MainPresence.Away, image);

            // OutToLunch and BeRightBack reuse the away image still held in image, so these two
            // lines must stay before image is reassigned.
            _userPresenceIcons.Add(Imps.Common.MainPresence.OutToLunch, image);
            _userPresenceIcons.Add(Imps.Common.MainPresence.BeRightBack, image);

            // Busy, DoNotDisturb, OnThePhone and InTheMeeting share this one image.
            image = ImpsResources.GetImage(_ourNamespace + "user_busy.png");
            _userPresenceIcons.Add(Imps.Common.MainPresence.Busy, image);
            _userPresenceIcons.Add(Imps.Common.MainPresence.DoNotDisturb, image);
            _userPresenceIcons.Add(Imps.Common.MainPresence.OnThePhone, image);
            _userPresenceIcons.Add(Imps.Common.MainPresence.InTheMeeting, image);

            // Invisible, Offline, SmsOnline and Unknown all get this image. OfflineLogin is added
            // further down, in the OFFLINE region, with offline.png instead.
            image = ImpsResources.GetImage(_ourNamespace + "user_invisible.png");
            _userPresenceIcons.Add(Imps.Common.MainPresence.Invisible, image);
            _userPresenceIcons.Add(Imps.Common.MainPresence.Offline, image);
            _userPresenceIcons.Add(Imps.Common.MainPresence.SmsOnline, image);
            _userPresenceIcons.Add(Imps.Common.MainPresence.Unknown, image);

            #endregion

            #region ONLINE

            // Online entries exist only for PC, SmartPhone and WAP, with no null or SMS key. For
            // those pairs the indexer throws KeyNotFoundException and TryGetValue returns false.
            Image onlineimage = ImpsResources.GetImage(_ourNamespace + "pc.png");

            _presenceIcons.Add(
                new CompositePresence(Imps.Common.MainPresence.Online, Imps.Common.ClientTypeCategory.PC), onlineimage);

            image = ImpsResources.GetImage(_ourNamespace + "smartphone.png");
            _presenceIcons.Add(
                new CompositePresence(Imps.Common.MainPresence.Online, Imps.Common.ClientTypeCategory.SmartPhone), image);
            
            //加入wap的状态模拟在线
            image = ImpsResources.GetImage(_ourNamespace + "wap.png");
            _presenceIcons.Add(
               new CompositePresence(Imps.Common.MainPresence.Online, Imps.Common.ClientTypeCategory.WAP), image);

            #endregion

            #region SMSONLINE

            // SmsOnline is mapped for a null category and for all four categories used in this
            // file, so any of them finds the sms image.
            Image smsimage = ImpsResources.GetImage(_ourNamespace + "sms.png");
            _presenceIcons.Add(
                new CompositePresence(Imps.Common.MainPresence.SmsOnline, null), smsimage);
            _presenceIcons.Add(
                new CompositePresence(Imps.Common.MainPresence.SmsOnline, Imps.Common.ClientTypeCategory.PC), smsimage);
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.SmsOnline, Imps.Common.ClientTypeCategory.SmartPhone), smsimage);
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.SmsOnline, Imps.Common.ClientTypeCategory.SMS), smsimage);
            _presenceIcons.Add(
                new CompositePresence(Imps.Common.MainPresence.SmsOnline, Imps.Common.ClientTypeCategory.WAP), smsimage);

            #endregion

            #region OFFLINE

            // offlineimage fills both tables and is reused for OfflineLogin below; the Offline
            // property requests offline.png again through its own GetImage call.
            Image offlineimage = ImpsResources.GetImage(_ourNamespace + "offline.png");
            _userPresenceIcons.Add(Imps.Common.MainPresence.OfflineLogin, offlineimage);
            _presenceIcons.Add(
                new CompositePresence(Imps.Common.MainPresence.Offline, null), offlineimage);
            _presenceIcons.Add(
                new CompositePresence(Imps.Common.MainPresence.Offline, Imps.Common.ClientTypeCategory.PC), offlineimage);
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.Offline, Imps.Common.ClientTypeCategory.SmartPhone), offlineimage);
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.Offline, Imps.Common.ClientTypeCategory.SMS), offlineimage);
            _presenceIcons.Add(
                new CompositePresence(Imps.Common.MainPresence.Offline, Imps.Common.ClientTypeCategory.WAP), offlineimage);

            #endregion

            #region BUSY

            // Busy-type states get one image per category (PC, SmartPhone, WAP). Unlike Offline
            // and SmsOnline they have no null or SMS key, so lookups for those pairs need
            // TryGetValue or ContainsKey.
            Image pcbusyimage = ImpsResources.GetImage(_ourNamespace + "pc_busy.png");
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.InTheMeeting, Imps.Common.ClientTypeCategory.PC), pcbusyimage);
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.Busy, Imps.Common.ClientTypeCategory.PC), pcbusyimage);
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.OnThePhone, Imps.Common.ClientTypeCategory.PC), pcbusyimage);
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.DoNotDisturb, Imps.Common.ClientTypeCategory.PC), pcbusyimage);
            Image phonebusyimage = ImpsResources.GetImage(_ourNamespace + "smartphone_busy.png");
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.InTheMeeting, Imps.Common.ClientTypeCategory.SmartPhone), phonebusyimage);
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.Busy, Imps.Common.ClientTypeCategory.SmartPhone), phonebusyimage);
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.OnThePhone, Imps.Common.ClientTypeCategory.SmartPhone), phonebusyimage);
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.DoNotDisturb, Imps.Common.ClientTypeCategory.SmartPhone), phonebusyimage);
            Image wapbusyimage = ImpsResources.GetImage(_ourNamespace + "wap_busy.png");
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.InTheMeeting, Imps.Common.ClientTypeCategory.WAP), wapbusyimage);
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.Busy, Imps.Common.ClientTypeCategory.WAP), wapbusyimage);
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.OnThePhone, Imps.Common.ClientTypeCategory.WAP), wapbusyimage);
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.DoNotDisturb, Imps.Common.ClientTypeCategory.WAP), wapbusyimage);

            #endregion

            #region AWAY
           
            // Away-type states follow the same per-category pattern as the busy ones, again with
            // no null or SMS key.
            Image pcawayimage = ImpsResources.GetImage(_ourNamespace + "pc_away.png");
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.OutToLunch, Imps.Common.ClientTypeCategory.PC), pcawayimage);
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.BeRightBack, Imps.Common.ClientTypeCategory.PC), pcawayimage);
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.Away, Imps.Common.ClientTypeCategory.PC), pcawayimage);
            Image phoneawayimage = ImpsResources.GetImage(_ourNamespace + "smartphone_away.png");
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.OutToLunch, Imps.Common.ClientTypeCategory.SmartPhone), phoneawayimage);
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.BeRightBack, Imps.Common.ClientTypeCategory.SmartPhone), phoneawayimage);
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.Away, Imps.Common.ClientTypeCategory.SmartPhone), phoneawayimage);
            Image wapawayimage = ImpsResources.GetImage(_ourNamespace + "wap_away.png");
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.OutToLunch, Imps.Common.ClientTypeCategory.WAP), wapawayimage);
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.BeRightBack, Imps.Common.ClientTypeCategory.WAP), wapawayimage);
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.Away, Imps.Common.ClientTypeCategory.WAP), wapawayimage);

            #endregion

            #region OfflineLogin

            // OfflineLogin is keyed the same way as Offline, including a null category, and shares
            // offlineimage.
            _presenceIcons.Add(
                new CompositePresence(Imps.Common.MainPresence.OfflineLogin, null), offlineimage);
            _presenceIcons.Add(
                new CompositePresence(Imps.Common.MainPresence.OfflineLogin, Imps.Common.ClientTypeCategory.PC), offlineimage);
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.OfflineLogin, Imps.Common.ClientTypeCategory.SmartPhone), offlineimage);
            _presenceIcons.Add(new CompositePresence(
                Imps.Common.MainPresence.OfflineLogin, Imps.Common.ClientTypeCategory.SMS), offlineimage);
            _presenceIcons.Add(
                new CompositePresence(Imps.Common.MainPresence.OfflineLogin, Imps.Common.ClientTypeCategory.WAP), offlineimage);

            #endregion

            #endregion
        }

		/// <summary>
		/// Internal Constructor to limit object instance count to 1 (one)
		/// </summary>
		private ImpsPresenceIcons()
		{
		}

		#region Dictionary Implementation

		public void Add(KeyValuePair<CompositePresence, Image> item)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void Add(CompositePresence key, Image value)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void Clear()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public bool Contains(KeyValuePair<CompositePresence, Image> item)
		{
			throw new Exception("The method or operation is not implemented.");
		}

        /// <summary>
        /// Returns whether the dictionary contains the Key object
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
		public bool ContainsKey(CompositePresence key)
		{
			
            // Checks only the composite table; a MainPresence that appears only in
            // UserPresenceIcons is not found here.
            return _presenceIcons.ContainsKey(key);
        }

		public void CopyTo(KeyValuePair<CompositePresence, Image>[] array, int arrayIndex)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public IEnumerator<KeyValuePair<CompositePresence, Image>> GetEnumerator()
		{
			// Enumerates the underlying composite dictionary directly, so the caller walks the
			// live table.
			return _presenceIcons.GetEnumerator();
		}

		public bool Remove(CompositePresence key)
		{
			// Removal leaves the table unchanged and reports false for every key.
			return false;
		}

		public bool Remove(KeyValuePair<CompositePresence, Image> item)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _presenceIcons.GetEnumerator();
		}

		/// <summary>
		/// Strictly-typed wrapper for TryGetValue
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool TryGetValue(CompositePresence key, out Image value)
		{
			// Lookup for pairs that may be unmapped: it returns false with value set to null
			// instead of throwing as the indexer does.
			return _presenceIcons.TryGetValue(key, out value);
		}

        private Image _blockIcon;
        public Image BlockIcon
        {
            get
            {
                // Loaded on the first read and cached in _blockIcon; if GetImage returns null, the
                // next read tries again.
                if (_blockIcon == null)
                {
                    _blockIcon = ImpsResources.GetImage(_ourNamespace + "block.png");
                }
                return _blockIcon;
            }
        }

		public int Count
		{
			// Counts only composite entries; the MainPresence-only entries in UserPresenceIcons
			// are not included.
			get { return _presenceIcons.Count; }
		}

        /// <summary>
        /// Singleton accessor
        /// </summary>
        public static ImpsPresenceIcons Instance
        {
            // The only instance, since the constructor is private.
            get { return _impsPresence; }
        }

		public bool IsReadOnly
		{
			// Reports read-only to callers of the IDictionary interface; the tables are filled in
			// the static constructor.
			get { return true; }
		}
        
        /// <summary>
        /// Strictly-typed wrapper for the Dictionary indexer
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
		public Image this[CompositePresence key]
		{
            // Throws KeyNotFoundException for a pair not added in the static constructor, for
            // example (Busy, SMS) or (Online, null).
            get { return _presenceIcons[key]; }
            set { throw new Exception("The method or operation is not implemented."); }
		}

		public ICollection<CompositePresence> Keys
		{
			// Returns the dictionary's live key collection rather than a copy.
			get { return _presenceIcons.Keys; }
		}

        /// <summary>
        /// Loads the default misc images (Mobile Buddy, Offline, etc)
        /// </summary>
        private Image _mobileBuddy;
        public Image MobileBuddy
        {
            get
            {
                // Same lazy pattern as BlockIcon; the image is cached in _mobileBuddy after the
                // first non-null load.
                if (_mobileBuddy == null)
                {
                    _mobileBuddy = ImpsResources.GetImage(_ourNamespace + "mobilebuddy.png");
                }

                return _mobileBuddy;
            }
        }

        private Image _offline;
        public Image Offline
        {
            get
            {
                if (_offline == null)
                {
                    // Requests offline.png through its own GetImage call, independent of the
                    // offlineimage stored in the tables, and caches the result.
                    _offline = ImpsResources.GetImage(_ourNamespace + "offline.png");
                }

                return _offline;
            }
        }

        private Image _onlineIcon;
        public Image OnlineIcon
        {
            get
            {
                if (_onlineIcon == null)
                {
                    // Uses the same file as the (Online, PC) table entry, but through a separate
                    // GetImage call.
                    _onlineIcon = ImpsResources.GetImage(_ourNamespace + "pc.png");
                }

                return _onlineIcon;
            }
        }
        /// <summary>
        /// Exposes the MainPresence-keyed table itself rather than a copy, so any change a caller
        /// makes is seen by every later reader.
        /// </summary>
        public static Dictionary<Imps.Common.MainPresence, Image> UserPresenceIcons
        {
            get
            {
                return _userPresenceIcons;
            }
        }


        public ICollection<Image> Values
        {
            // A shared image appears once for each key that maps to it, so the same Image can
            // occur many times in this collection.
            get { return _presenceIcons.Values; }
        }

		#endregion
	}
}
