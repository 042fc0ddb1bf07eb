/*
 * User instruction texts for prompts and failure dialogs, kept as constants: what to check,
 * restart, close or retry. Most end in a space or a closing punctuation mark. The ones ending in a
 * colon and a space expect a value, such as a release name or an address, appended right after.
 */
namespace UpgraderPlus
{
    public static class InstructionMessage
    {
        /// <summary>
        /// Ends with 'order ' and a space, so the steps can follow on the same line.
        /// </summary>
        public const string PleaseDoTheFollowing = "Please perform the following steps in the order ";
        public const string PleaseConfirmSelection = "Please confirm your selection ";
        /// <summary>
        /// Ends in a colon and a space so the release name is appended directly.
        /// </summary>
        public const string DoYouWantToRestoreThis = "Do you want to proceed Restoring the Release: ";
        /// <summary>
        /// Ends with a question mark and a space, so the list of selected items can follow.
        /// </summary>
        public const string DoYouWantToUpgradeThese = "Do you want to proceed upgrading the following items? ";

        public const string RestartUpgrader = "Close and restart Upgrader. ";
        public const string GoToMenuSoftwareVersion = "Select the menu: 'Tools -> Get Software Version' to check terminal connectivity.";
        public const string ProceedIfConnected = "Continue if connectivity is alright.";
        public const string CheckIP = "Please check and configure the correct terminal's IP address 'Tools -> Configure Modem Interface";
        public const string TryAgain = "Click 'OK' and try again. ";
        public const string EnterIP = "Please enter terminal's IP address.";
        public const string ExitOtherApplication = "Please exit all other Applications before reattempting Upgrade. ";
        public const string DoYouWantToCloseApplication = "Do you want to Close the Upgrader now? ";
        public const string RetryOperation = "Please retry operation. ";
        public const string RepeatProcess = "Repeat upgrade process. ";
        /// <summary>
        /// Ends in a colon and a space so the default address, such as Settings.Default.TerminalIP,
        /// can be appended.
        /// </summary>
        public const string UseDefaultIP = "Re-attempt using the default IP address: ";
        
        public const string InstallProgram = "Please install the upgrade program on this Computer.";
        /// <summary>
        /// Parenthesised and ending with a space, so it can be added to the end of any other
        /// message.
        /// </summary>
        public const string SeeLogForDetails = "(See log file for details.) ";
        public const string PowerCycleTerminal = "Please power cycle the Talrivo terminal manually.";
        public const string RestartTerminal = "Power down and power up the terminal.";
        public const string CheckPower = "Make sure terminal is Powered up.";
        public const string CheckCable = "Check all cable connections.";
        public const string CheckConnection = "Please check connection";
        public const string CheckAllConnection = "Please recheck all terminal connections.";
        public const string EnsurePluggedToPowerSource = "Make sure the terminal has DC-power cord connected. ";
        public const string EnsureNoBattery = "Make sure the Battery is NOT connected. ";
        public const string EnsureNoConnection = "Make sure there is other no active Telnet session to the TE.";
        public const string PowerUpTerminal = "Power-up the terminal manually by pressing the Power-button. ";
        public const string WaitForTerminal = "Wait until the the unit is Powered up. ";
        public const string ClickOKWhenUp = "Click 'OK' to continue when the unit is up. ";
        public const string ConnectCorrectTerminal = "Please Connect Correct Talrivo terminal and try again.";
        public const string ContactTechnicalSupport = "If it fails again, contact technical support.";
        /// <summary>
        /// Ends with an exclamation mark and a space, so a following instruction can be joined
        /// directly.
        /// </summary>
        public const string DoNotInterrupt = "Please Do Not Interrupt ! ";
        public const string PleaseWait = "Please wait...";
        public const string EnsureOneBinary = "Please make sure there is only one binary file in the directory.";
        public const string CloseActiveTelnetConnection = "Please Close all active Telnet connections to terminal. ";
        /// <summary>
        /// ManualRestartAfterPICUpgrade and RemoveBatteryAndRetry are full sentences ending with a
        /// space, ready to be chained into one notice.
        /// </summary>
        public const string ManualRestartAfterPICUpgrade = "The user needs to manually Power-up the Unit following the PIC Upgrade when prompted. ";
        public const string RemoveBatteryAndRetry = "Remove the Battery and retry the PIC Upgrade. ";
        /// <summary>
        /// Ends with 'in ' so a folder path completes the sentence.
        /// </summary>
        public const string PICCopyFile = "Please copy PIC file in ";
    }
}
