/*
 * Generic event callback that takes only the arguments, with no sender.
 */
using System;

namespace Imps.Client.Core
{
    public delegate void EventHandlerDelegate<TEventArgs>(TEventArgs e)
        where TEventArgs : EventArgs;
}
