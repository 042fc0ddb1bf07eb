/*
 * Opens a TCP connection to the device's telnet port, forwards each chunk of received bytes to the
 * terminal as ASCII text, and sends raw bytes or ASCII strings. Connect starts a 60-second
 * one-shot timer and an asynchronous connect. On success the callback stops the timer and starts a
 * background thread that reads the socket about once a second while isWaitingForResponse is set.
 * Disconnect, a timeout, a failed read or a closed peer clear that flag. Read failures go to the
 * terminal as communication errors; send and connect failures are only logged.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Timers;

namespace UpgraderPlus
{
    /// <summary>
    /// Socket abstraction to handling TELNET based transaction with the device.
    /// </summary>
    public class TelnetSender : CommandSender
    {
        public const int TELNET_PORT_NUMBER = 23;
        public const int TELNET_TIMER_INTERVAL = 60000; // 60 seconds
        private bool isWaitingForResponse;
        private System.Threading.Thread receiveThread;
        private System.Timers.Timer tmrTelnetConnect;

        public TelnetSender(string host_name, TerminalPlatform term)
        {
            port = TELNET_PORT_NUMBER;
            hostName = host_name;

            // The parsed address is discarded; the call only makes the constructor throw
            // FormatException for anything but a numeric IP address.
            IPAddress.Parse(host_name);

            terminal = term;
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            tmrTelnetConnect = new System.Timers.Timer();
            tmrTelnetConnect.AutoReset = false;
            tmrTelnetConnect.Interval = TELNET_TIMER_INTERVAL;
            tmrTelnetConnect.Elapsed += HandleConnectionTimeout;
        }

        /// <summary>
        /// Monitor the device for recieved TELNET data.
        /// </summary>
        protected override void Receive()
        {
            var data = string.Empty;

            while (isWaitingForResponse)
            {
                try
                {
                    // The pause comes before each read, so data arrives at most about once a
                    // second and at most 255 bytes per read.
                    System.Threading.Thread.Sleep(1000);
                    byte[] buffer = new byte[255];
                    var received = sock.Receive(buffer);

                    // A return of 0 means the peer closed the connection; throwing sends that case
                    // down the same error path as a failed read.
                    if (received <= 0)
                    {
                        throw new SocketException();
                    }

                    // data is cleared after each delivery, so each CommunicationObject holds one
                    // read; bytes above 127 decode as '?'.
                    data += Encoding.ASCII.GetString(buffer, 0, received);

                    var arg = new CommunicationObject();
                    arg.listString.Add(data);
                    data = string.Empty;

                    tmrTelnetConnect.Stop();
                    terminal.HandleDataArrival(arg, CommunicationType.TELNET);
                }
                catch (Exception e)
                {
                    // A Disconnect from another thread makes the pending or next Receive throw, so
                    // a local disconnect is also reported through HandleError.
                    isWaitingForResponse = false;
                    if (this.IsConnected() == true)
                    {
                        sock.Close();
                    }

                    HandleError(e.ToString());
                }
            }
        }

        /// <summary>
        /// Send TELNET bytes to the device.
        /// </summary>
        public override void Send(byte[] data, int dataLen)
        {

            try
            {
                // Errors are only logged; the terminal is not told that a send failed.
                sock.Send(data, 0, dataLen, SocketFlags.None);
            }
            catch (System.Exception e)
            {
                Logging.LogMessage(EnumLogLevel.ERROR_REPORT,
                    string.Format("Telnet error sending : {0}", e.ToString()));
            }
        }

        /// <summary>
        /// Send TELNET bytes to the device.
        /// </summary>
        public void Send(string data)
        {
            try
            {
                // ASCII gives one byte per character, so data.Length matches the byte count;
                // characters outside ASCII go out as '?'.
                sock.Send(Encoding.ASCII.GetBytes(data), 0, data.Length, SocketFlags.None);
            }
            catch (System.Exception e)
            {
                Logging.LogMessage(EnumLogLevel.ERROR_REPORT,
                    string.Format("Telnet error sending : {0}", e.ToString()));
            }
        }

        /// <summary>
        /// Connect to the device on port 23.
        /// If connection is unsuccessfully the error is logged.
        /// </summary>
        public void Connect()
        {
            try
            {
                if ((this.sock == null) || (this.IsConnected() == false))
                {
                    this.sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    tmrTelnetConnect.Stop();
                    // The timer is started before BeginConnect, so a connect that completes at once
                    // still stops it; a synchronous failure stops it and is only logged.
                    tmrTelnetConnect.Start();
                    sock.BeginConnect(new IPEndPoint(IPAddress.Parse(hostName), port), new AsyncCallback(ConnectCallback), sock);
                }
            }
            catch (System.Exception e)
            {
                tmrTelnetConnect.Stop();
                Logging.LogMessage(EnumLogLevel.ERROR_REPORT,
                    string.Format("Telnet error connecting : {0}", e.ToString()));
            }

        }

        /// <summary>
        /// Disconnect TELNET.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                // A socket whose connect is still pending is closed too, which ends the attempt.
                if (this.sock != null)
                {
                    isWaitingForResponse = false;
                    sock.Close();
                }
            }
            catch (System.Exception e)
            {
                Logging.LogMessage(EnumLogLevel.ERROR_REPORT,
                    string.Format("Telnet error disconnecting : {0}", e.ToString()));
            }

            tmrTelnetConnect.Stop();
        }

        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                ((Socket)ar.AsyncState).EndConnect(ar);
                tmrTelnetConnect.Stop();
                this.isWaitingForResponse = true;
                this.receiveThread = new System.Threading.Thread(this.Receive);
                this.receiveThread.IsBackground = true;
                this.receiveThread.Start();
            }
            catch (Exception e)
            {
                // A failed connect is only logged and the timer keeps running, so the terminal
                // learns of the failure through HandleConnectionTimeout when the 60 seconds end.
                Logging.LogMessage(EnumLogLevel.ERROR_REPORT,
                    string.Format("Telnet Connection failed. Error message:{0} ", e.ToString()));
            }
        }

        private void HandleConnectionTimeout(Object sender, EventArgs e)
        {
            Disconnect();
            isWaitingForResponse = false;
            tmrTelnetConnect.Stop();
            // Disconnect has already cleared the flag and stopped the timer; the terminal is
            // notified last, after the socket is closed.
            terminal.HandleConnectionTimeout(CommunicationType.TELNET);
        }

        private void HandleError(string msg)
        {
            CommunicationObject arg = new CommunicationObject();

            arg.errMsg = msg;
            terminal.HandleCommunicationError(arg, CommunicationType.TELNET);
        }
    }

}
