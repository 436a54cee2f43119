/*
 * Callbacks that receive a sender, the handler to run and its arguments, in generic and
 * non-generic forms.
 */
using System;

namespace Imps.Client.Core
{
    public delegate void OnEventHandlerDelegate<TEventArgs>(object sender, EventHandler<TEventArgs> handler, TEventArgs e)
        where TEventArgs : EventArgs;

    public delegate void OnEventHandlerDelegate(object sender, EventHandler handler, EventArgs e);
}
