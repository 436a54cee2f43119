using System;

namespace Imps.Client.Core.P2P.ICE
{
    public static class LangHelper
    {
        public static void CheckNullArgument(string name, object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
