using Imps.Common;

namespace Imps.Client.Core
{
    /// <summary>
    /// The permission values the user gives one contact. A point the contact has no value of
    /// (a negative stored value) follows the global setting, so after an update every final
    /// value is worked out again by the permission manager.
    /// </summary>
    public class ContactPermissionDict : PermissionDict
    {
        private Contact _contact;

        public ContactPermissionDict(Contact contact)
        {
            _contact = contact;
        }

        public override void UpdateValues(string values, PermissionManager manager)
        {
            base.UpdateValues(values, manager);
            if (manager == null)
                return;
            foreach (PermissionPointValue ppv in this)
            {
                manager.CalcContactFinalPointValue(_contact, ppv);
            }
        }
    }
}
