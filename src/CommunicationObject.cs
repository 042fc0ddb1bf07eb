/*
 * Carries one request or result between senders and the terminal: a command with two arguments,
 * raw bytes, text lines, a status and an error message.
 */
using System.Collections.Generic;

namespace UpgraderPlus
{
    public class CommunicationObject
    {
        public List<byte> data = new List<byte>();
        /// <summary>
        /// Created in the constructor, so it is never null afterwards.
        /// </summary>
        public List<string> listString;
        public string command = string.Empty;
        public string arg1 = string.Empty;
        public string arg2 = string.Empty;
        public string status = string.Empty;
        public string errMsg = string.Empty;

        public CommunicationObject()
        {
            data = new List<byte>();
            command = string.Empty; arg1 = string.Empty; arg2 = string.Empty; status = string.Empty; errMsg = string.Empty;
            listString = new List<string>();
        }
    }
}
