/*
 * Classifies a message object; UnKnown is 0, so it is the default.
 */
namespace Imps.Client.Core
{
    public enum MessageObjectType
    {
        UnKnown,
        CE,
        IMG
    }
}
