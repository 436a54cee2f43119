/*
 * Controls one file transfer: start, stop, pause and resume it, read its rate and state, and get
 * events per block, on failure and on completion.
 */
using System;
using Imps.Client.Core.P2P;

namespace Imps.Client.Core
{
    public interface IFileTransportor
    {
        void Start();
        void Stop();
        int Rate { get; }
        void Resume();
        void Pause();

        event EventHandler<BlockTranEventArgs> BlockTransported;
        event EventHandler<TranFailedEventArgs> TransportFailed;
        event EventHandler TransportCompleted;

        P2P.FileTransportor.TransportingFile TargetFile { get; set; }
        TransportState State { get; }
    }
}
