/*
 * Static, stateless helpers. They decode a signed 32-bit big-endian value and a zero-terminated
 * string from a byte list, and turn command and state enum values into their names. They also
 * render strings with control characters made visible, delete a local file and end the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace UpgraderPlus
{
    public static class Utility
    {
        /// <summary>
        /// Convert 4 bytes of list to Long value
        /// </summary>
        /// <param name="byteBuffer">List of bytes</param>
        /// <param name="offset">startign offset</param>
        public static long Convert4BytesToLong(List<byte> byteBuffer, int offset)
        {
            long result;
            bool isNegative;
            // Reads four bytes at offset as a big-endian two's-complement value. The top bit is
            // set aside, the other 31 bits are built a byte at a time, and 2147483648 is
            // subtracted when the top bit was set. For example, FF FF FF FE gives 2147483646 minus
            // 2147483648, which is -2, and 00 00 01 00 gives 256. Fewer than four bytes from
            // offset throws ArgumentOutOfRangeException.
            if (byteBuffer[offset] >= 0x80)
            {
                isNegative = true;
            }
            else
            {
                isNegative = false;
            }

            result = byteBuffer[offset] & 0x7F;
            for (int ii = 1; ii <= 3; ++ii)
                result = result * 256 + byteBuffer[offset + ii];

            if (isNegative == true)
                result -= 2147483648;
            return result;
        }
        /// <summary>
        /// Convert list of byte to string
        /// </summary>
        /// <param name="byteBuffer">List of byte</param>
        /// <param name="byteCount">Valid bytes in byteBuffer</param>
        /// <param name="offset">offset value</param>
        public static string ConvertBytesToString(List<byte> byteBuffer, long byteCount, int offset)
        {
            string result = string.Empty;

            bool stringTerminated = false;
            // Reads at most byteCount bytes from offset and stops copying at the first zero byte;
            // after that the loop reads nothing, so the list need not extend past the terminator.
            // Each byte becomes the char with the same code: 'O','K',0,'X' with byteCount 4 gives
            // OK, and a byteCount of 0 or less gives an empty string.
            for (int i = 1; i <= byteCount; ++i)
            {
                if (stringTerminated == false)
                {
                    if(byteBuffer[offset] != 0)
                        result += ((char)byteBuffer[offset]).ToString();
                    else
                        stringTerminated = true;
                }
                ++offset;
            }

            return result;
        }

        /// <summary>
        /// Search and replace the specified string in given source string.
        /// </summary>
        /// <param name="strSource">Input string, in which modification has to be done.</param>
        /// <param name="strSearchFor">Search for this string.</param>
        /// <param name="strReplaceWith">Replace searched string with this</param>
        /// <returns>Modified input string</returns>
        public static string SearchAndReplace(string strSource, string strSearchFor,
            string strReplaceWith)
        {
            // String.Replace changes every occurrence using ordinal comparison; an empty search
            // string throws ArgumentException.
            return strSource.Replace(strSearchFor, strReplaceWith);
        }

        public static string CurrentUpgradeState(FTPCommands st)
        {
            // Each listed member returns its own name; any other value gives ERR: UNKNOWN.
            switch (st)
            {
                case FTPCommands.GET_IMG_CMD:
                    return "GET_IMG_CMD";

                case FTPCommands.SEARCH_ALL_BIN_FILE:
                    return "SEARCH_ALL_BIN_FILE";

                case FTPCommands.CD_TO_BIN_FOLDER:
                    return "CD_TO_BIN_FOLDER";

                case FTPCommands.DELETE_OLD_BIN_FILE:
                    return "DELETE_OLD_BIN_FILE";

                case FTPCommands.CLS_INI_PROCEED_RAWFTP:
                    return "CLS_INI_PROCEED_RAWFTP";

                case FTPCommands.CLOSE_CONNECTION:
                    return "CLOSE_CONNECTION";

                case FTPCommands.GET_LOG_CMD:
                    return "GET_LOG_CMD";

                case FTPCommands.UPGRADE_PIC_SA_CMD:
                    return "UPGRADE_PIC_SA_CMD";

                default:
                    return "ERR: UNKNOWN";
            }
        }

        public static string ZingInfo(ZINGCommands cmd)
        {
            switch (cmd)
            {

                case ZINGCommands.RESET_DONE:
                    return "RESET_DONE";

                case ZINGCommands.VERSION_CMD:
                    return "VERSION_CMD";

                case ZINGCommands.RESET_CMD:
                    return "RESET_CMD";

                case ZINGCommands.GPS_BYPASS_MODE_CMD:
                    return "GPS_BYPASS_MODE_CMD";

                case ZINGCommands.GPS_TEST_DATA_CMD:
                    return "GPS_TEST_DATA_CMD";

                case ZINGCommands.CHKDSK_CMD:
                    return "CHKDSK_CMD";

                case ZINGCommands.HALT_GPRS_STACK:
                    return "HALT_GPRS_STACK";

                case ZINGCommands.PIC_REL_INFO:
                    return "PIC_REL_INFO";

                case ZINGCommands.WLAN_VERSION_REQ:
                    return "WLAN_VERSION_REQ";

                default:
                    // Concatenating cmd prints its member name when the value is defined and its
                    // number otherwise.
                    return "Unknown(ID= " + cmd + ")";
            }
        }

        public static string ZingInfo(ZINGResponses cmd)
        {
            switch (cmd)
            {

                case ZINGResponses.VERSION_RESPONSE:
                    return "VERSION_RESPONSE";

                case ZINGResponses.RESET_RESPONSE:
                    return "RESET_RESPONSE";

                case ZINGResponses.GPS_BYPASS_MODE_RESPONSE:
                    return "GPS_BYPASS_MODE_RESPONSE";

                case ZINGResponses.GPS_TEST_DATA_RESPONSE:
                    return "GPS_TEST_DATA_RESPONSE";

                case ZINGResponses.CHKDSK_RESPONSE:
                    return "CHKDSK_RESPONSE";

                case ZINGResponses.HALT_GPRS_STACK_RESPONSE:
                    return "HALT_GPRS_STACK_RESPONSE";

                case ZINGResponses.PIC_REL_INFO_CNF:
                    return "PIC_REL_INFO_CNF";

                case ZINGResponses.WLAN_VERSION_CNF:
                    return "WLAN_VERSION_CNF";

                default:
                    return "Unknown(ID= " + cmd + ")";
            }
        }

        public static string Util_SwUpgPrepStateString(EnumUpgradePrepState st)
        {
            switch (st)
            {
                case EnumUpgradePrepState.UPG_PREP_IDLE:
                    return "UPG_PREP_IDLE";
                case EnumUpgradePrepState.UPG_PREP_FS_READY:
                    return "UPG_PREP_FS_READY";
                case EnumUpgradePrepState.UPG_PREP_STACK_READY:
                    return "UPG_PREP_STACK_READY";
                case EnumUpgradePrepState.UPG_PREP_ALL_DONE:
                    return "UPG_PREP_ALL_DONE";
                case EnumUpgradePrepState.UPG_PREP_INVALID:
                    return "UPG_PREP_INVALID";
            }
            // Values with no case fall through to INVALID, which differs from the UPG_PREP_INVALID
            // text of the named invalid member.
            return "INVALID";
        }

        public static string Util_UpgStateString(EnumUpgradeState st)
        {
            switch (st)
            {
                case EnumUpgradeState.UPG_STATE_IDLE:
                    return "UPG_STATE_IDLE";
                case EnumUpgradeState.UPG_STATE_BIN_DONE:
                    return "UPG_STATE_BIN_DONE";
                case EnumUpgradeState.UPG_STATE_PIC_DONE:
                    return "UPG_STATE_PIC_DONE";
                case EnumUpgradeState.UPG_STATE_INVALID:
                    return "UPG_STATE_INVALID";
            }
            return "INVALID";
        }

        public static string Util_PicUpgStateString(EnumPicUpgradeState st)
        {
            switch (st)
            {
                case EnumPicUpgradeState.PIC_UPG_STATE_PREP_INIT_CONNECT:
                    return "PIC_UPG_STATE_PREP_INIT_CONNECT";

                case EnumPicUpgradeState.PIC_UPG_STATE_PREP_UNAME_SENT:
                    return "PIC_UPG_STATE_PREP_UNAME_SENT";

                case EnumPicUpgradeState.PIC_UPG_STATE_PREP_PASSWD_SENT:
                    return "PIC_UPG_STATE_PREP_PASSWD_SENT";

                case EnumPicUpgradeState.PIC_UPG_STATE_PREP_LOGGEDIN:
                    return "PIC_UPG_STATE_PREP_LOGGEDIN";

                case EnumPicUpgradeState.PIC_UPG_STATE_PREP_CHK_IMG:
                    return "PIC_UPG_STATE_PREP_CHK_IMG";

                case EnumPicUpgradeState.PIC_UPG_STATE_PREP_BKUP_IMG:
                    return "PIC_UPG_STATE_PREP_BKUP_IMG";

                case EnumPicUpgradeState.PIC_UPG_STATE_PREP_CREATE_XIMG:
                    return "PIC_UPG_STATE_PREP_CREATE_XIMG";

                case EnumPicUpgradeState.PIC_UPG_STATE_PREP_REBOOT:
                    return "PIC_UPG_STATE_PREP_REBOOT";

                case EnumPicUpgradeState.PIC_UPG_STATE_INIT_CONNECT:
                    return "PIC_UPG_STATE_INIT_CONNECT";

                case EnumPicUpgradeState.PIC_UPG_STATE_UNAME_SENT:
                    return "PIC_UPG_STATE_UNAME_SENT";

                case EnumPicUpgradeState.PIC_UPG_STATE_PASSWD_SENT:
                    return "PIC_UPG_STATE_PASSWD_SENT";

                case EnumPicUpgradeState.PIC_UPG_STATE_LOGGEDIN:
                    return "PIC_UPG_STATE_LOGGEDIN";

                case EnumPicUpgradeState.PIC_UPG_STATE_RECOVER_IMG:
                    return "PIC_UPG_STATE_RECOVER_IMG";

                case EnumPicUpgradeState.PIC_UPG_STATE_REFLASH_SENT:
                    return "PIC_UPG_STATE_REFLASH_SENT";

                case EnumPicUpgradeState.PIC_UPG_STATE_WAIT_RESET:
                    return "PIC_UPG_STATE_WAIT_RESET";
            }
            return "INVALID";
        }

        public static void DeleteLocalFile(string path)
        {
            // File.Exists is false for a missing file or an inaccessible path, so such paths are
            // skipped without an error.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public static string DataDump(string data, int dataLen)
        {
            string strRet = string.Empty;
            int c;

            // dataLen must not exceed data.Length or indexing throws; a smaller dataLen dumps only
            // a prefix.
            for (int i = 0; i < dataLen; ++i)
            {
                c = data[i];

                // Printable ASCII passes through unchanged. CR, LF, tab and ESC get names, and any
                // other character becomes its unpadded hex code, so OK\r\n gives OK<cr><lf> and
                // char 7 gives <0x7>.
                if (c >= 32 && c <= 126)
                {
                    strRet += data[i];
                }
                else if (c == 13)
                {
                    strRet += "<cr>";
                }
                else if (c == 10)
                {
                    strRet += "<lf>";
                }
                else if (c == 9)
                {
                    strRet += "<tab>";
                }
                else if (c == 27)
                {
                    strRet += "<esc>";
                }
                else
                {
                    strRet += "<0x" + c.ToString("X") + ">";
                }
            }
            return strRet;
        }

        public static string DataIn(string data, int dataLen)
        {
            return "<< IN :" + DataDump(data, dataLen);
        }

        public static string DataOut(string data, int dataLen)
        {
            return ">> OUT :" + DataDump(data, dataLen);
        }

        public static void ExitApplication()
        {
            // Application.MessageLoop is true only on a thread that runs a message loop, so a call
            // from a worker or timer thread takes the Environment.Exit branch even in a forms
            // application. That branch ends the process at once with exit code 1.
            if (Application.MessageLoop)
            {
                // WinForms app
                Application.Exit();
            }
            else
            {
                // Console app
                System.Environment.Exit(1);
            }
        }
    }
}
