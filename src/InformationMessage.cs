/*
 * Progress and status texts for connecting, preparing, upgrading, restoring and resetting the
 * terminal, kept as constants. Nearly all end with a space or an ellipsis so they can be joined
 * with other messages or detail text. The few that end with a bare period or exclamation mark read
 * as finished sentences.
 */
namespace UpgraderPlus
{
    public static class InformationMessage
    {
        /// <summary>
        /// Ends in a colon and a space, so a list of reasons can follow on the same line.
        /// </summary>
        public const string HereAreTheReasons = "Reasons for failure: ";
        public const string OperationCancelled = "Operation cancelled";
        public const string UpgradeMayContinue = "Upgrade process may be continued if connectivity to the terminal is restored. ";
        public const string NoConfiguration = "No configuration found! ";
        public const string ApplicationExits = "Application will exit. ";
        public const string InitializationSuccessful = "Upgrader Initialization Successful. ";
        /// <summary>
        /// Ends in 'version ' so the release name is appended directly after it; UpgradingVersion
        /// below follows the same rule.
        /// </summary>
        public const string RestoringVersion = "Restoring Talrivo terminal with version ";
        public const string UpgradingVersion = "Upgrading Talrivo terminal with version ";
        public const string PreparingForUpgrade = "Preparing Terminal FileSystem for Upgrade.. ";
        public const string CleaningUp = "Cleaning up obsolete files";
        public const string BackingUp = "Backing up current Release ...";
        public const string BackupSuccessful = "Release Backup Successful !";
        public const string CheckingReadiness = "Checking Terminal Readiness ...";
        public const string WaitingForReadiness = "Waiting for Terminal Readiness ...";
        public const string RetrievingVersion = "Retrieving terminal software version. ";
        public const string VersionRetrieved = "Software version successfully retrieved. ";
        /// <summary>
        /// Texts ending in 'Wait... ' leave room for further text after the ellipsis.
        /// </summary>
        public const string UploadingSoftware = "Uploading software! Wait... ";
        public const string UpgradeCompleted = "Upgrade completed! ";
        public const string UpgradeInProgress = "Upgrade in Progress ... ";
        public const string UploadSuccess = "Successfully uploaded! Wait... ";
        public const string RestoreSuccess = "Successfully restored! Wait... ";
        public const string Connecting = "Connecting... ";
        public const string Connected = "Connected! ";
        public const string CheckingConnection = "Checking connection... ";
        public const string Attempting = "Attempting Upgrade ";
        public const string UpgradeBlocked = "Upgrade blocked. ";
        public const string Continuing = "Continuing Upgrade ";
        /// <summary>
        /// Ends with a space so an instruction such as a restart step can follow.
        /// </summary>
        public const string UpgradeAfterRestart = "Upgrade will continue after Restart. ";
        public const string RecoveringImage = "Recovering Image. ";
        public const string UploadingImage = "Uploading Image file... ";
        public const string DownloadingImage = "Downloading terminal Image to PC...";
        public const string DiskReady = "Terminal Disk ready. ";
        public const string StackReady = "Terminal Protocol Stack ready. ";
        public const string ReceivedRelaseInfo = "Received Release Information. ";
        /// <summary>
        /// Restarting and Resetting end with an ellipsis and a space, so a following instruction
        /// can be joined directly.
        /// </summary>
        public const string Restarting = "Terminal is restarting... ";
        public const string Resetting = "Resetting terminal... ";
        public const string RetryVersionRequest = "Retry Software version request. ";
        /// <summary>
        /// Unlike its neighbours, this text has no trailing space or period, so appended text needs
        /// its own separator.
        /// </summary>
        public const string TerminalMayNotWork = "Upgrader functions may not work as intended";
        public const string ProceedWithCaution = "Proceed with caution. ";
        public const string CannotClose = "Application cannot be closed! ";
        /// <summary>
        /// These two PIC texts are complete sentences with trailing spaces, so they can be joined
        /// one after another into a single notice.
        /// </summary>
        public const string TerminalDisplaysNoSW = "The unit may display 'No Software' momentarily during the PIC Upgrade process. ";
        public const string TerminalNoRestart = "The Terminal DOES NOT automatically restart after PIC Upgrade. ";
        public const string BatteryDetected = "Battery detected. ";
        public const string PreparingForPICUpgrade = "Preparing for PIC-Upgrade... ";
        public const string UpgradingADU = "Upgrading ADU Firmware ...";
        public const string ADUGetFlashInfo = "Getting ADU Flash Manager unit info ...";
        public const string RestartBeforePICReflash = "Restart terminal prior to PIC reflash.";
        public const string SendingPICReflash = "Sending PIC reflash command.";
        public const string FetchingPICInfo = "Fetching PIC Release Info ...";
        /// <summary>
        /// RetrievingBinFiles ends with two dots and RetrievingWLAN with three, and neither has a
        /// trailing space.
        /// </summary>
        public const string RetrievingBinFiles = "Retrieving list of binary files..";
        public const string RetrievingWLAN = "Retrieving WLAN version info...";
    }
}
