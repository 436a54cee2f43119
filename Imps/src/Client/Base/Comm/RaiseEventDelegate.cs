/*
 * A generic one-argument callback whose argument must derive from EventArgs.
 */
using System;

namespace Imps.Client.Base.Comm
{
    public delegate void RaiseEventDelegate<TEventArgs>(TEventArgs e) where TEventArgs : EventArgs;
}
