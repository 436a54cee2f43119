/*
 * Abstract Contact base that only forwards owner, URI and the optional getInfo flag to Contact's
 * constructors.
 */
using Imps.Client.Base;
using Imps.Common;

namespace Imps.Client.Core
{
    public abstract class FederationContact: Contact
    {
        public FederationContact( User owner, string uri)
            : base(owner, uri)
        {
        }

        public FederationContact(User owner, string uri, bool getInfo)
            : base(owner, uri, getInfo)
        {
        }
    }
}
