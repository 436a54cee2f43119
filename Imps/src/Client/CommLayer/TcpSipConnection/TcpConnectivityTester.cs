/*
 * Checks whether a TCP SIP connection works by running a registration action over it on a
 * thread-pool thread. Whatever the outcome (a final response, a send failure or a timeout), it
 * records the result in the connection manager's DoTcpTestSuccessed flag, signals the wait events
 * and closes the connection. Only on success is the callback invoked, twice: once with the
 * single-test message and once with the all-tests message.
 */
#region

using System;
using System.Threading;
using Imps.Client.Base;
using Imps.Client.Core;
using NetworkSettingOption = Imps.Client.Resource.StringTable.NetworkSettingOption;
using Imps.Client.Utils;

#endregion

namespace Imps.Client.CommLayer.TcpSipConnection {
    internal class TcpConnectivityTester {
        private readonly TcpSipConnection _connection;
        private readonly TestConnectionCallBack _callback;
        private readonly ConnectionManagerImp _connectionManager;
        private readonly User _user;
        private readonly SipCRegAction _reg1;

        public TcpConnectivityTester(User user, TcpSipConnection connection,
                                     ConnectionManagerImp connectionManager,
                                     TestConnectionCallBack callback) {
            _user = user;
            _connection = connection;
            _connectionManager = connectionManager;
            _callback = callback;
            _reg1 = new SipCRegAction(_user, null);
        }

        private void InnerTest(object o) {
            _reg1.Execute(Reg1FinalResponseReceived,
                          Reg1SendMessageFailed, Reg1WaitResponseTimeout,
                          _connection, true);
        }

        /// <summary>
        /// Returns at once. The outcome is published through DoTcpTestSuccessed and the manager's
        /// TcpTestWaitEvent.
        /// </summary>
        public void DoTest() {
            ThreadPool.QueueUserWorkItem(InnerTest);
        }

        private void Reg1FinalResponseReceived(object sender, SipResponseReceivedEventArgs e) {
            // The flag is set before SetWaitEvent, so a thread woken by TcpTestWaitEvent already
            // reads the result.
            _connectionManager.DoTcpTestSuccessed = true;
            SetWaitEvent();
            ConnectionManagerImp.DoCallBack(_callback, TestConnectionStatus.Successed,
                                            NetworkSettingOption.TestConnectionSuccessed);
            ConnectionManagerImp.DoCallBack(_callback, TestConnectionStatus.Successed,
                                            NetworkSettingOption.TestConnectionAllSuccessed);
        }

        /// <summary>
        /// Releases the registration wait, closes the tested connection and wakes the manager's
        /// waiter, in that order.
        /// </summary>
        private void SetWaitEvent() {
            _reg1.WaitRegResult.Set();
            _connection.Close();
            _connectionManager.TcpTestWaitEvent.Set();
        }

        private void Reg1SendMessageFailed(object sender, FailedEventArgs e) {
            _connectionManager.DoTcpTestSuccessed = false;
            SetWaitEvent();
        }

        private void Reg1WaitResponseTimeout(object sender, EventArgs e) {
            _connectionManager.DoTcpTestSuccessed = false;
            SetWaitEvent();
        }
    }
}
