/*
 * An enum of three string-rendering modes for SIPC messages, with implicit values 0, 1 and 2.
 */
using Imps.Common;
namespace Imps.Base.Sipc
{
    public enum ToStringMode {
        Default,NoBody, NoMessageBody
    }
}
