/*
 * Holds a person's details as named entries in a property dictionary and manages their portrait
 * image with lazily built square thumbnails. Reading Portrait falls back to the owner user's
 * portrait downloader when no image is stored, then saves the result through SetPortrait.
 * SetPortrait runs under the same lock, drops the cached 64, 48 and 24 pixel thumbnails so they
 * are rebuilt from the new image, and raises a portrait-changed event on the matching ImpsContact.
 * CommitChanges commits proposed property values, and Clear resets the base state along with the
 * version and thumbnail caches.
 */
using System;
using System.Drawing;
using System.Security.Cryptography;

using Imps.Common;
using Imps.Utils;

namespace Imps.Client.Core
{
    public abstract class PersonalInfoBase : PropertyDictionary, ICommittable
    {
        protected abstract IicUri OwnerUri { get; }
        protected abstract  User OwnerUser { get; }
        public abstract Gender InnerGender { get; }
        public static DateTime NullBirthDate = new DateTime(1900, 1, 1);

        public string MobileNo
        {
            get
            {
                // Returns an empty string rather than null when no mobile number is stored.
                return InnerGetPropertyValue<string>("MobileNo", String.Empty);
            }
            internal set
            {
                InnerSetPropertyValue<string>("MobileNo", value);
            }
        }

        private string _version = String.Empty;
        internal string Version { get { return _version; } set { _version = value; } }

        public string PortraitCrc
        {
            get { return InnerGetPropertyValue<string>("portrait-crc"); }
            internal set { InnerSetPropertyValue<string>("portrait-crc", value); }
        }

        /// <summary>
        /// The crc passed to the last SetPortrait call, kept apart from the PortraitCrc property; a
        /// download through the Portrait getter sets it to empty.
        /// </summary>
        private string _localPortraitCrc;
        public string LocalPortraitCrc
        {
            get { return _localPortraitCrc; }
        }

        /// <summary>
        /// Guards the read, download and store in Portrait and the update in SetPortrait, so
        /// concurrent readers do not each start a download.
        /// </summary>
        private object _syncObjPortrait = new object();

        public Image Portrait
        {
            get
            {
                lock (_syncObjPortrait)
                {
                    Image image = InnerGetPropertyValue<Image>("Portrait");

                    if (image == null)
                    {
                        image = this.OwnerUser.PortraitDownloader.GetPortrait(this, Imps.Client.Core.DownloadPortraitPriority.Normal);
                        // If the downloader returns null, null is stored and the next read tries
                        // the download again.
                        SetPortrait(image, string.Empty);
                    }
                    return image;
                }
            }
        }


        internal void SetPortrait(Image portrait, string crc)
        {
            lock (_syncObjPortrait)
            {
                _portraitMedium = null;
                _portraitSmall = null;
                _portraitSmallMedium = null;
                InnerSetPropertyValue<Image>("Portrait", portrait);

                _localPortraitCrc = crc;

                // The change event fires only when a contact with this owner's raw URI exists and
                // is an ImpsContact.
                Contact owner = this.OwnerUser.ContactList.Contacts.FindContact(OwnerUri.Raw);

                if (owner != null && owner is ImpsContact)
                {
                    ((ImpsContact)owner).InnerOnPortaitChanged(EventArgs.Empty);
                }
            }
        }

        private Image _portraitMedium;
        public Image PortraitMedium
        {
            get
            {
                // The thumbnail caches are read and filled outside the portrait lock; reading
                // Portrait here may itself start a download.
                if (_portraitMedium == null)
                {
                    int size = 64;
                    _portraitMedium = ImageHelper.TryGetSquareThumbnailImage(Portrait, size);
                }
                return _portraitMedium;
            }
        }

        private Image _portraitSmallMedium;
        public Image PortraitSamllMedium
        {
            get
            {
                if (_portraitSmallMedium == null)
                {
                    int size = 48;
                    _portraitSmallMedium = ImageHelper.TryGetSquareThumbnailImage(Portrait, size);
                }
                return _portraitSmallMedium;
            }
        }

        private Image _portraitSmall;
        public Image PortraitSamll
        {
            get
            {
                if (_portraitSmall == null)
                {
                    int size = 24;
                    _portraitSmall = ImageHelper.TryGetSquareThumbnailImage(Portrait, size);
                }
                return _portraitSmall;
            }
        }

        public bool CommitChanges(AsyncBizOperation op)
        {
            // Returns true whenever CommitProposedProperties returns.
            CommitProposedProperties(op);

            return true;
        }

        internal override void Clear()
        {
            // The version and thumbnails live in fields outside the dictionary, so they are reset
            // here after base.Clear.
            base.Clear();
            _version = String.Empty;
            _portraitMedium = null;
            _portraitSmall = null;
            _portraitSmallMedium = null;
        }
    }
}
