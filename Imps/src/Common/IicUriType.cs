using System;

namespace Imps.Common
{
    /// <summary>
    /// Kind of an IicUri. Sip, Tel and Contact are category bits that IicUri.Belongs and
    /// IsContact test; each contact kind carries its categories, so a plain "tel:+86..." uri is
    /// only Tel, and the group kinds belong to none.
    /// </summary>
    [Flags]
    public enum IicUriType
    {
        Unknown = 0,
        Sip = 0x01,
        Tel = 0x02,
        Contact = 0x04,
        ImpsContactSip = 0x10 | Sip | Contact,
        GalrotroContactSip = 0x20 | Sip | Contact,
        ImpsContactTel = 0x40 | Tel | Contact,
        GalrotroContactTel = 0x80 | Tel | Contact,
        PersonalGroup = 0x100,
        TempGroup = 0x200,
        ChatRoom = 0x400
    }
}
