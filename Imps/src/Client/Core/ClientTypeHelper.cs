using System;
using Imps.Common;

namespace Imps.Client.Core
{
    /// <summary>
    /// Reads the client type that a presence reports in its "device-type" attribute.
    /// </summary>
    public static class ClientTypeHelper
    {
        /// <summary>
        /// The name is matched without regard to case; anything else is Unknown.
        /// </summary>
        public static ClientType String2ClientType(string clientType)
        {
            if (!string.IsNullOrEmpty(clientType))
            {
                foreach (ClientType type in Enum.GetValues(typeof(ClientType)))
                {
                    if (string.Equals(type.ToString(), clientType, StringComparison.OrdinalIgnoreCase))
                    {
                        return type;
                    }
                }
            }
            return ClientType.Unknown;
        }

        /// <summary>
        /// PC clients, phone clients (J2ME, Symbian), WAP and SMS each get their own icons; null
        /// (no or another device type) gives the plain icons.
        /// </summary>
        public static ClientTypeCategory? String2ClientTypeCategory(string clientType)
        {
            if (string.IsNullOrEmpty(clientType))
            {
                return null;
            }
            string type = clientType.ToUpperInvariant();
            if (type == "PC")
            {
                return ClientTypeCategory.PC;
            }
            if (type.StartsWith("J2ME") || type.StartsWith("SYMBIAN"))
            {
                return ClientTypeCategory.SmartPhone;
            }
            if (type == "WAP")
            {
                return ClientTypeCategory.WAP;
            }
            if (type == "SMS")
            {
                return ClientTypeCategory.SMS;
            }
            return null;
        }
    }
}
