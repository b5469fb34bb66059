/*
 * Connects to a TCP endpoint with a time limit, and also defines a TcpClient subclass that simply
 * carries a host name and port. TimedConnector.Connect starts an asynchronous connect, then blocks
 * on the ConnectDone event until ConnectCallback signals it or the timeout passes. The callback
 * runs on another thread and records the outcome in _isConnected and _connectException, which
 * Connect reads only after the wait returns.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace HostClientModule
{
    internal class HostTcpClient : TcpClient
    {
        public string Host;

        public int Port;

        public HostTcpClient(string host, int port) //ctor
        {
            Host = host;
            Port = port;
        }
    }
}

namespace TimedConnection
{
    internal class TimedConnector
    {
        private bool _isConnected;

        private Exception _connectException;

        public ManualResetEvent ConnectDone = null;

        public TcpClient Connect(string host, int port, int timeout)
        {
            string text = host.Trim();

            // Reset first so a signal left over from an earlier call cannot release this wait at
            // once.
            ConnectDone.Reset();
            _connectException = null;

            var tcpChannelClient = new TcpClient();

            // The client is passed as the async state so the callback can finish the connect on
            // the same object.
            tcpChannelClient.BeginConnect(text, port, new AsyncCallback(ConnectCallback), tcpChannelClient);

            // WaitOne returns false when timeout milliseconds pass with no signal; the client is
            // closed and a TimeoutException is thrown.
            if (!ConnectDone.WaitOne(timeout, false))
            {
                tcpChannelClient.Close();
                throw new TimeoutException("Failed to connect to server.");
            }
            // The event was signalled but the connect failed, so the exception recorded by the
            // callback is thrown here.
            if (!_isConnected)
            {
                throw _connectException;
            }

            return tcpChannelClient;
        }

        private void ConnectCallback(IAsyncResult asyncResult)
        {
            TcpClient tcpClient;

            try
            {
                _isConnected = false;

                tcpClient = asyncResult.AsyncState as TcpClient;

                // With a null Client socket, EndConnect is skipped and a TimeoutException is
                // recorded as the failure.
                if (!(tcpClient.Client == null))
                {
                    tcpClient.EndConnect(asyncResult);
                    _isConnected = true;
                }
                else
                {
                    _connectException = new TimeoutException("Failed to connect to server.");
                }
            }
            catch (Exception ex)
            {
                _isConnected = false;
                _connectException = ex;
            }
            finally
            {
                // Setting the event in finally releases the waiting Connect on success and on
                // failure alike.
                ConnectDone.Set();
            }
        }

        public TimedConnector()
        {
            ConnectDone = new ManualResetEvent(false);
        }
    }
}
