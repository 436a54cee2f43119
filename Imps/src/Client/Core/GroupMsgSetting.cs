/*
 * Exposes group-messaging limits read from a SystemSetting supplied at construction, one property
 * per key. Each property passes its key and a default value to GetPropertyValue<int>, such as
 * "max-groupuser-count" with 150. Nothing is cached, so every property read asks the SystemSetting
 * again.
 */
using Imps.Client.Core;

namespace Imps.Client.Core {
    public class GroupMsgSetting {

        private SystemSetting _systemSetting = null;
        /// <summary>
        /// Internal, so instances are created within this assembly; the setting object is kept for
        /// every later property read.
        /// </summary>
        internal GroupMsgSetting(SystemSetting systemSetting) { _systemSetting = systemSetting; }

        /// <summary>
        /// Zero is passed as the default for the category version, while the count limits below
        /// pass positive defaults.
        /// </summary>
        public int GroupCategoryVersion {
            get
            {
                return _systemSetting.GetPropertyValue<int>("groupcategory-version", 0);
            }
        }

        public int MaxSuperadminCount {
            get
            {
                return _systemSetting.GetPropertyValue<int>("max-superadmin-count", 2);
            }
        }

        public int MaxJoingroupCount {
            get
            {
                return _systemSetting.GetPropertyValue<int>("max-joingroup-count", 10);
            }
        }

        public int MaxGroupadminCount {
            get
            {
                return _systemSetting.GetPropertyValue<int>("max-groupadmin-count", 3);
            }
        }

        public int MaxGroupuserCount {
            get
            {
                return _systemSetting.GetPropertyValue<int>("max-groupuser-count", 150);
            }
        }

        public int MaxJoinGroupInviteCount {
            get
            {
                return _systemSetting.GetPropertyValue<int>("max-joingroup-invite-count", 32);
            }
        }

        public int MaxDailySMSTime {
            get
            {
                return _systemSetting.GetPropertyValue<int>("max-daily-sms-time", 3);
            }
        }

        public int MaxMonthSMSTime {
            get
            {
                return _systemSetting.GetPropertyValue<int>("max-month-sms-time", 20);
            }
        }

        public int SearchGroupPageSize {
            get
            {
                return _systemSetting.GetPropertyValue<int>("searchgroup-pagesize", 20);
            }
        }

        /// <summary>
        /// Returns the base type description only; no setting values are included.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }
    }
}
