/*
 * Declares an internal class with no fields, methods or other members.
 */
namespace Imps.Client.Core.MobileMailBox
{
    internal class MobileMailBoxBindInfo
    {
        #region Methods
        #endregion
    }
}
