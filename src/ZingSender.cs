using System;
using System.Collections.Generic;
using System.Timers;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UpgraderPlus
{
    /// <summary>
    /// TCP client for the ZING command protocol on port 1827. Each successful send arms a 5-second
    /// response timer, and each connect attempt arms an 11-second timer.
    /// </summary>
    public class ZingSender : CommandSender
    {
        public const int ZING_PORT_NUMBER = 1827;
        public const int ZING_CONNECT_TIMER_INTERVAL = 11000; // 11 seconds timer
        public const int ZING_RESPONSE_TIMER_INTERVAL = 5000; // 5 seconds

		/* Timers */
		public System.Timers.Timer tmrResponse;
		private System.Timers.Timer tmrConnect;
		
        /* End of Timers */
		
		private bool isWaitingForResponse;
		private Thread receiveThread;
		/// <summary>
		/// True from Connect until the connection is established or times out. HandleError only
		/// passes errors to the terminal while it is set.
		/// </summary>
		private bool flagHandleError;
		
        public ZingSender(string host, TerminalPlatform term)
        {
        	port = ZING_PORT_NUMBER;
        	hostName = host;
        	terminal = term;
        	
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            
	        /* Initializing Timers */
	        tmrResponse = new System.Timers.Timer();
	        // AutoReset is off, so each Start fires Elapsed at most once. Elapsed runs on a
	        // thread-pool thread.
	        tmrResponse.AutoReset = false;
	        tmrResponse.Interval = ZING_RESPONSE_TIMER_INTERVAL;
	        tmrResponse.Elapsed += new ElapsedEventHandler(HandleResponseTimeout);
		
	        tmrConnect = new System.Timers.Timer();
	        tmrConnect.AutoReset = false;
	        tmrConnect.Interval = ZING_CONNECT_TIMER_INTERVAL;
	        tmrConnect.Elapsed += new ElapsedEventHandler(HandleConnectionTimeout);
	        /* End of initializing Timers */
		}
		
        /// <summary>
        /// Runs on its own thread. The loop ends after one chunk of at most 255 bytes has been
        /// handed to the terminal. Any failure closes the socket.
        /// </summary>
        protected override void Receive()
        {
        	isWaitingForResponse = true;
        	
        	while (isWaitingForResponse) 
        	{
        		try 
        		{
        			byte [] buffer = new byte[255]; // byte buffer to store received data.
        			int received = sock.Receive(buffer); // read and store the length of data received.
        			
        			// A zero-length read means the peer closed. Throwing sends it down the same
        			// path as a socket error.
        			if (received <= 0)
        				throw new SocketException();
        			
        			// The timer is stopped before dispatch, so a slow handler cannot also trigger
        			// a response timeout.
        			tmrResponse.Stop(); // Stop the response timer as soon as response is received.
        			
        			CommunicationObject arg = new CommunicationObject();

                    // This trims the fixed buffer to the bytes actually received.
                    byte[] frame = new byte[received];

        			Array.Copy(buffer,0,frame,0,received);
        			arg.data = new List<byte>(frame);
					
					terminal.HandleDataArrival(arg, CommunicationType.ZING);
					
					isWaitingForResponse = false;
				}
        		catch
        		{
        			isWaitingForResponse = false;
        			
        			if (IsConnected())
        				sock.Close();
				}
			}
		}
        
		/// <summary>
		/// The response timer starts before the send, so a reply that comes at once still stops it.
		/// Send failures stop it, are logged and go to HandleError.
		/// </summary>
		public override void Send(byte [] data, int dataLen)
		{
			try {
                tmrResponse.Start(); // Start the response timer.
                sock.Send(data, 0, dataLen, SocketFlags.None);
            }
			catch (Exception e) {
                tmrResponse.Stop();
                Logging.LogMessage(EnumLogLevel.ERROR_REPORT, string.Format("Zing error sending {0}", e.ToString()));
                HandleError(e.ToString());
            }		
		}
		
		/// <summary>
		/// Does nothing while already connected. A new socket is created because a closed one
		/// cannot be reused.
		/// </summary>
		public void Connect()
        {
            try
            {
                Logging.LogMessage(EnumLogLevel.DETAIL,"[Call]: Zing.Connect()");
                if (sock == null  || !IsConnected())
                {
                    flagHandleError = true;
                    //Create a new instance of sock. Old one is possibly disposed.
                    sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // The connect timer starts before BeginConnect, so a connect that completes at
                    // once still stops it. IPAddress.Parse takes only a numeric address. If parsing
                    // fails, the error is logged and goes to HandleError, which stops the timer.
                    tmrConnect.Start(); // Start the Connection timer.
                    sock.BeginConnect(new IPEndPoint(IPAddress.Parse(hostName), this.port), new AsyncCallback(ConnectCallback), sock);
				}
            }
            catch (Exception ex)
            {
                Logging.LogMessage(EnumLogLevel.ERROR_REPORT, string.Format("Zing error connecting {0}", ex.ToString()));
                HandleError(ex.ToString());
            }
        }

        /// <summary>
        /// Both timers are stopped even when closing the socket failed. A socket whose connect is
        /// still pending is closed too, which ends the attempt.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                Logging.LogMessage(EnumLogLevel.DETAIL, "[Call]: Zing.Disconnect()");
                if (sock != null)
                {
                    isWaitingForResponse = false;
					sock.Close();
                }
            }
            catch (Exception E)
            {            
                Logging.LogMessage(EnumLogLevel.ERROR_REPORT, string.Format("Error diconnecting. Error Message : {0}", E.ToString()));
            }
            tmrConnect.Stop(); // Stop the timer
            tmrResponse.Stop(); // Stop the timer
        }
		
		/// <summary>
		/// Called on a thread-pool thread. A refused or failed connect makes EndConnect throw,
		/// which goes to HandleError.
		/// </summary>
		private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                Socket s = (Socket)ar.AsyncState;
                s.EndConnect(ar);
                tmrConnect.Stop();

                if (IsConnected())
                {
                    HandleConnectionEstablished();
                    flagHandleError = false;
                }
            }
            catch (Exception e)
            {
                tmrConnect.Stop();
                HandleError(e.ToString());
            }
        }
		
		/// <summary>
		/// The receive thread is a background thread, so it does not keep the process alive on
		/// exit.
		/// </summary>
		private void HandleConnectionEstablished()
        {
            tmrConnect.Stop();
            isWaitingForResponse = true; // Unlocked when a response is received.
            
            /* Call the function Receive to operate in non-event mode and receive data */
            receiveThread = new Thread(Receive);
            receiveThread.IsBackground = true;
            receiveThread.Start();

            terminal.HandleConnectionEstablished(CommunicationType.ZING);
        }
        
        /// <summary>
        /// Eight-byte frame: two zero header bytes, the command in bytes 2-3, then a 4-byte
        /// big-endian parameter.
        /// </summary>
        public void SendZINGCommandAndParamLong(ZINGCommands cmd, long param)
        {
            Logging.LogMessage(EnumLogLevel.DETAIL, "[Call]: SendZINGCommandAndParamLong()");
            Logging.LogMessage(EnumLogLevel.INFO, "ZING Request :\t" + Utility.ZingInfo(cmd) + ", param=" + param);
            byte[] buffer = new byte[8];
            byte flag = 0;
            long temp = param;
            
            buffer[0] = 0x00; // HI Header
            buffer[1] = 0x00; // LO Header
            // Command is big-endian; for example, 0x0325 gives bytes 03 25.
            buffer[2] = (byte)((int)cmd / 256);
            buffer[3] = (byte)((int)cmd % 256);
            // Negative values keep their low 31 bits, and bit 7 of byte 4 is set. Down to
            // int.MinValue this equals 32-bit two's complement: -2 gives FF FF FF FE.
            if (param < 0) 
            {
				flag = 0x80;
				temp &= 0x7FFFFFFF;
            }
            // Least significant byte goes to buffer[7]; for example, 300 gives 00 00 01 2C.
            // Positive values wider than 32 bits keep only their low four bytes.
            for (var i = 0; i < 4; i++) {
                buffer[7-i] = (byte)(temp & 0x000000FF);
                temp /= 256;
            }
            buffer[4] |= flag;
            Send(buffer, buffer.Length);
        }
        
		/// <summary>
		/// Five-byte frame: zero header, big-endian command, then one parameter byte.
		/// </summary>
		public void SendZINGCommandAndParamByte(ZINGCommands cmd, byte param)
        {
            Logging.LogMessage(EnumLogLevel.DETAIL, "[Call]: SendZINGCommandAndParamByte()");
            Logging.LogMessage(EnumLogLevel.INFO, "ZING Request :\t" + Utility.ZingInfo(cmd) + ", param=" + param);
            int paramInt = param;
            byte[] buffer = new byte[5];
            
            if ((paramInt & 0xFFFFFF00) != 0)
            {
                //param is too big, doesn't fit in a single byte..
                Logging.LogMessage(EnumLogLevel.ERROR_REPORT, "ERROR - SendZINGCommandAndParamByte parameter out of range: " + param);
                paramInt &= 0xFF;
            }

            buffer[0] = 0x00; // HI Header
            buffer[1] = 0x00; // LO Header
            buffer[2] = (byte)((int)cmd / 256);
            buffer[3] = (byte)((int)cmd % 256);
            buffer[4] = (byte)paramInt;

            Send(buffer, buffer.Length);
        }
        
        /// <summary>
        /// Four-byte frame: zero header and big-endian command, with no parameter.
        /// </summary>
        public void SendZINGCommand(ZINGCommands cmd)
        {
            Logging.LogMessage(EnumLogLevel.DETAIL, "[Call]: SendZINGCommand()");
            Logging.LogMessage(EnumLogLevel.INFO, "ZING Request :\t" + Utility.ZingInfo(cmd));
            byte[] buffer = new byte[4];

            buffer[0] = 0x00; // HI Header
            buffer[1] = 0x00; // LO Header
            buffer[2] = (byte)((int)cmd / 256);
            buffer[3] = (byte)((int)cmd % 256);
            
            Send(buffer, buffer.Length);
        }
		
		/// <summary>
		/// Every error is logged, but the terminal hears of it only while a connect is pending.
		/// </summary>
		public void HandleError(string msg)
        {
			CommunicationObject arg = new CommunicationObject();
            tmrConnect.Stop();
            isWaitingForResponse = false;

            Logging.LogMessage(EnumLogLevel.INFO, string.Format("[Call]: sckZING_Error().  {0}", msg));
            if (flagHandleError)
            {
                arg.errMsg = msg;
        		terminal.HandleCommunicationError(arg, CommunicationType.ZING);
			}
		}
		
        /// <summary>
        /// Runs on a thread-pool thread, not the UI thread.
        /// </summary>
        private void HandleResponseTimeout(object sender, EventArgs e)
        {
            tmrResponse.Stop();
            terminal.HandleResponseTimeout(CommunicationType.ZING);
        }

        /// <summary>
        /// The flag is cleared before Disconnect ends a pending attempt, so its failing connect
        /// callback is not also reported as an error. The terminal hears only of the timeout.
        /// </summary>
        private void HandleConnectionTimeout(object sender, EventArgs e)
        {
            tmrResponse.Stop();
            tmrConnect.Stop();
            flagHandleError = false;
            Disconnect();
            terminal.HandleConnectionTimeout(CommunicationType.ZING);
        }
    }
}
