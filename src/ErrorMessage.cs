/*
 * Error texts kept as compile-time constants, so each use is copied into the calling code. Most
 * end with a space, which lets another message or a detail be appended directly; the ones ending
 * in a period with no space read as whole sentences.
 */
namespace UpgraderPlus
{
    public static class ErrorMessage
    {
        /// <summary>
        /// Connection failures, each ending in a space so an instruction can follow on the same
        /// line.
        /// </summary>
        public const string CannotConnect = "Cannot connect to terminal. ";
        public const string ConnectionTimeout = "Connection timeout. ";
        public const string Disconnected = "Disconnected from terminal. ";

        public const string UnexpectedErrorOccured = "Unexpected Error Occurred ";
        public const string IncorrectLogin = "Incorrect Username or Password! ";
        public const string NoRestoreFile = "No Restore versions available. ";
        /// <summary>
        /// The file texts end with a space where a file name or path can be appended.
        /// </summary>
        public const string CannotOpenFile = "Unable to open file ";
        public const string CannotWriteFile = "Unable to write to file ";
        public const string CannotReadFile = "Unable to read file ";
		public const string CannotFindFile = "Unable to find the binary file ";
		public const string CannotFindProgram = "Unable to find upgrade program home directory ";
		/// <summary>
		/// Ends without a trailing space, unlike its neighbours, so anything appended needs its own
		/// separator.
		/// </summary>
		public const string MoreThanOneBinary = "There is more than one binary file in the application's home directory.";

		public const string CannotOpenLogFile = "Unable to open log file ";
		public const string CannotWriteLogFile = "Error writing to log file ";
		public const string UpgradeNotPossible = "Upgrade not possible. ";
		public const string RestoreNotPossible = "Restore not possible. ";
		public const string ConflictDetected = "Release Series conflict detected. ";
		public const string ImageNotExist = "Image-file does not exist on terminal. ";
		public const string LogFileNotExist = "Log file doesn't exist. ";

		public const string UnableToReset =  "Unable to reset Talrivo terminal.";
		public const string NoResponseTo = "No response to Mem Write request.";
		public const string UpgradeFailed = "Upgrade failed. ";
		public const string RestoreFailed = "Restored failed. ";
		public const string OperationFailed = "Operation failed. ";
		
		public const string VersionRequestFailed = "Software version request failed.";
		/// <summary>
		/// Ends in a colon and a space so a failure code can follow.
		/// </summary>
		public const string FailureCode = "Failure code : ";
		public const string UpgradeNotAllowed = "You will not be allowed to upgrade software.";

        public const string NotDefaultIP = "Terminal IP address is configured as non-default ";
        public const string WrongTerminal = "Wrong Terminal type!";
        
		public const string IncompatibleUpgrader = "You are trying to use Upgrader on an incompatible terminal.";
		/// <summary>
		/// The embedded \n breaks this text onto two lines.
		/// </summary>
		public const string TerminalHasNewerFirmware = "You are trying to use this Upgrader on a terminal\n that has newer firmware than this Upgrader. ";
		public const string UseNewerUpgrader = "Please use a newer Upgrader version.";
		
		public const string PICNotFound = "Unable to find pic-binary in home directory ";
        /// <summary>
        /// The ADU texts end with a space so a name or detail can follow.
        /// </summary>
        public const string ADUNotFound = "Unable to find ADU-binary IAC ";
        public const string ADUConflict = "ADU-Type conflict. ";
        public const string GPSFailure = "GPS bypass request failure.";
        public const string UnknownZing = "Received unknown ZING response to command: ";
    }
}
