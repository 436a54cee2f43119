/*
 * Handler signatures for SIPC request-received and response-received events, each taking a sender
 * and its own event-args type.
 */
using Imps.Common;

namespace Imps.Base.Sipc
{
    public delegate void SipcRequestReceivedEventHandler(object sender, SipcRequestReceivedEventArgs e);
    public delegate void SipcResponseReceivedEventHandler(object sender, SipcResponseReceivedEventArgs e);
}
