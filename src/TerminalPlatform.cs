/*
 * Abstract base for a terminal model. Subclasses handle the UI actions and the communication
 * events that senders such as ZingSender raise through its handler methods. The constructor works
 * out the home, local application data and backup folders. Configuration, UI state and platform
 * name are left for subclasses to fill and are returned through getters.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;

namespace UpgraderPlus
{
    public abstract class TerminalPlatform
    {
        public const string STR_BACKUP_FOLDER_NAME = "Backup";

        /// <summary>
        /// Only subclasses assign configuration, platformName and currStateUI; the base constructor
        /// leaves them null, so the getters return null until then.
        /// </summary>
        protected UIConfiguration configuration;
        
        protected string platformName;
        protected StateUI currStateUI;
		
        public FileStream logFD;

		public string strHomeDirectory;
        public string strBackupDirectory;
        public string strLocalAppDataLocation;
        
        /* Upgrader/Upgrader (.exe) */
        public abstract void HandleUpgradeButtonClicked(List<string> componentsSelected);
        public abstract void HandleRestoreButtonClicked(List<string> componentsSelected);
        public abstract void HandleGetVersionMenuClicked();
        public abstract void HandleResetTerminalMenuClicked();
        public abstract void HandleAboutMenuClicked(String assemblyInfo);
        public abstract void HandleUpdateIpMenuClicked();
        public abstract void HandleCommunicationError(CommunicationObject arg, CommunicationType communication);
        
        /* Modem & ZING */
        public abstract void HandleDataArrival(CommunicationObject data, CommunicationType communication);
        public abstract void HandleConnectionTimeout(CommunicationType communication);
        public abstract void HandleResponseTimeout(CommunicationType communication);
        public abstract void HandleConnectionEstablished(CommunicationType communication);
        public abstract void HandleDataSent(CommunicationObject result, CommunicationType communication);
        
        /* Constructor */
		
        public TerminalPlatform()
        {
            string processPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // The home directory is the executing assembly's folder, cut at the last directory
            // separator ('\\' on Windows, '/' under Mono on Linux).
            int position = processPath.LastIndexOf(Path.DirectorySeparatorChar);
            strHomeDirectory = processPath.Substring(0, position);

            strLocalAppDataLocation = Application.LocalUserAppDataPath;

            // The Substring above stops before the separator, so a backslash is appended here; for
            // example, an assembly at C:\Tools\Up.exe gives C:\Tools\.
            if (strHomeDirectory[strHomeDirectory.Length - 1] != '\\')
            { strHomeDirectory += "\\"; }

            if (strLocalAppDataLocation[strLocalAppDataLocation.Length - 1] != '\\')
            { strLocalAppDataLocation += "\\"; }

            // Unlike the two folders above, the backup path gets no trailing backslash, so file
            // names need a separator added.
            strBackupDirectory = strLocalAppDataLocation + STR_BACKUP_FOLDER_NAME;
        }

        /// <summary>
        /// Runs whenever the garbage collector finalizes the object, so the log file closes at no
        /// fixed time.
        /// </summary>
        ~TerminalPlatform()
        {
			Logging.LogCloseFile();
        }

        /* End of constructor */

        public StateUI GetUIState()
        {
            return currStateUI;
        }

        public UIConfiguration GetConfiguration()
        {
            return configuration;
        }

        public string GetPlatformName()
        {
            return platformName;
        }

        public void ReportProgress(int value)
        {
            try
            {
                // A null currStateUI throws here and is caught, so progress reported before a UI
                // state is set only prints a console line.
                currStateUI.UpdateProgressBar(value);
            }
            catch
            {
                Console.WriteLine("Current state uninitialized");
            }
        }
    }
}
