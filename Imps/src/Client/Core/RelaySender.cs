/*
 * RelayReceiver has only an empty constructor. RelaySender overrides the rate, pause, resume,
 * start and stop members of AbstractFileTransportor, and each override just calls the base
 * version.
 */
using Imps.Base.Sipc;
using Imps.Client.Base;
using Imps.Client.Utils;
using System.Net.Sockets;

namespace Imps.Client.Core
{
    /// <summary>
    /// Holds no state and does nothing beyond construction.
    /// </summary>
    internal class RelayReceiver
    {
        public RelayReceiver() {}
    }

    /// <summary>
    /// 中转发送者
    /// </summary>
    public class RelaySender:AbstractFileTransportor
    {
        public override int Rate
        {
            get
            {
                return base.Rate;
            }
        }
        public override void Pause()
        {
            base.Pause();
        }

        public override void Resume()
        {
            base.Resume();
        }

        public override void Start()
        {
            base.Start();
        }

        public override void Stop()
        {
            base.Stop();
        }
    }
}
