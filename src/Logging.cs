/*
 * Writes leveled, time-stamped text lines to a log file that InitializeLogging opens.
 * InitializeLogging must run before any other call, because every write locks on and uses the
 * stream it opens. LogMessage filters by level and by a message cap before formatting. Header,
 * footer and message lines all go through LogWriteLn, which flushes each line and shows write
 * failures in a message box instead of throwing.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace UpgraderPlus
{
    /// <summary>
    /// Process-wide log to one timestamped file per run; senders call it from worker and timer
    /// threads, so each line is written under a lock.
    /// </summary>
    public static class Logging
    {
        private static FileStream logFD;

        private static int logEventCount;
        private static EnumLogLevel maxLevel;

        public static void InitializeLogging(string strLocalAppDataLocation,
            string title, EnumLogLevel maxLogLevel)
        {
            logEventCount = 0;

            // The location is joined to logs directly, so it must already end with a separator;
            // the backslash check below applies to the joined directory, not to the input.
            string logDirectory = strLocalAppDataLocation + "logs";

            maxLevel = maxLogLevel;

            Directory.CreateDirectory(logDirectory);

            if (logDirectory[logDirectory.Length - 1] != '\\')
                logDirectory = logDirectory + "\\";

            string logFilePath = logDirectory + LogCreateFileName();
            // FileMode.Append creates the file when it is missing, so the File.Exists check below
            // passes and a header is written on every call; FileShare.None keeps other processes
            // from opening the file while it is held.
            logFD = File.Open(logFilePath, FileMode.Append, FileAccess.Write, FileShare.None);

            if (File.Exists(logFilePath))
            {
                LogWriteHeader(title);
            }
        }

        public static void LogMessage(EnumLogLevel enmLevel, string msg)
        {
            // Only messages that pass the level count, so after about 10000 of them nothing more is
            // logged.
            if ((enmLevel > maxLevel) || (logEventCount++ > 10000))
                return;

            LogWriteFormatted(enmLevel, msg);
        }

        public static void LogCloseFile()
        {
            logFD.Close();
        }

        private static string LogCreateFileName()
        {
            return DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + "_Upgrader.txt";
        }

        public static void LogWriteHeader(string platformName)
        {
            string date = DateTime.Now.ToString("yyyy-MM-dd");
            string time = DateTime.Now.ToString("HH-mm-ss");

            string header = platformName + ". Date: " + date + " Time: " + time;

            LogWriteLn(" ");
            LogWriteLn("**************************************************************************");
            LogWriteLn(header);
            LogWriteLn("**************************************************************************");
            LogWriteLn(" ");
        }

        public static void LogWriteFooter()
        {
            string date = DateTime.Now.ToString("yyyy-MM-dd");
            string time = DateTime.Now.ToString("dd_HH-mm-ss");

            LogWriteLn(" ");
            LogWriteLn("**************************************************************************");
            LogWriteLn("Close           Date: " + date + " Time: " + time);
            LogWriteLn("**************************************************************************");
            LogWriteLn(" ");
        }

        private static void LogWriteLn(string msg)
        {
            try
            {
                msg = msg + "\r\n";
                // GetBytes never emits the byte-order mark, so no line starts with one.
                byte[] toFile = (new UTF8Encoding(true)).GetBytes(msg);

                lock (logFD)
                {
                    logFD.Write(toFile, 0, toFile.Length);
                    // Flushing each line keeps the file complete up to the last message if the
                    // process ends abruptly.
                    logFD.Flush();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    string.Format("{0}\r\n Error Message:{1}",
                    "Error writing to log file ", ex.ToString())
                    );
            }
        }

        private static void LogWriteFormatted(EnumLogLevel enmLevel, string msg)
        {
            //not a string formatting...
            string time = DateTime.Now.ToString("HH-mm-ss");
            // Concatenating the enum prints its member name, giving lines such as
            // [HH-mm-ss,LDETAIL] text.
            LogWriteLn("[" + time + ",L" + enmLevel + "] " + msg);
        }
    }
}
