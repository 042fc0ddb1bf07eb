/*
 * Runs FTP operations against one host and holds the common state for socket-based senders.
 * CommandSender keeps the socket, host, port and terminal that its subclasses drive. UpdateHost
 * only stores the new host, so it takes effect on the next request or connect.
 * FtpSender.BeginExecute runs Execution on a background thread. Execution starts a one-shot timer,
 * performs the operation the command string names, and hands the CommunicationObject to the
 * terminal's HandleDataSent, with errMsg holding NO_ERROR or the exception text. Download, Upload
 * and Delete block instead and return that text to their caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace UpgraderPlus
{
    public abstract class CommandSender
    {
        /// <summary>
        /// sock, hostName, port and terminal are set by each subclass constructor; subclasses parse
        /// hostName as an IP address when they connect, not when it is stored.
        /// </summary>
        protected Socket sock;
        protected string hostName;
        protected int port;
        protected TerminalPlatform terminal;

        public void UpdateHost(string newIP)
        {
            hostName = newIP;
        }

        ///<summary>
        ///Returns the status of the TCP socket. If connection is dropped, returns false.
        ///</summary>
        public bool IsConnected()
        {
            // Socket.Connected reflects the state as of the last send, receive or connect, so a
            // peer that vanished silently still reads as connected until the next I/O fails; a
            // null sock throws here.
            return sock.Connected;
        }

        /// <summary>
        /// TelnetSender sends the first data_len bytes of data; ConnectionTest throws
        /// NotSupportedException.
        /// </summary>
        public abstract void Send(byte[] data, int data_len);

        protected abstract void Receive();
    }
    /// <summary>
    /// One credential pair, one timer and one request field serve every Execution call on an
    /// instance, so HandleRequestTimeout aborts whichever request was stored last.
    /// </summary>
    public class FtpSender
    {
        public TcpClient socket;
        public string hostName;
        public int port;
        private string username;
        private string password;
        private FtpWebRequest request;
        private FtpWebResponse response;
        private TerminalPlatform terminal;
        /// <summary>
        /// Milliseconds the timer waits for the server's first reply in Execution, that is 6.5
        /// seconds.
        /// </summary>
        public const int FTP_TIMEOUT_INTERVAL = 6500;
        private const string NO_ERROR = "NO ERROR";
        private System.Timers.Timer tmrFTPReq;
        private System.Threading.Thread receiveThread;

        public FtpSender(string host, string uname, string paswd, TerminalPlatform term)
        {
            this.hostName = host;
            this.username = uname;
            this.password = paswd;
            terminal = term;

            tmrFTPReq = new System.Timers.Timer();
            // With AutoReset false the timer fires once per Start, so each started wait raises at
            // most one timeout.
            tmrFTPReq.AutoReset = false;
            tmrFTPReq.Interval = FTP_TIMEOUT_INTERVAL;
            tmrFTPReq.Elapsed += HandleRequestTimeout;
        }
        public void UpdateHost(string newHost)
        {
            this.hostName = newHost;
        }
        public void Execution(CommunicationObject args)
        {
            // Parsing happens before the timer starts and outside the try, so an unknown command
            // name throws ArgumentException out of Execution with no terminal callback at all.
            var command = (FTPOperations)(Enum.Parse(typeof(FTPOperations), args.command));
            string uri = string.Empty;
            string remotePath = string.Empty, localPath = string.Empty;
            StreamReader responseReader;
            // returnArg is the same object as args, not a copy, so results and status lines land
            // in the caller's object.
            CommunicationObject returnArg = args;
            returnArg.errMsg = NO_ERROR;

            // Timer covers only the wait for the server's first response; each case stops it once
            // GetResponse or GetRequestStream returns, and DELETE restarts it for each file.
            tmrFTPReq.Start();
            try
            {
                switch (command)
                {
                    
                    case FTPOperations.READ:
                        uri = BuildURI(args.arg1);
                        request = (FtpWebRequest)WebRequest.Create(uri);
                        request.Method = WebRequestMethods.Ftp.DownloadFile;
                        request.Credentials = new NetworkCredential(username, password);
                        request.KeepAlive = false;
                        response = (FtpWebResponse)request.GetResponse();
                        tmrFTPReq.Stop();
                        responseReader = new StreamReader(response.GetResponseStream());
                        // The whole response body is read as text into status, decoded as UTF-8
                        // unless a byte-order mark says otherwise.
                        returnArg.status = responseReader.ReadToEnd();
                        responseReader.Close();
                        response.Close();
                        break;
                    case FTPOperations.LIST:
                        uri = BuildURI(args.arg1);

                        request = (FtpWebRequest)WebRequest.Create(uri);
                        request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                        request.KeepAlive = false;
                        request.Credentials = new NetworkCredential(username, password);

                        response = (FtpWebResponse)request.GetResponse();
                        tmrFTPReq.Stop();
                        responseReader = new StreamReader(response.GetResponseStream());

                        // Splitting only on \n leaves any \r at the end of each entry;
                        // RemoveEmptyEntries drops the empty piece after a final newline. Entries
                        // are appended after whatever listString already holds.
                        string[] tempString = responseReader.ReadToEnd().Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string str in tempString)
                        {
                            returnArg.listString.Add(str);
                        }
                        responseReader.Close();
                        response.Close();

                        break;

                    case FTPOperations.DELETE:
                        
                        // Only the targets passed in: the status lines added below are not deleted.
                        for (int i = 0, count = args.listString.Count; i < count; i++)
                        {
                            string target = args.listString[i];
                            // Entries without a slash are skipped silently and produce no status
                            // line.
                            if (target.Contains("/"))
                            {
                                uri = BuildURI(target);

                                request = (FtpWebRequest)WebRequest.Create(uri);
                                request.Method = WebRequestMethods.Ftp.DeleteFile;
                                request.KeepAlive = false;
                                request.Credentials = new NetworkCredential(username, password);

                                // Each delete gets its own FTP_TIMEOUT_INTERVAL.
                                tmrFTPReq.Stop();
                                tmrFTPReq.Start();
                                // A failed delete throws out of the loop, so later targets are not
                                // attempted and the exception text replaces NO_ERROR.
                                FtpWebResponse tempResponse = (FtpWebResponse)request.GetResponse();
                                returnArg.listString.Add("Delete status: " + tempResponse.StatusDescription);
                                tempResponse.Close();
                            }
                        }
                        tmrFTPReq.Stop();
                        break;

                    case FTPOperations.PUT:
                        remotePath = args.arg1;
                        localPath = args.arg2;

                        // For PUT, arg1 is the remote path and arg2 the local file.
                        uri = BuildURI(remotePath);
                        request = (FtpWebRequest)WebRequest.Create(uri);
                        request.Method = WebRequestMethods.Ftp.UploadFile;
                        request.Credentials = new NetworkCredential(username, password);
                        request.KeepAlive = false;
                        // The local file is opened before GetRequestStream, so if it cannot be
                        // opened no data channel is set up.
                        FileStream fs = File.OpenRead(localPath);
                        // The timer covers only opening the upload channel; the copy loop below
                        // has no time limit.
                        Stream ftpStream = request.GetRequestStream();
                        tmrFTPReq.Stop();
                        byte[] buffer = new byte[5120];
                        int totalLen = 0;
                        int readBytes;
                        while ((readBytes = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            ftpStream.Write(buffer, 0, readBytes);
                            totalLen += readBytes;

                            // The long cast keeps totalLen * 100 from overflowing int for files
                            // over about 21 MB; for example, 5120 of 20480 bytes gives 25. An
                            // empty file never enters the loop, so fs.Length is never zero here.
                            long percent = (long)totalLen * 100 / fs.Length;
                            terminal.ReportProgress((int)percent);
                        }
                        fs.Dispose();
                        ftpStream.Dispose();
                        // GetResponse after the request stream is closed completes the upload and
                        // reads the server's final status; a rejected transfer throws here.
                        response = (FtpWebResponse)request.GetResponse();
                        response.Close();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // A request that fails before its case stops the timer must not time out later.
                tmrFTPReq.Stop();
                returnArg.errMsg = ex.ToString();
            }

            // Reached after success and after any caught failure; errMsg tells the two apart.
            terminal.HandleDataSent(returnArg, CommunicationType.FTP);
        }

        public void BeginExecute(CommunicationObject args)
        {
            // Each call starts a new background thread and overwrites receiveThread; background
            // threads do not keep the process alive.
            receiveThread = new System.Threading.Thread(() => Execution(args));
            receiveThread.IsBackground = true;
            receiveThread.Start();
        }

        private void HandleRequestTimeout(object sender, EventArgs e)
        {
            tmrFTPReq.Stop();
            // Abort makes the blocked GetResponse or GetRequestStream in Execution throw, so
            // Execution still finishes and calls HandleDataSent with the error text, and the
            // terminal hears of the same request twice.
            request.Abort();
            terminal.HandleConnectionTimeout(CommunicationType.FTP);            
        }

        /// <summary>
        /// Stops the request timer and reports arg to the terminal as an FTP communication error.
        /// </summary>
        private void HandleError(CommunicationObject arg)
        {
            tmrFTPReq.Stop();
            terminal.HandleCommunicationError(arg, CommunicationType.FTP);
        }

        /**
          * FtpConnectionSetup
          * @brief - Connect to FTP server and prepare for file transfer
          * @param - NONE
          * @return - false on failure to connect to server
          */
        public bool FtpConnectionSetup()
        {
            try
            {
                Logging.LogMessage(EnumLogLevel.DETAIL, "[Call]: FtpConnectionSetup");

                FtpWebRequest ftpRequest;
                // The probe asks for the working directory at the root and closes the response;
                // tmrFTPReq is not used, so the wait is bounded only by FtpWebRequest's own
                // timeout.
                ftpRequest = (FtpWebRequest)WebRequest.Create(String.Format("ftp://{0}/", this.hostName));
                ftpRequest.Credentials = new NetworkCredential(this.username, this.password);
                ftpRequest.KeepAlive = false;
                ftpRequest.Method = WebRequestMethods.Ftp.PrintWorkingDirectory;
                ftpRequest.GetResponse().Close();

                return true;
            }
            catch (Exception ex)
            {
                Logging.LogMessage(EnumLogLevel.INFO,
                    String.Format("FTP Connection error. Error message: {0}", ex.ToString()));

                return false;
            }
        }

        public string Download(string source, string destination)
        {
            Logging.LogMessage(EnumLogLevel.DETAIL,
                    String.Format("Downloading {0} to {1}", source, destination));

            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Credentials = new NetworkCredential(this.username, this.password);
                    // DownloadData holds the entire file in memory before anything is written, so
                    // a failed download creates no destination file; File.Create then overwrites
                    // any existing one.
                    byte[] responseData = client.DownloadData(this.BuildURI(source));
                    using (FileStream fileData = File.Create(destination))
                    {
                        fileData.Write(responseData, 0, responseData.Length);
                        fileData.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                tmrFTPReq.Stop();
                return ex.ToString();
            }
            return NO_ERROR;
        }

        public string Upload(string source, string destination)
        {
            string sourceURI = source;

            string destinationURI = this.BuildURI(destination);

            Logging.LogMessage(EnumLogLevel.DETAIL,
                    String.Format("Uploading {0} to {1}", source, destination));
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Credentials = new NetworkCredential(this.username, this.password);
                    // UploadFile takes the destination URI first and the local path second; only
                    // WebException is caught, so any other exception reaches the caller.
                    client.UploadFile(destinationURI, sourceURI);
                }
            }
            catch (WebException ex)
            {
                return ex.ToString();
            }
            return NO_ERROR;
        }

        public string Delete(string target)
        {
            try
            {
                Logging.LogMessage(EnumLogLevel.DETAIL,
                        String.Format("Deleting {0}", target));

                string targetURI = this.BuildURI(target);
                // Unlike the DELETE case in Execution, this uses no timer and accepts a path with
                // or without a slash.
                FtpWebRequest deleteRequest = (FtpWebRequest)WebRequest.Create(targetURI);

                deleteRequest.Method = WebRequestMethods.Ftp.DeleteFile;

                deleteRequest.KeepAlive = false;
                deleteRequest.Credentials = new NetworkCredential(this.username, this.password);
                ((FtpWebResponse)deleteRequest.GetResponse()).Close();
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return NO_ERROR;
        }

        private string BuildURI(string suffix)
        {
            // An empty suffix throws IndexOutOfRangeException here.
            if (suffix[0] != '/')
            {
                suffix = "/" + suffix;
            }
            return "ftp://" + this.hostName + "/%2F" + suffix;
        }
    }
}
