/*
 * Declares a cancel callback that takes one bool, realCancelled.
 */
namespace Imps.Client.Core
{
    public delegate void ImpsCancelOperationDelegate(bool realCancelled);
}
