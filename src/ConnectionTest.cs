/*
 * Checks whether the device accepts a TCP connection on ZingSender's port within three seconds,
 * then closes the socket again. Connect starts a one-shot timer and an asynchronous connect. The
 * connect callback or the timer, whichever runs, stops the timer and reports established, timeout
 * or communication error to the terminal, tagged TEST. Send and Receive are not supported.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Timers;

namespace UpgraderPlus
{
    public class ConnectionTest : CommandSender
    {
        const int PORT_NUMBER = ZingSender.ZING_PORT_NUMBER;
        const int CONNECTION_TIMEOUT = 3000;
        public System.Timers.Timer tmrConnectionTest;

        public ConnectionTest(string host, TerminalPlatform term)
        {
            port = PORT_NUMBER;
            hostName = host;
            terminal = term;

            sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            tmrConnectionTest = new System.Timers.Timer();
            tmrConnectionTest.AutoReset = false;
            tmrConnectionTest.Interval = CONNECTION_TIMEOUT;
            tmrConnectionTest.Elapsed += new System.Timers.ElapsedEventHandler(HandleConnectionTimeout);
        }

        public override void Send(byte[] data, int data_len)
        {
            throw new NotSupportedException();
        }
        protected override void Receive()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Initiate connection with the device
        /// </summary>
        public void Connect()
        {
            try
            {
                // If the socket is already connected nothing is started and no callback follows,
                // so the caller hears nothing for that call.
                if ((this.sock == null) || (this.IsConnected() == false))
                {
                    this.sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    this.tmrConnectionTest.Start();
                    // IPAddress.Parse accepts only a numeric address; a host name throws
                    // FormatException into the catch, which reports it as an error.
                    this.sock.BeginConnect(new IPEndPoint(IPAddress.Parse(this.hostName), this.port), new AsyncCallback(this.ConnectCallback), this.sock);
                }
            }
            catch (System.Exception exception)
            {
                this.tmrConnectionTest.Stop();
                this.HandleConnectionError(exception.ToString());
            }
        }

        /// <summary>
        /// Disconnect the test socket
        /// </summary>
        public void Disconnect()
        {
            tmrConnectionTest.Stop();
            // Connect makes a new socket each time it proceeds, so a socket closed here is never
            // reused.
            sock.Close();
        }

        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                ((Socket)ar.AsyncState).EndConnect(ar);
                tmrConnectionTest.Stop();
                this.HandleConnectionEstablished();
            }
            catch (Exception e)
            {
                ((Socket)ar.AsyncState).Close();
                // After a timeout the terminal has heard of this attempt already.
                if (tmrConnectionTest.Enabled)
                    HandleConnectionError(e.ToString());
            }
        }

        private void HandleConnectionError(string msg)
        {
            // The object's only content is the error text.
            CommunicationObject arg = new CommunicationObject();
            tmrConnectionTest.Stop();
            arg.errMsg = msg;
            terminal.HandleCommunicationError(arg, CommunicationType.TEST);
        }

        private void HandleConnectionTimeout(Object sender, EventArgs e)
        {
            tmrConnectionTest.Stop();
            // Closing the socket makes the pending BeginConnect complete with an error, which
            // ConnectCallback does not report, as the timer is stopped.
            Disconnect();
            terminal.HandleConnectionTimeout(CommunicationType.TEST);
        }

        private void HandleConnectionEstablished()
        {
            tmrConnectionTest.Stop();

            //Close connection since it will be reused
            //Considering slow cellular connection
            Disconnect();
            terminal.HandleConnectionEstablished(CommunicationType.TEST);
        }
    }
}
