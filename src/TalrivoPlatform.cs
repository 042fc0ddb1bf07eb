using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Timers;

namespace UpgraderPlus
{
    /// <summary>
    /// Upgradable Talrivo IP+ Platform
    /// </summary>
    public class TalrivoPlatform : TerminalPlatform
    {
        #region STATIC-CONSTANT VARIABLES

        // ---- CONSTANTS ----

        public const string COMPANY = "Lannenex";
        public const string SOFTWARE = "Software"; //BIN
        public const string PIC = "PIC";
        public const string ADU = "ADU";
        public const string TERMINAL_TITLE = "Talrivo IP+ Upgrader";
        public const string TERMINAL_PLATFORM_NAME = "Talrivo IP+ Upgrader";
        public const string TERMINAL_BUILD_DATE = "08/08/2018";
        public static readonly string TERMINAL_DEFAULT_IP = Properties.Settings.Default.TerminalIP;
        public const string TERMINAL_LOGO_NAME = "ip_plus_logo.jpg";
        public const string BINARY_PREFIX = "thip2_";
        public const string BINARY_PATTERN = BINARY_PREFIX + "*.bin";
        public const string BUILD_DATE_TIME = "2018-03-17";

        public const string USERNAME = "dslp";
        public const string PASSWORD = "YOUR_TERMINAL_PASSWORD";
        public const string USERNAME_PROMPT = "Username:";
        public const string VXWORKS_BSP2C = "[BSP 2C]";
        public const string VXWORKS_BSP2A = "[BSP 2A]";
        public const string BSP_USERNAME_PROMPT = "Username:";
        public const string PASSWORD_PROMPT = "Password:";


        public const string PIC_BINARY_NAME = "pic.s19"; //Use for uploading Pic Binary
        public const string TARGET_PIC_BIN = "/tffs0/" + PIC_BINARY_NAME;
        public const string FACTORY_MODE_FILE_NAME = "factory.txt";
        public const string PIC_FILE_NAME = "PIC*.s19";
        public const string BACKUP_IMAGE = "uimage.txt";
        public const string UNAVAILABLE = "UNAVAILABLE";
        public const string UNKNOWN = "UNKNOWN";
        public const string CHECK_CONNECTION_MSG = "Cannot connect to terminal. " + "\r\n" +
                                                    "- Make sure terminal is Powered up." + "\r\n" +
                                                    "- Check all cable connections." + "\r\n" +
                                                    "- Select the menu: 'Tools -> Get Software Version' to check terminal connectivity." + "\r\n" +
                                                    "- Continue if connectivity is alright." + "\r\n";
        public const string RESET_MODEM_AND_UPGRADER = "Power down and power up the terminal." + "\r\n" +
                                                    "Select the menu: 'Tools -> Get Software Version' to check terminal connectivity." + "\r\n" +
                                                    "Close and restart Upgrader.  if error repeats.";
        public const string CHECK_CONNECTION_AND_RESET = "Check all cable connections." + "\r\n" +
                                                    "Please check and configure the correct terminal's IP address 'Tools -> Configure Modem Interface" + "\r\n" +
                                                    "Power down and power up the terminal." + "\r\n" +
                                                    "Select the menu: 'Tools -> Get Software Version' to check terminal connectivity." + "\r\n" +
                                                    "Close and restart Upgrader.  if error repeats.";
        public const string PIC_UPGRADE_WARNING =
                "WARNING: " + "\n" +
                "- Make sure the terminal has DC-power cord connected. " + "\r\n" +
                "- Make sure the Battery is NOT connected.  " + "\r\n" +
                "- Please Close all active Telnet connections to terminal. " + "\r\n" +
                "\r\n" +
                "Note: " + "\n" +
                " - The unit may display 'No Software' momentarily during the PIC Upgrade process. " + "\r\n" +
                " - The Terminal DOES NOT automatically restart after PIC Upgrade. " + "\r\n";

        public const string NEW_PIC_UPGRADE_WARNING =
                "WARNING: " + "\r\n" +
                "- Make sure the terminal has DC-power cord connected. " + "\r\n" +
                "- Please Close all active Telnet connections to terminal. " + "\r\n" +
                "\r\n" +
                "Note: The unit may display 'No Software' momentarily during the PIC Upgrade process. " +
                "\r\nThe user needs to manually Power-up the Unit following the PIC Upgrade when prompted. ";
        public const string PIC_UPGRADE_POWER_UP_MSG =
                "- Power-up the terminal manually by pressing the Power-button. " + "\r\n" +
                "- Wait until the the unit is Powered up. " + "\r\n" +
                "- Click 'OK' to continue when the unit is up. " + "\r\n";
        public const string PIC_UPGRADE_PRE_BATTERY_CHECK_MSG = "PIC Upgrade failed.  " + "\r\n" +
                    "\r\n" +
                    "Reasons for failure:  " + "\r\n" +
                    "     - Battery detected. " + "\r\n" +
                    "Remove the Battery and retry the PIC Upgrade. ";
        #endregion

        #region STATIC-CLASS LEVEL VARIABLES

        public string strCurrentExecutable;

        /// <summary>
        /// true, if .bin file exists in Application's home directory
        /// </summary>
        public bool blnHasImageFile;

        /// <summary>
        /// Name of the directory where .bin file is placed
        /// </summary>
        public string strImageDirectory;

        /// <summary>
        /// New software version of the .bin file that already exists in Application's home directory
        /// </summary>
        private string strNewSoftwareDate;

        /// <summary>
        /// The state ZING command
        /// </summary>
        public ZINGCommands enmZINGCommand;

        /// <summary>
        /// The state of FTP command
        /// </summary>
        public FTPCommands enmFTPCommand;

        public string strIPAddress;

        //true, if unreachable
        public bool blnGPSBypassModeCmdFailed;

        public string strTermSubnet;
        public string strTermIP;

        //true, if a response has been received.  
        //(if really sending the GPS Bypass data, false if not) 
        public bool blnGPSBypassModeRspRecvd;

        public bool blnFTPTimeout;

        public bool blnIsOkToFTP;
        public bool blnUpdateFailed;

        public bool blnBootRomMode;

        public bool blnFactoryUpgradeMode;
        public bool blnOldBootRom;
        public bool blnConnectionDown;
        public bool blnDeletionsPending;
        public bool blnFtpInitComplete;
        public bool blnVeryFirstRun;
        public bool blnRetryVersionFetch;
        public bool blnIsPostUpgradeVerFetch;
        public bool blnIsRestoreInProgress;
        public string[] strPicFile;
        public bool blnPicBinaryAvailable;
        public EnumPicUpgradeState picUpgradeState;
        public EnumUpgradePrepState upgPrepState;
        public EnumUpgradeState currUpgradeState;
        public bool postResetVerReq;
        public int postResetRetryCount;

        public long wlanStatusPollCount;
        public bool blnIsManualVersionFetch;

        public string imagePointerFileName;
        public string imageDirectoryName;

        //Settable BIN file prefix and pattern.
        public string binFilePrefix;
        public string binFilePattern;
        //Hexadecimal boot compatibility of .bin file
        public int intBinBootCompatLevel;
        public int intUtBootRomLevel;
        private bool blnBinUpgradePending;
        private bool blnPicUpgradePending;
        private bool blnRetryPicUpgrade;
        public System.Timers.Timer tmrWlanStatusPoll;
        public System.Timers.Timer tmrVersionFetch;
        public System.Timers.Timer tmrInitFtpCheck;
        public System.Timers.Timer tmrResetDelay;
        public System.Timers.Timer tmrFiveSecDelay;
        public System.Timers.Timer tmrResponseWait;

        #endregion

        #region CLASS-LEVEL OBJECTS

        /// <summary>
        /// Software Upgrade component
        /// </summary>
        private UpgradableTalrivoSoftware software;

        /// <summary>
        /// PIC Upgrade component
        /// </summary>
        private UpgradableTalrivoPIC pic;

        /// <summary>
        /// Max logging level for this Platform
        /// </summary>
        private EnumLogLevel enmMaxLogLevel;

        // *************
        //   SOCKETS
        // *************
        public ZingSender sckzing;
        public FtpSender ftp;
        public TelnetSender telnet;
        public ConnectionTest sckTest;


        #endregion


        public string DEFAULT_OCTET_1 = "192";
        public string DEFAULT_OCTET_2 = "168";
        public string DEFAULT_OCTET_3 = "128";
        public string DEFAULT_OCTET_4 = "100";

        #region CONSTRUCTOR

        public TalrivoPlatform()
        {
            //=== Setup configuration for this platform ===//

            // UI Configuration
            List<String> items = new List<string>();
            items.Add(SOFTWARE);
            items.Add(PIC);
            configuration = new UIConfiguration(TERMINAL_TITLE,
                                                 TERMINAL_PLATFORM_NAME,
                                                 TERMINAL_BUILD_DATE,
                                                 TERMINAL_DEFAULT_IP,
                                                 strHomeDirectory + "\\" + TERMINAL_LOGO_NAME,
                                                 items);

            // Terminal Communication Configuration
            this.platformName = configuration.platformName;

            // Initialize Fields specific to this terminal
            strIPAddress = configuration.defaultIP;
            // The UI state holds one box set per upgradable item, here software and PIC.
            currStateUI = new StateUI(items.Count);
            currStateUI.SetIPAddress(strIPAddress);

            //------------------------------

            // Initial values
            InitializeValues();

            // Initialize Connection Interfaces (Sockets)
            InitializeSockets();

            // Initialize this terminal's components
            InitializeComponents();

            // Initialize Files (Upload directory, Log file)
            InitializeFiles();

            // Initialize Timers
            InitializeTimers();

            // Initialize UI actions
            InitializeUI();

            if (blnUpdateFailed)
            {
                LogMessage(EnumLogLevel.INFO, "Previous Update failure.");
            }

            //Must be the last item in the constructor.
            //It initiates communication with the UT
            GetCurrentSoftwareVersion();
        }


        /// <summary>
        /// Initialize field values
        /// </summary>
        private void InitializeValues()
        {
            // is retry PIC upgrade on failure occurs
            blnRetryPicUpgrade = true;

            blnBinUpgradePending = false;
            blnPicUpgradePending = false;

            //----
            configuration.dictionaryUpgradableComponents[SOFTWARE] = true;
            configuration.dictionaryUpgradableComponents[PIC] = true;

            // max log level for this terminal
            enmMaxLogLevel = EnumLogLevel.DETAIL;

            // init (default) state of upgrader
            currUpgradeState = EnumUpgradeState.UPG_STATE_IDLE;

            // ---- fields ----
            blnGPSBypassModeCmdFailed = false;
            blnFTPTimeout = false;
            blnHasImageFile = false;
            blnBootRomMode = false;
            blnOldBootRom = false;
            blnConnectionDown = false;
            blnFtpInitComplete = false;
            blnVeryFirstRun = false;
            blnIsPostUpgradeVerFetch = false;
            blnIsRestoreInProgress = false;
            postResetVerReq = false;
            postResetRetryCount = 0;
            wlanStatusPollCount = 0;
            blnIsManualVersionFetch = false;
            currStateUI.SetBoxContent(BoxNumber.BOX1, BoxsContent.CURRENT_VERSION, UNKNOWN);

            // File names and folder
            imagePointerFileName = "image.txt";
            imageDirectoryName = "bin";

            strCurrentExecutable = string.Empty;
            intBinBootCompatLevel = -1;
            intUtBootRomLevel = 0;


            //Talrivo terminal IP settings
            strIPAddress = strIPAddress.Trim();

            strTermSubnet = DEFAULT_OCTET_3;

            strTermIP = DEFAULT_OCTET_4;

            //File prefix and pattern
            binFilePrefix = BINARY_PREFIX;
            binFilePattern = BINARY_PATTERN;
        }

        /// <summary>
        /// Initialize all this platform's components
        /// </summary>
        private void InitializeComponents()
        {
            // Software Components
            software = new UpgradableTalrivoSoftware(this);

            // PIC Component
            pic = new UpgradableTalrivoPIC(this);
        }


        /// <summary>
        /// Initialize application's files
        /// </summary>
        private void InitializeFiles()
        {
            if (!strHomeDirectory.Equals(string.Empty))
            {
                //Grab the binary file path and software version
                //to create the local materials folder.

                string[] binary_files = Directory.GetFiles(strHomeDirectory, binFilePattern);


                // Check if .bin file exits in Application's home directory
                if (binary_files.Length != 1)
                {
                    MessageBox.Show("Unable to find the binary file "
                        + strHomeDirectory
                        + binFilePattern
                        + "." + Environment.NewLine
                        + "Or There is more than one binary file in the application's home directory." + Environment.NewLine +
                        "Please make sure there is only one binary file in the directory.",
                        platformName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);

                    Utility.ExitApplication();
                }


                // Get first .bin file (only .bin file)
                string strImageFile = binary_files[0];

                // Track new software state
                DateTime lastModification = File.GetLastWriteTime(strImageFile);
                strNewSoftwareDate = lastModification.ToString("yyyy-MM-dd");


                // Get software version from filename
                string strFilename = strImageFile.Substring(strImageFile.IndexOf(".bin") - 7, 7);
                software.SetNewVersion(strFilename);

                // Format version readable for UI (Replace "_" by ".")
                string userReadableVersionName = Utility.SearchAndReplace(strFilename, "_", ".");

                // Establish home location of Application data
                strLocalAppDataLocation = Environment.GetEnvironmentVariable("LocalAppData");

                // An empty LocalAppData value would throw here, because the last character is read
                // without a length check.
                if (strLocalAppDataLocation[(strLocalAppDataLocation.Length - 1)] != '\\')
                {
                    strLocalAppDataLocation += "\\";
                }
                // The data folder is keyed by the readable image version, so each image version
                // keeps its own log and backup folder. A first run for a new version creates an
                // empty backup folder and triggers the FTP self-test.
                strLocalAppDataLocation = strLocalAppDataLocation+
                                        "Lannenex\\" +
                                        TERMINAL_TITLE + "\\" +
                                        userReadableVersionName + "\\";

                //Establish backup directory location
                strBackupDirectory = strLocalAppDataLocation + STR_BACKUP_FOLDER_NAME;


                // Initialize logging
                Logging.InitializeLogging(strLocalAppDataLocation,
                    platformName,
                    enmMaxLogLevel);


                // Default to binary software version
                currStateUI.SetBoxContent(BoxNumber.BOX1, BoxsContent.NEW_VERSION, userReadableVersionName);

                //Perform BootRom binary version check on .bin
                byte[] buffer = new byte[16];
                int offset = 0;
                string strReadout = string.Empty;

                using (FileStream fs = new FileStream(strImageFile, FileMode.Open, FileAccess.Read))
                {
                    //seeking to 18 bytes before the end and reading 16 bytes from that position.
                    long length = fs.Length;
                    // Reads the 16 bytes that end two bytes before end of file. A file shorter
                    // than 18 bytes gives a negative seek position and throws.
                    fs.Seek(length - 18, SeekOrigin.Begin);
                    fs.Read(buffer, offset, 16);

                    //encoding the read bytes to readable format.
                    strReadout = System.Text.Encoding.UTF8.GetString(buffer);
                }

                if (strReadout.Contains("bootcomp="))
                {
                    // The readout is the tail marker "bootcomp=N"; Substring(9) drops the nine
                    // characters of "bootcomp=" and parses what follows, so the marker must start
                    // at the very first byte read. A marker shifted by even one byte, or trailing
                    // non-digit bytes, makes Int32.Parse throw during construction.
                    intBinBootCompatLevel = (Int32.Parse(strReadout.Substring(9)));
                }
                else
                {
                    // An image without the marker counts as level 1, so it is still accepted by
                    // terminals reporting boot level 0 or 1 and refused by any higher level.
                    intBinBootCompatLevel = 1;  // old bin image exec program
                }
                LogMessage(EnumLogLevel.INFO,
                    "BootROM compabilility level of .bin file " + strImageFile + " is: " + intBinBootCompatLevel);




                // Setup backup sub directory
                if (!Directory.Exists(strBackupDirectory))
                {
                    LogMessage(EnumLogLevel.INFO, "Very First Run. Created Backup folder.");
                    blnVeryFirstRun = true;
                    Directory.CreateDirectory(strBackupDirectory);
                }
            }
            else
            {
                MessageBox.Show("Unable to find upgrade program home directory " + strHomeDirectory + "." + Environment.NewLine +
                                "Please install the upgrade program on this Computer.", 
                                platformName, 
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Exclamation);

                Utility.ExitApplication();
            }
        }


        /// <summary>
        /// Initialize Socket Interfaces
        /// </summary>
        private void InitializeSockets()
        {
            sckzing = new ZingSender(TERMINAL_DEFAULT_IP, this);
            ftp = new FtpSender(TERMINAL_DEFAULT_IP, USERNAME, PASSWORD, this);
            telnet = new TelnetSender(TERMINAL_DEFAULT_IP, this);
            sckTest = new ConnectionTest(TERMINAL_DEFAULT_IP, this);
        }


        /// <summary>
        /// Initialize UI components state
        /// </summary>
        private void InitializeUI()
        {
            // Set Title according to Terminal's Model and Mode (standard or factory)
            blnRetryVersionFetch = false;
            UI_CheckFactoryMode();

            // Get current terminal's PIC release information
            UI_InitTermPicFields();

            // Check for a local PIC image
            UI_CheckLocalPICFirmware();

            // Disable PIC fields for compatibility
            UI_DisablePICFunctionality(true);
        }

        /// <summary>
        /// Initialize Timers for this PLATFORM
        /// </summary>
        private void InitializeTimers()
        {
            tmrWlanStatusPoll = new System.Timers.Timer();
            tmrWlanStatusPoll.Interval = 10000;    //10 seconds
            tmrWlanStatusPoll.AutoReset = false;
            tmrWlanStatusPoll.Elapsed += HandleTimerWlanStatusPoll_Tick;

            tmrVersionFetch = new System.Timers.Timer();
            tmrVersionFetch.Interval = 7000; //7 second
            // All timers are single-shot and are restarted explicitly by their handlers.
            tmrVersionFetch.AutoReset = false; //It is a pulse timer
            tmrVersionFetch.Elapsed += HandleTimerVersionFetch_Tick;

            tmrInitFtpCheck = new System.Timers.Timer();
            tmrInitFtpCheck.Interval = 1200; //1.2 seconds
            tmrInitFtpCheck.AutoReset = false;
            tmrInitFtpCheck.Elapsed += HandleTimerInitFtpCheck_Tick;

            tmrResetDelay = new System.Timers.Timer();
            tmrResetDelay.Interval = 26000; //26 seconds
            tmrResetDelay.AutoReset = false;
            tmrResetDelay.Elapsed += HandleTimerResetDelay_Tick;

            tmrResponseWait = new System.Timers.Timer();
            tmrResponseWait.Interval = 5000; //5 seconds
            tmrResponseWait.AutoReset = false;
            tmrResponseWait.Elapsed += HandleZingResponse_Tick;
        }


        #endregion



        #region PLATFORM ABSTRACT IMPLEMENTATION


        /// <summary>
        /// Logs message and its information to desire output
        /// </summary>
        /// <param name="enmLevel">Message's level</param>
        /// <param name="Msg">Message</param>
        public void LogMessage(EnumLogLevel enmLevel, string Msg)
        {
            Logging.LogMessage(enmLevel, Msg);
        }


        #endregion

        #region PLATFORM EVENTS



        /**==================================================
        */
        public bool UpgradePrep()
        {
            LogMessage(EnumLogLevel.DETAIL, "[Call]: UpgradePrep()");

            // Check the current versions again (before any changes are made), in
            // case the user has changed the IP address and pressed 'Upgrade', 
            // without first pressing 'Get Version', or an active 'Reset'.
            if (software.GetCurrVersion().Equals("0_0_0_0")) //(Version)
            {
                SetMouseCursor(CursorType.CT_BUSY);
                ZingReq_GetCurrentSoftwareVersion();

                //Allow time for response.
                System.Threading.Thread.Sleep(1000);
                SetMouseCursor(CursorType.CT_NORMAL);
            }

            // Make sure that the PC is connected to the terminal.
            if (!blnIsOkToFTP)
            {
                LogMessage(EnumLogLevel.INFO, "Cannot Upgrade yet, no connection");
                return false;
            }

            return true;
        }

        /**
         * This method effects the new entered IP address:
         * => Update socket hosts
         * => Update UI
         * => Fetch the current version again
         */
        public void UpdateIP(string newIPAddress)
        {
            LogMessage(EnumLogLevel.DETAIL, string.Format("[Call]: UpdateIP(). Param = {0}", newIPAddress));

            strIPAddress = newIPAddress;


            // Updating socket host's IP address
            ftp.UpdateHost(newIPAddress);
            telnet.UpdateHost(newIPAddress);
            sckzing.UpdateHost(newIPAddress);
            sckTest.UpdateHost(newIPAddress);

            // Update UI
            currStateUI.SetIPAddress(newIPAddress);


            // Grabbing new versions, since the IP address may have been changed.
            blnRetryVersionFetch = true;
            blnIsManualVersionFetch = true;
            GetCurrentSoftwareVersion();
        }


        /// <summary>
        /// FTP protocol communication use this method for notifying errors on
        /// connection
        /// </summary>
        /// <param name="arg">Error Object</param>
        /// <param name="communication">Communication type</param>
        public override void HandleCommunicationError(CommunicationObject arg,
            CommunicationType communication)
        {
            LogMessage(EnumLogLevel.DETAIL, string.Format(
                "[Call]: HandleCommunicationError() for {0}",
                communication.ToString()));

            switch (communication)
            {
                case CommunicationType.FTP:
                    HandleFTPConnectionError(arg);
                    break;

                case CommunicationType.TELNET:
                    HandleTelnetTimeout();
                    break;

                case CommunicationType.ZING:
                    HandleZingConnectionTimeout();
                    break;

                case CommunicationType.TEST:
                    HandleTestConnectionFail();
                    break;
            }
        }

        private void HandleTestConnectionFail()
        {
            currStateUI.SetStatus("Connection timeout. ");
            currStateUI.EnableReset();
        }

        #region Zing Events

        public void HandleZingDataArrival(CommunicationObject dataArrived)
        {
            // Any reply cancels the 5 s wait, so the response timeout only fires when the terminal
            // stays silent.
            tmrResponseWait.Stop();
            // Log message as device received
            List<byte> receivedData = dataArrived.data;


            LogMessage(EnumLogLevel.DETAIL, "[Call]: HandleZingDataArrival().");

            // Convert 4 byte of response on result part to long (Response Code)
            long responseCode = Utility.Convert4BytesToLong(receivedData, 0);


            // Log ZING response received
            LogMessage(EnumLogLevel.INFO, "ZING Response:\t\t\t" + Utility.ZingInfo((ZINGResponses)responseCode));

            switch (((ZINGResponses)responseCode))
            {
                // ===========================
                // === VERSION RESPONDED ====
                // ===========================
                case ZINGResponses.VERSION_RESPONSE:

                    // Stopping the timer in case it was not taken care of explicitly
                    tmrVersionFetch.Stop();

                    // Clear retry flag at this point since we know for fact that unit responded to version request
                    blnRetryVersionFetch = false;
                    blnIsPostUpgradeVerFetch = false;
                    blnIsRestoreInProgress = false;

                    if (currUpgradeState == EnumUpgradeState.UPG_STATE_IDLE)
                    {
                        UI_UpdateUIUpgProgressState(EnumUpgradeProgressState.UPG_PROGRESS_IDLE);
                    }
                    //=== Convert Reponse result from Byte array to Text encoded buffer (VERSION INFO) ===
                    string releaseInfo = Utility.ConvertBytesToString(receivedData, receivedData.Count - 8, 8);
                    software.SetCurrVersion(releaseInfo);
                    LogMessage(EnumLogLevel.DETAIL, "ZING data from VERSION command: " + Environment.NewLine + releaseInfo);


                    // Any release text containing "EET" marks an incompatible terminal. The
                    // buttons stay disabled and nothing further is queried.
                    if (releaseInfo.Contains("EET"))
                    {
                        //===Wrong platform type!===
                        MessageBox.Show("Wrong Terminal type!" + Environment.NewLine +
                                            "You are trying to use Upgrader on an incompatible terminal.",
                                            platformName,
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Exclamation);
                        currStateUI.SetBoxContent(BoxNumber.BOX1, BoxsContent.CURRENT_VERSION, "Wrong Terminal type!");
                        currStateUI.SetStatus("Please Connect Correct Talrivo terminal and try again.");
                        SetMouseCursor(CursorType.CT_NORMAL);
                        DisableButtons();
                        return;
                    }

                    //Determine the Boot mode.  Intercept request if Unit is not is app mode.
                    if (releaseInfo.Contains("NewSauce"))
                    {
                        imagePointerFileName = "exec.txt";
                        imageDirectoryName = "app";
                        int indexNewSauce = releaseInfo.IndexOf("NewSauce");
                        // Reads the single digit right after "NewSauce" as the terminal's boot
                        // level (for example "NewSauce4-..." gives 4). A non-digit there gives -1,
                        // and a string ending at "NewSauce" throws.
                        intUtBootRomLevel = (int)Char.GetNumericValue(releaseInfo[indexNewSauce + 8]);
                        LogMessage(EnumLogLevel.INFO, "BootROM is NEW style (using exec.txt and /app directory) BootRomLevel = " + intUtBootRomLevel);
                    }
                    else
                    {
                        imagePointerFileName = "image.txt";
                        imageDirectoryName = "bin";
                        LogMessage(EnumLogLevel.INFO, "BootROM is OLD style (using image.txt and /bin directory)");
                        intUtBootRomLevel = 0;
                    }
                    LogMessage(EnumLogLevel.INFO, "BootROM compabilility level of UT is: " + intUtBootRomLevel);

                    // The image may only be installed when its boot level is at least the
                    // terminal's level. For example, an image at level 1 on a "NewSauce2" terminal
                    // is blocked.
                    if (intBinBootCompatLevel < intUtBootRomLevel)
                    {
                        LogMessage(EnumLogLevel.INFO, "Upgrader software boot level is " + intBinBootCompatLevel + ", therefore disallowing software Upgrade.");
                        configuration.dictionaryUpgradableComponents[SOFTWARE] = false;
                        MessageBox.Show("WARNING:" + Environment.NewLine +
                                        Environment.NewLine +
                                        "You are trying to use this Upgrader on a terminal\n that has newer firmware than this Upgrader. " + Environment.NewLine +
                                        Environment.NewLine +
                                        "Please use a newer Upgrader version." + Environment.NewLine +
                                        Environment.NewLine +
                                        "You will not be allowed to upgrade software.",
                            platformName,
                            MessageBoxButtons.OK, MessageBoxIcon.Hand);

                    }
                    else
                    {
                        configuration.dictionaryUpgradableComponents[SOFTWARE] = true;
                    }

                    //=== No Software Loaded in unit ===
                    if (releaseInfo.Contains("BOOTROM"))
                    {
                        blnBootRomMode = true;

                        releaseInfo = "BOOTROM MODE";
                        software.SetCurrVersion(releaseInfo);
                        currStateUI.SetBoxContent(BoxNumber.BOX1, BoxsContent.CURRENT_VERSION, releaseInfo);

                        //If picUpgradeState is set to PIC_UPG_STATE_PREP_REBOOT, PIC upgrade will be ready
                        if (picUpgradeState == EnumPicUpgradeState.PIC_UPG_STATE_PREP_REBOOT)
                        {
                            LogMessage(EnumLogLevel.INFO, "Upgrade PIC in BOOTROM mode.");
                            pic.InitPICUpgradeBootRom();
                        }

                        UI_DisablePICFunctionality(true);
                    }
                    else
                    {
                        blnBootRomMode = false;

                        /* Version strings are like this:
                        * Wave0_2_3_0 - Oct 6 2009 (Talrivo HSP Operational), T2225_1_8_50 v200_2_2
                        * Wave0_2_3_0 - Oct 6 2009 (Talrivo HSP Operational), T2200S_1_8_50 v200_2_2 (STDC v2.2 - Win32)
                        * NewSauce2-Wave0_2_3_0 - Oct 6 2009 (Talrivo HSP Operational), T2200S_1_8_50 v200_2_2 (STDC v2.2 - Win32)
                        * NewSauce2-Wave0_2_3_2 - Oct 22 2009 (Talrivo HSP Operational), T2225_1_8_50 v200_2_2 (STDC v2.2 - Win32)
                        * NewSauce2-Wave0_2_9_2 - Mar 31 2010 (Talrivo HSP Operational), T2225_1_8_50 v200_2_3.2 (STDC v2.2 - Win32)
                        * NewSauce2-Wave0_2_9_3 - Dev 2010 (Talrivo HSP Operational), T2225S_1_8_50 vX02XX_X_XX (STDC v2.2 - Win32)
                        **/
                        releaseInfo = GetVersionString(releaseInfo);
                        software.SetCurrVersion(releaseInfo);
                        currStateUI.SetBoxContent(BoxNumber.BOX1, BoxsContent.CURRENT_VERSION, releaseInfo);

                        //==============================
                        releaseInfo = Utility.SearchAndReplace(releaseInfo, ".", "_");
                        software.SetCurrVersion(releaseInfo);
                    }

                    currStateUI.SetStatus("Software version successfully retrieved. ");

                    sckzing.Disconnect();

                    //-------------------
                    LogMessage(EnumLogLevel.INFO, "Release Info: " + releaseInfo);


                    //----------------
                    //PERFORM UPGRADER INITIALIZATION SEQUENCE
                    //----------------

                    //During the very first upgrader run, check FTP connectivity to the
                    //terminal using a tiny test file.
                    if (blnVeryFirstRun && !blnFtpInitComplete)
                    {
                        LogMessage(EnumLogLevel.DETAIL, "Performing Initialization FTP Checks.");
                        blnFtpInitComplete = true;

                        tmrInitFtpCheck.Start();
                        LogMessage(EnumLogLevel.DETAIL, "tmrInitFtpCheck.Enabled = True");
                    }

                    //A manual version fetch continues with the PIC release query.
                    if (blnIsManualVersionFetch)
                    {
                        LogMessage(EnumLogLevel.INFO, "Manual version Fetch, PIC version query.");
                        blnIsManualVersionFetch = false;
                        SetMouseCursor(CursorType.CT_NORMAL);
                        SetOkToFTP(true);
                        pic.ZingReq_GetPicReleaseInfo();
                        return;
                    }

                    //At this point the unit version should be known, and it is appropriate
                    //to query the wlan version.  (Only if NOT in BOOTROM mode)
                    if (blnBootRomMode)
                    {
                        LogMessage(EnumLogLevel.INFO, "Skipping WLAN version check due to BOOTROM mode");
                        EnableUserControls();       // enable bin and pic upgrade
                        return;
                    }

                    LogMessage(EnumLogLevel.INFO, "Fetch WLAN Status prior to enabling controls.");
                    software.ZingReq_SendWlanVersionReq();
                    break;

                //--- GPS BYPASS MODE RESPONSE ---
                case ZINGResponses.GPS_BYPASS_MODE_RESPONSE:
                    blnGPSBypassModeRspRecvd = true;

                    // A nonzero result word at offset 8 means the bypass request was rejected, so
                    // no test data is sent.
                    if (Utility.Convert4BytesToLong(receivedData, 8) != 0)
                    {
                        blnGPSBypassModeCmdFailed = true;
                        currStateUI.SetStatus("GPS bypass request failure.");
                        break;
                    }
                    else
                    {
                        byte[] bytesGPSTestDataCmd = new byte[12] {
                        0x00, 0x00,         //clientID to 0x00 0x00 (hex)
                        0x03, //GPS bypass mode test API (decimal 823) LSB
                        0x26, //GPS bypass mode test API (decimal 823) MSB
                        0x40, //params to 0x40 0x40 0x48 0x62 (hex) (to indicate GPS switch off
                        0x40,
                        0x48, //[0x46 0x61 (hex) to turn it on]
                        0x62,
                        0x00, //length to 0x00 0x2a (hex) – length of data sent
                        0x2A, //for the command to be 42(decimal)
                        0x0d, // carriage return
                        0x0a // line feed
                        };

                        sckzing.Send(bytesGPSTestDataCmd, bytesGPSTestDataCmd.Length);
                        LogMessage(EnumLogLevel.INFO, "Zing Request: GPS_TEST_DATA_CMD");
                        break;
                    }

                //--- GPS BYPASS MODE DATA RESPONSE ---
                case ZINGResponses.GPS_TEST_DATA_RESPONSE:
                    if (blnGPSBypassModeRspRecvd)
                    {
                        sckzing.Disconnect();
                        SetMouseCursor(CursorType.CT_NORMAL);
                        break;
                    }
                    break;

                //--- CHK_DSK RESPONSE ---
                case ZINGResponses.CHKDSK_RESPONSE:

                    SetMouseCursor(CursorType.CT_NORMAL);
                    currStateUI.SetStatus("Terminal Disk ready. ");
                    sckzing.Disconnect();
                    // During a restore, a disk-check reply must not advance the upgrade
                    // preparation state.
                    if (blnIsRestoreInProgress)
                    {
                        break;
                    }

                    upgPrepState = EnumUpgradePrepState.UPG_PREP_FS_READY;
                    LogMessage(EnumLogLevel.DETAIL, "upgPrepState = " + Utility.Util_SwUpgPrepStateString(upgPrepState));

                    software.Upgrade();
                    break;

                //--- HALT GPRS STACK RESPONSE ---
                case ZINGResponses.HALT_GPRS_STACK_RESPONSE:

                    //After halting the GPRS stack, the Upgrader software continues the Upgrade.
                    currStateUI.SetStatus("Terminal Protocol Stack ready. ");
                    sckzing.Disconnect();
                    SetMouseCursor(CursorType.CT_NORMAL);

                    //==================================
                    if (blnIsRestoreInProgress)
                    {
                        break;
                    }

                    // The stack-halt reply advances the preparation only after the disk check has
                    // completed. An out-of-order reply is ignored.
                    if (upgPrepState != EnumUpgradePrepState.UPG_PREP_FS_READY)
                    {
                        break;
                    }

                    upgPrepState = EnumUpgradePrepState.UPG_PREP_STACK_READY;
                    LogMessage(EnumLogLevel.DETAIL, "upgPrepState = " + Utility.Util_SwUpgPrepStateString(upgPrepState));

                    software.Upgrade();
                    break;

                //--- PIC RESPONSE ---
                case ZINGResponses.PIC_REL_INFO_CNF:
                    //=== Convert Reponse result from Byte array to Text encoded buffer ===
                    LogMessage(EnumLogLevel.DETAIL, "PIC Info response has arrived");
                    sckzing.Disconnect();
                    SetMouseCursor(CursorType.CT_NORMAL);

                    // === Get PIC versions ===
                    long nPicRelInfoResult = Utility.Convert4BytesToLong(receivedData, 8);
                    if (nPicRelInfoResult == 0)
                    {
                        string strPicVersion =
                                Utility.Convert4BytesToLong(receivedData, 12) + "." +
                                Utility.Convert4BytesToLong(receivedData, 16) + "." +
                                Utility.Convert4BytesToLong(receivedData, 20) + "." +
                                Utility.Convert4BytesToLong(receivedData, 24);

                        currStateUI.SetBoxContent(BoxNumber.BOX2, BoxsContent.CURRENT_VERSION, strPicVersion);
                        currStateUI.SetStatus("Received Release Information. ");

                        UI_EnablePICFunctionality();
                    }
                    else
                    {
                        currStateUI.SetBoxContent(BoxNumber.BOX2, BoxsContent.CURRENT_VERSION, UNKNOWN);
                    }

                    // This is also reached after every version fetch, so a PIC-done or binary-done
                    // state is settled here even when no PIC version was returned.
                    Handle_UpgradeState();
                    break;

                //--- WLAN VERSION RESPONSE ---
                case ZINGResponses.WLAN_VERSION_CNF:
                    LogMessage(EnumLogLevel.DETAIL, "Received WLAN Version Info.");
                    sckzing.Disconnect();
                    long wlanXferStatus = Utility.Convert4BytesToLong(receivedData, 8);


                    // NOT_CHECKED or UPDATE_IN_PROGRESS is treated as busy and polled again every
                    // 10 s, for up to 30 polls (about 5 minutes). After that the status falls
                    // through to the final branch, and the controls are enabled anyway.
                    if ((wlanXferStatus == (long)EnumWlanVersionReadStatus.DIAG_WLAN_VERSION_NOT_CHECKED ||
                         wlanXferStatus == (long)EnumWlanVersionReadStatus.DIAG_WLAN_VERSION_UPDATE_IN_PROGRESS) &&
                        (wlanStatusPollCount < 30))
                    {
                        LogMessage(EnumLogLevel.INFO, "WLAN busy Status: " + wlanXferStatus);
                        tmrWlanStatusPoll.Start();
                        LogMessage(EnumLogLevel.DETAIL, "tmrWlanStatusPoll.Enabled = true");
                        currStateUI.SetStatus("Waiting for Terminal Readiness ...");
                        break;
                    }

                    if (wlanXferStatus == (long)EnumWlanVersionReadStatus.DIAG_WLAN_VERSION_UPDATE_FAILED ||
                        wlanXferStatus == (long)EnumWlanVersionReadStatus.DIAG_WLAN_VERSION_WLAN_FW_INCORRECT ||
                        wlanXferStatus == (long)EnumWlanVersionReadStatus.DIAG_WLAN_VERSION_READ_FAIL_CMD)
                    {
                        LogMessage(EnumLogLevel.ERROR_REPORT, "WLAN Upgrade Error Status : " + wlanXferStatus);
                        EnableUserControls();
                        break;
                    }

                    if (wlanXferStatus == (long)EnumWlanVersionReadStatus.DIAG_WLAN_VERSION_READ_SUCCESS ||
                        wlanXferStatus == (long)EnumWlanVersionReadStatus.DIAG_WLAN_VERSION_READ_FAIL_MODULE_OFF)
                    {
                        LogMessage(EnumLogLevel.INFO, "WLAN Upgrade Success Status : " + wlanXferStatus);
                        EnableUserControls();
                        break;
                    }

                    LogMessage(EnumLogLevel.ERROR_REPORT, "WLAN Upgrade Error Status : " + wlanXferStatus + ", WLAN PollCount: " + wlanStatusPollCount);
                    EnableUserControls();
                    break;

                //--- RESET RESPONSE ---
                case ZINGResponses.RESET_RESPONSE:
                    break;

                default:
                    LogMessage(EnumLogLevel.DETAIL, "UNKNOWN ZING OP ID: " + responseCode);
                    // Explicitly clearing Socket object of the previous command.
                    // This helps OSP terminal, which may not respond back to an Executed command
                    sckzing.Disconnect();

                    SetMouseCursor(CursorType.CT_NORMAL);
                    MessageBox.Show("Received unknown ZING response to command: "
                        + Utility.ZingInfo(enmZINGCommand) + Environment.NewLine +
                        "(See log file for details.) Upgrader functions may not work as intendedProceed with caution. ",
                        platformName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
                    EnableUserControls();
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Passes arrived data via standard event through correct protocol handler
        /// </summary>
        /// <param name="data">Command Object which it's data is arrived</param>
        /// <param name="communication">Protocol's type on data arrived</param>
        public override void HandleDataArrival(CommunicationObject data,
                                                CommunicationType communication)
        {
            LogMessage(EnumLogLevel.DETAIL, string.Format(
                "[Call]: HandleDataArrival() for {0}", communication));

            switch (communication)
            {
                case CommunicationType.TELNET:
                    HandleTelnetDataArrival(data);
                    break;

                case CommunicationType.ZING:
                    HandleZingDataArrival(data);
                    break;
            }
        }

        /// <summary>
        /// Passes action on operation timeout to proper protocol handler
        /// </summary>
        /// <param name="communication">Type of protocol faced connection timeout</param>
        public override void HandleConnectionTimeout(CommunicationType communication)
        {
            LogMessage(EnumLogLevel.DETAIL, string.Format("[Call]: HandleConnectionTimeout() for {0}", communication));

            switch (communication)
            {
                case CommunicationType.FTP:
                    HandleFTPRequestTimeout();
                    break;

                case CommunicationType.TELNET:
                    HandleTelnetTimeout();
                    break;

                case CommunicationType.ZING:
                    HandleZingConnectionTimeout();
                    break;

                case CommunicationType.TEST:
                    HandleTestConnectionTimeout();
                    break;
            }
        }

        /// <summary>
        /// Passes response timeout to proper protocol handler
        /// </summary>
        /// <param name="communication">Type of protocol faced Response timeout</param>
        public override void HandleResponseTimeout(CommunicationType communication)
        {
            LogMessage(EnumLogLevel.DETAIL, string.Format("[Call]: HandleResponseTimeout() for {0}", communication));

            switch (communication)
            {
                case CommunicationType.ZING:
                    HandleZingResponseTimeout();
                    break;
            }
        }

        /// <summary>
        /// Passes connection established notification to proper protocol handler
        /// </summary>
        /// <param name="communication">Type of protocol has been connected</param>
        public override void HandleConnectionEstablished(CommunicationType communication)
        {
            LogMessage(EnumLogLevel.DETAIL, string.Format("[Call]: HandleConnectionEstablished() for {0}", communication));

            switch (communication)
            {
                case CommunicationType.TEST:
                    HandleTestConnected();
                    break;

                case CommunicationType.ZING:
                    HandleZingConnected();
                    break;
            }
        }

        /// <summary>
        /// Handles notifing of sent  data (which may arrived from command method)
        /// </summary>
        /// <param name="result">Command object which has been sents</param>
        /// <param name="communication">Communication type</param>
        public override void HandleDataSent(CommunicationObject result, CommunicationType communication)
        {
            LogMessage(EnumLogLevel.DETAIL, string.Format("[Call]: HandleDataSent() for {0}", communication));

            switch (communication)
            {
                case CommunicationType.FTP:
                    HandleFtpResponseCompleted(result);
                    break;
            }
        }


        #endregion

        #region HANDLER EVENTS

        #region ** Menu Handlers **

        // --- ABOUT ---
        public override void HandleAboutMenuClicked(string assemblyVersion)
        {
            MessageBox.Show("Upgrader tool for Talrivo IP+ terminals," + "\r\n" +
                            "installs new terminal software components." + "\r\n" +
                            "\r\n" +
                            "Software version: "
                            + Utility.SearchAndReplace(software.GetNewVersion(), "_", ".") + ", " + strNewSoftwareDate
                            + "\r\n" +
                            "\r\n" +
                            "© Lannenex Network Systems LLC" + "\r\n" +
                            "Tool version: " + assemblyVersion, platformName,
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        // --- UPDATE IP ---
        public override void HandleUpdateIpMenuClicked()
        {
            LogMessage(EnumLogLevel.DETAIL, "[Call]: HandleUpdateIpMenuClicked()");

            UpdateIPForm form = new UpdateIPForm(strIPAddress, configuration.defaultIP);
            if (form.ShowDialog() == DialogResult.OK)
            {
                currStateUI.LEDDisconnected();
                UpdateIP(form.GetValue());
            }
        }


        // --- GET VERSION ---
        public override void HandleGetVersionMenuClicked()
        {
            LogMessage(EnumLogLevel.DETAIL, "[Call]: HandleGetVersionMenuClicked()");

            blnRetryVersionFetch = true;
            blnIsManualVersionFetch = true;
            // Grabbing the current UT version, since the IP address may have been changed.
            GetCurrentSoftwareVersion();
        }

        // --- RESET TERMINAL ---
        public override void HandleResetTerminalMenuClicked()
        {
            LogMessage(EnumLogLevel.INFO, "[Call]: HandleResetTerminalMenuClicked()");

            if (!strIPAddress.Equals(""))
            {
                currStateUI.SetStatus("Resetting terminal... ");
                ResetTerminal();
            }
            else
            {
                MessageBox.Show("Please enter terminal's IP address.",
                    platformName,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        // --- RESTORE ---
        public override void HandleRestoreButtonClicked(List<string> selectedComponents)
        {
            LogMessage(EnumLogLevel.INFO, "[Call]: HandleRestoreButtonClicked().");

            // Any open command socket is closed before a restore so that no older reply is taken
            // for it.
            if (sckzing.IsConnected())
            {
                sckzing.Disconnect();
            }
            // NO_ACTION_CMD sends FTP completions to the restore handler while a restore is in
            // progress.
            enmFTPCommand = FTPCommands.NO_ACTION_CMD;

            software.RestorePrep();
        }


        /// <summary>
        /// Handles Upgrade action, including exection of upgrading each component
        /// which has been selected by user
        /// </summary>
        /// <param name="selectedComponents"></param>
        public override void HandleUpgradeButtonClicked(List<string> selectedComponents)
        {
            LogMessage(EnumLogLevel.INFO, "[Call]: HandleUpgradeButtonClicked()");

            //-----------------
            // UPGRADE CHECKS
            //-----------------

            //Make sure that the Upgradeable products are known.
            //NOTE: UpgradePrep method checks the UT version before begin the upgrade process
            if (!UpgradePrep())
            {
                return;
            }

            //====================
            //Build the confirmation message for the selected items
            //=====================
            string warning_message = string.Empty;

            if (selectedComponents.Contains(SOFTWARE))
            {
                warning_message = "- Software" + Environment.NewLine;
                blnBinUpgradePending = true;
            }

            if (selectedComponents.Contains(PIC))
            {
                blnRetryPicUpgrade = true;
                blnPicUpgradePending = true;

                warning_message = warning_message + "- PIC" + Environment.NewLine + Environment.NewLine + PIC_UPGRADE_WARNING;
                warning_message = warning_message + " - Terminal will Upgrade each chosen Item in the order shown above." + Environment.NewLine +
                    " - Terminal will Reset between each Upgrade Item." + Environment.NewLine;
            }
            else
            {
                warning_message = warning_message +
                    Environment.NewLine +
                    Environment.NewLine +
                    "Notes: " + Environment.NewLine +
                    "- Terminal will Upgrade each chosen Item in the order shown above." + Environment.NewLine +
                    "- Terminal will Reset between each Upgrade Item." + Environment.NewLine;
            }

            //Get the user's confirmation
            DialogResult res = MessageBox.Show(
                "Please confirm your selection " + Environment.NewLine +
                "Do you want to proceed upgrading the following items? " + Environment.NewLine + Environment.NewLine +
                warning_message,
                platformName,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            //Start with the software upgrade, otherwise with the PIC upgrade
            if (res == DialogResult.Yes)
            {
                // The binary goes first when both are selected. The PIC upgrade is started later
                // from Handle_UpgradeState once the binary is done.
                if (blnBinUpgradePending)
                {
                    currUpgradeState = EnumUpgradeState.UPG_STATE_IDLE;
                    LogMessage(EnumLogLevel.INFO, "currUpgradeState = " + Utility.Util_UpgStateString(currUpgradeState));
                    LogMessage(EnumLogLevel.DETAIL, "Spawned Software Upgrade.");
                    software.UpgradePrep();
                    return;
                }
                if (blnPicUpgradePending)
                {
                    LogMessage(EnumLogLevel.INFO, "Initializing PIC Upgrade..");
                    LogMessage(EnumLogLevel.DETAIL, "Spawned PIC Upgrade.");
                    pic.UpgradePrep();
                    return;
                }
                currUpgradeState = EnumUpgradeState.UPG_STATE_IDLE;
                LogMessage(EnumLogLevel.INFO, "currUpgradeState = " + Utility.Util_UpgStateString(currUpgradeState));
                LogMessage(EnumLogLevel.ERROR_REPORT, "Error, nothing to Upgrade.");
                UI_UpdateUIUpgProgressState(EnumUpgradeProgressState.UPG_PROGRESS_IDLE);
            }
            else if (res == DialogResult.No)
            {
                // Clearing both flags keeps a later state transition from starting an upgrade the
                // user declined.
                LogMessage(EnumLogLevel.VERBOSE, "Upgrade Cancelled by User");
                blnPicUpgradePending = false;
                blnBinUpgradePending = false;
                return;
            }
        }

        public void Handle_UpgradeState()
        {
            LogMessage(EnumLogLevel.VERBOSE, ">> Handle_UpgradeState()");
            LogMessage(EnumLogLevel.INFO, "currUpgradeState = " + Utility.Util_UpgStateString(currUpgradeState));
            LogMessage(EnumLogLevel.INFO, "Is PIC Upgrade Pending = " + blnPicUpgradePending);
            UI_UpdateUIUpgProgressState(EnumUpgradeProgressState.UPG_PROGRESS_INVALID);

            switch (currUpgradeState)
            {
                case EnumUpgradeState.UPG_STATE_BIN_DONE:
                    // After the binary upgrade, a pending PIC upgrade runs next. The state is kept
                    // at binary-done so that the PIC completion path re-enters this handler.
                    if (blnPicBinaryAvailable && blnPicUpgradePending)
                    {
                        blnPicUpgradePending = false;
                        blnBinUpgradePending = false;
                        //we wish to re-enter this state on PIC upgrade complete
                        currUpgradeState = EnumUpgradeState.UPG_STATE_BIN_DONE;
                        LogMessage(EnumLogLevel.INFO, "currUpgradeState = " + Utility.Util_UpgStateString(currUpgradeState));
                        // This pause blocks the calling thread for 2 s before the PIC upgrade
                        // starts.
                        System.Threading.Thread.Sleep(2000);
                        LogMessage(EnumLogLevel.INFO, "Attempting pending PIC Upgrade...");
                        pic.Upgrade();
                    }
                    else
                    {
                        currUpgradeState = EnumUpgradeState.UPG_STATE_IDLE;
                        LogMessage(EnumLogLevel.INFO, "currUpgradeState = " + Utility.Util_UpgStateString(currUpgradeState));
                        LogMessage(EnumLogLevel.INFO, "Skipped PIC Upgrade. Upgrade Complete.");
                        UI_UpdateUIUpgProgressState(EnumUpgradeProgressState.UPG_PROGRESS_IDLE);
                    }
                    break;
                case EnumUpgradeState.UPG_STATE_PIC_DONE:
                    currUpgradeState = EnumUpgradeState.UPG_STATE_IDLE;
                    LogMessage(EnumLogLevel.INFO, "currUpgradeState = " + Utility.Util_UpgStateString(currUpgradeState));
                    LogMessage(EnumLogLevel.INFO, "All Upgrades Complete.");
                    currStateUI.SetStatus("Upgrade completed! ");
                    UI_UpdateUIUpgProgressState(EnumUpgradeProgressState.UPG_PROGRESS_IDLE);
                    break;
                default:
                    currUpgradeState = EnumUpgradeState.UPG_STATE_IDLE;
                    LogMessage(EnumLogLevel.INFO, "currUpgradeState = " + Utility.Util_UpgStateString(currUpgradeState));
                    UI_UpdateUIUpgProgressState(EnumUpgradeProgressState.UPG_PROGRESS_IDLE);
                    break;
            }
        }
        #endregion


        #region ** Telnet Handlers **

        /// <summary>
        /// Handles data arrived from Telnet
        /// </summary>
        /// <param name="data">Command object its data arrived</param>
        public void HandleTelnetDataArrival(CommunicationObject data)
        {
            LogMessage(EnumLogLevel.INFO, "[Call]: HandleTelnetDataArrival()");

            pic.ProcessTelnetData(data);
        }

        #endregion


        #region ** FTP Handlers **
        /// <summary>
        /// Process response from server after it completed Ftp protocol connection
        /// </summary>
        /// <param name="result">Command object its response has been completed</param>
        public void HandleFtpResponseCompleted(CommunicationObject result)
        {
            LogMessage(EnumLogLevel.INFO, "[Call]: HandleFtpResponseCompleted()");

            // If error occurs during Ftp operation
            if (result.errMsg != "NO ERROR")
            {
                HandleFTPConnectionError(result);
                return;
            }

            switch (enmFTPCommand)
            {
                //------------------------
                //--- OLD VERSION RESTORE
                case FTPCommands.NO_ACTION_CMD:

                    //Handled separately, if this Upgrader is utilized for recovery.
                    if (blnIsRestoreInProgress)
                    {
                        software.RestoreUploadComplete(result);
                    }
                    break;

                //------------------------
                //--- BIN UPGRADE

                case FTPCommands.GET_IMG_CMD:                           //obtain destination folder name
                case FTPCommands.SEARCH_ALL_BIN_FILE:                   //obtain name of old .bin file from /bin directory(PSOS)
                case FTPCommands.CD_TO_BIN_FOLDER:                      //override directory for .bin file having prefix thip2_
                case FTPCommands.DELETE_OLD_BIN_FILE:                   //delete old .bin file from /bin directory(PSOS)
                case FTPCommands.CLS_INI_PROCEED_RAWFTP:                //PROCEED_RAWFTP command after intialization
                    software.HandleFTPExecutionCompleted(result);
                    break;

                //------------------------
                //--- PIC UPGRADE
                case FTPCommands.CLOSE_CONNECTION:
                    break;
                case FTPCommands.GET_LOG_CMD:
                    break;
                case FTPCommands.UPGRADE_PIC_SA_CMD:                   // pic.s19 file put command
                    pic.HandleFTPExecutionCompleted(result);
                    break;

                default:
                    break;
            }
        }

        #endregion

        #region ** Zing Handlers **

        /// <summary>
        /// Reset a terminal
        /// </summary>
        public void ResetTerminal()
        {
            LogMessage(EnumLogLevel.INFO, "[Call]: ResetTerminal()");

            if (sckzing.IsConnected())
            {
                sckzing.Disconnect();
            }

            // The "0_0_0_0" sentinel makes UpgradePrep request the version again before any
            // upgrade that follows a reset.
            software.SetCurrVersion("0_0_0_0");
            currStateUI.SetBoxContent(BoxNumber.BOX1, BoxsContent.CURRENT_VERSION, UNKNOWN);

            //Init PIC Upgrader fields
            UI_InitTermPicFields();

            SetMouseCursor(CursorType.CT_BUSY);

            //perform ZING op using Reset API
            enmZINGCommand = ZINGCommands.RESET_CMD;
            sckzing.UpdateHost(strIPAddress);

            sckzing.Connect();
            LogMessage(EnumLogLevel.DETAIL, "tmrConnect.Enabled = True");

            LogMessage(EnumLogLevel.INFO, "--------------------------------------\n\n");
        }

        public void UI_UpdateUIUpgProgressState(EnumUpgradeProgressState state)
        {
            LogMessage(EnumLogLevel.VERBOSE, ">> UI_UpdateUIUpgState() : " + state + (int)state);

            switch (state)
            {
                case EnumUpgradeProgressState.UPG_PROGRESS_SW_BIN:
                    currStateUI.UpgradingBox(BoxNumber.BOX1);
                    SetMouseCursor(CursorType.CT_BUSY);
                    break;

                case EnumUpgradeProgressState.UPG_PROGRESS_PIC_FW:
                    currStateUI.UpgradingBox(BoxNumber.BOX2);
                    SetMouseCursor(CursorType.CT_BUSY);
                    break;

                case EnumUpgradeProgressState.UPG_PROGRESS_IDLE:
                    currStateUI.UpgradingNone();

                    SetMouseCursor(CursorType.CT_NORMAL);
                    LogMessage(EnumLogLevel.VERBOSE, "Upgrade Progress Complete. Clear Pending requests: " + state);

                    blnPicUpgradePending = false;
                    blnBinUpgradePending = false;
                    break;

                case EnumUpgradeProgressState.UPG_PROGRESS_INVALID:
                    currStateUI.UpgradingNone();
                    LogMessage(EnumLogLevel.ERROR_REPORT, "Upgrade Progress State Invalid.");
                    break;

                default:
                    currStateUI.UpgradingNone();
                    LogMessage(EnumLogLevel.ERROR_REPORT, "Unexpected Progress State, Clear Pending requests: " + state);

                    blnPicUpgradePending = false;
                    blnBinUpgradePending = false;
                    break;
            }
        }

        /// <summary>
        /// Handles the established Zing connection by sending the pending command
        /// </summary>
        public void HandleZingConnected()
        {
            LogMessage(EnumLogLevel.DETAIL, "[Call]: HandleZingConnected().");
            LogMessage(EnumLogLevel.DETAIL, "sckZing connection established.");
            LogMessage(EnumLogLevel.DETAIL, "ZING starting: \t\t" + Utility.ZingInfo(enmZINGCommand));

            try
            {
                LogMessage(EnumLogLevel.DETAIL, "tmrConnect.Enabled = False");

                if (enmZINGCommand == ZINGCommands.VERSION_CMD)
                {
                    sckzing.SendZINGCommandAndParamLong(enmZINGCommand, 1);
                }
                else
                {
                    sckzing.SendZINGCommand(enmZINGCommand);
                }
            }
            catch (Exception ze)
            {
                Console.WriteLine(ze.ToString());
            }

            // A reset gets no reply, so both response timers are stopped. The 26 s delay then lets
            // the terminal reboot before the version is fetched again.
            if (enmZINGCommand == ZINGCommands.RESET_CMD)
            {
                sckzing.tmrResponse.Stop();
                tmrResponseWait.Stop();

                LogMessage(EnumLogLevel.DETAIL, "tmrResetDelay.Enabled = True");

                // RESET_DONE marks that the reset was sent, so a later connect timeout shows
                // "please wait" instead of a reset failure.
                enmZINGCommand = ZINGCommands.RESET_DONE;
                currStateUI.SetStatus("Resetting terminal... Please wait...");
                currStateUI.LEDDisconnected();
                tmrResetDelay.Start();
            }
        }

        #endregion

        public void HandleFTPConnectionError(CommunicationObject args)
        {
            string message = args.errMsg;

            LogMessage(EnumLogLevel.ERROR_REPORT, "[Call]: HandleFTPConnectionError() ");

            //======
            // FTP Errors:
            //======
            if (message.Contains("550"))
            {
                // Remote file does not exist.
                LogMessage(EnumLogLevel.DETAIL, "File not found on terminal, UPG-State: " + Utility.CurrentUpgradeState(enmFTPCommand));
                HandleFTPFileAbsent(args);
            }
            else if (message.Contains("530"))
            {
                // Login Failed.
                SetMouseCursor(CursorType.CT_NORMAL);
                MessageBox.Show("Incorrect Username or Password! ",
                    platformName,
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                currStateUI.SetStatus("");
            }
            else if (message.Contains("451"))
            {
                currStateUI.SetStatus("Please recheck all terminal connections.");
                blnUpdateFailed = true;
                LogMessage(EnumLogLevel.INFO, "Update UPG-State: " + Utility.CurrentUpgradeState(enmFTPCommand));

                // Close the FTP connection and exit the application.
                LogMessage(EnumLogLevel.DETAIL, "inetFTP.Execute, CLOSE");
                enmFTPCommand = FTPCommands.CLOSE_CONNECTION;

                CommunicationObject co = new CommunicationObject();
                co.command = FTPOperations.CLOSE.ToString();
                ftp.BeginExecute(co);

                MessageBox.Show(CHECK_CONNECTION_AND_RESET,
                    platformName,
                    MessageBoxButtons.OK, MessageBoxIcon.Stop);

                Utility.ExitApplication();
            }
            else if (message.Contains("Unable to connect to the remote server"))
            {
                SetMouseCursor(CursorType.CT_NORMAL);
                currStateUI.SetStatus("");
                MessageBox.Show(CHECK_CONNECTION_MSG,
                                platformName,
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                DisableFTPbuttons();
                software.SetCurrVersion("0_0_0_0");
            }
            else
            {
                SetMouseCursor(CursorType.CT_NORMAL);
                LogMessage(EnumLogLevel.ERROR_REPORT, "[ Upgrade Error ] : Unexpected FTP error occurred : " + message);
                currStateUI.SetStatus("");
                software.SetCurrVersion("0_0_0_0");
                GetCurrentSoftwareVersion();  // check if it can be contacted.
                MessageBox.Show("Unexpected Error Occurred " + Environment.NewLine + "Please retry operation. ",
                    platformName,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// When a file does not exists(error code 550)
        /// </summary>
        /// <param name="args"></param>
        private void HandleFTPFileAbsent(CommunicationObject args)
        {
            LogMessage(EnumLogLevel.DETAIL, "[Call]: HandleFTPFileAbsent()");
            LogMessage(EnumLogLevel.DETAIL, "Current UPG-State:" + Utility.CurrentUpgradeState(enmFTPCommand));

            // File does not exist.
            switch (enmFTPCommand)
            {
                case FTPCommands.GET_IMG_CMD:

                    //Errors here are delegated to SW/PIC execution functions.
                    LogMessage(EnumLogLevel.ERROR_REPORT, string.Format("[ FTP ERROR ] : '{0}' does not exist on the terminal", imagePointerFileName));
                    currStateUI.SetStatus("Image-file does not exist on terminal. ");
                    blnHasImageFile = false;
                    software.UpgAction_ListBinFolder();
                    break;

                case FTPCommands.GET_LOG_CMD:
                    SetMouseCursor(CursorType.CT_NORMAL);
                    currStateUI.SetStatus("Log file doesn't exist. ");
                    break;

                case FTPCommands.SEARCH_ALL_BIN_FILE:
                    LogMessage(EnumLogLevel.ERROR_REPORT, "[Upgrade Error]: File not found");
                    software.HandleFTPExecutionCompleted(args);
                    break;

                // A missing file is expected on a first pass, so the user sees no message here.
                default:
                    //No error message here, because normal operation present this error on the
                    //first pass (file not found).  This would lead users to think that error had occured.
                    LogMessage(EnumLogLevel.ERROR_REPORT, "[ Upgrade Error ] : unexpected FTP error occurred ");
                    SetMouseCursor(CursorType.CT_NORMAL);
                    currStateUI.SetStatus("");
                    break;
            }
        }

        public void GetCurrentSoftwareVersion()
        {
            SetMouseCursor(CursorType.CT_BUSY);
            LogMessage(EnumLogLevel.INFO, "[Call]: GetCurrentSoftwareVersion()");
            DisableProgressBar();

            // This is needed to reinitialize the job of getting the UT version
            // during the case of errors
            if (sckzing.IsConnected())
            {
                sckzing.Disconnect();
            }

            // The sentinel stays in place until a version reply arrives. This is how UpgradePrep
            // knows the version is not yet known.
            software.SetCurrVersion("0_0_0_0");
            currStateUI.SetBoxContent(BoxNumber.BOX1, BoxsContent.CURRENT_VERSION, UNKNOWN);

            if (!strIPAddress.Equals(string.Empty))
            {
                currStateUI.SetStatus("Retrieving terminal software version. Please wait...");

                // Request ZING_VERSION command
                enmZINGCommand = ZINGCommands.VERSION_CMD;

                // Send command
                sckzing.Connect();
            }
            else
            {
                MessageBox.Show("Please enter terminal's IP address.");
            }
        }

        /// <summary>
        /// Handles an FTP timeout condition.
        /// </summary>
        public void HandleFTPRequestTimeout()
        {
            LogMessage(EnumLogLevel.INFO, "[Call]: HandleFTPRequestTimeout()");

            // To protect the Upgrade or Restore operations from hanging on some small
            // residual timeout action (even after the whole operation fails), an error
            // message is displayed to the user, and then the operation is ended.
            currStateUI.SetStatus("FTP Connection timeout. Checking connection... ");
            SetMouseCursor(CursorType.CT_NORMAL);
            // A timeout while the binary upgrade is starting offers to exit. Declining triggers a
            // fresh version fetch without retries.
            if (enmFTPCommand == FTPCommands.CD_TO_BIN_FOLDER ||
                enmFTPCommand == FTPCommands.DELETE_OLD_BIN_FILE ||
                enmFTPCommand == FTPCommands.SEARCH_ALL_BIN_FILE ||
                enmFTPCommand == FTPCommands.GET_IMG_CMD)
            {
                LogMessage(EnumLogLevel.ERROR_REPORT, "[Upgrade Error]: Timeout encountered during Upgrade initiation, FTP cmd=" + enmFTPCommand);

                if (MessageBox.Show("Operation failed. Close and restart Upgrader. and Please retry operation. " + Environment.NewLine +
                                        "Note: Please recheck all terminal connections." + Environment.NewLine +
                                        "Note: Please exit all other Applications before reattempting Upgrade. " + Environment.NewLine +
                                        "Do you want to Close the Upgrader now? ",
                             platformName,
                             MessageBoxButtons.YesNo,
                             MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    //---Close the application
                    Utility.ExitApplication();
                }
                else
                {
                    blnFTPTimeout = true;
                    software.SetCurrVersion("0_0_0_0");
                    blnRetryVersionFetch = false;
                    GetCurrentSoftwareVersion();
                }
            }
            else if (enmFTPCommand == FTPCommands.UPGRADE_PIC_SA_CMD && blnRetryPicUpgrade)
            {
                //Request to re-initiate the PIC upgrade, but only try once.
                currStateUI.SetStatus("Upgrading PIC");
                blnPicUpgradePending = true;
                pic.UpgradePrep();
                blnRetryPicUpgrade = false;
            }
            // Otherwise, for all other FTP commands, maybe an external application is holding the firewall
            // and blocking the software transfer, so please push unblock when prompted.
            else
            {
                LogMessage(EnumLogLevel.ERROR_REPORT, "Error. Please 'Unblock' when Prompted by Windows Firewall.");
            }

            //Switch off the progress bar
            currStateUI.UpgradingNone();
        }


        /// <summary>
        /// Handle behaviour when connection pack failed to reach destination
        /// </summary>
        public void HandleZingConnectionTimeout()
        {
            LogMessage(EnumLogLevel.INFO, "[Call]: HandleZingConnectionTimeout()");

            LogMessage(EnumLogLevel.DETAIL, "TCP connect failed for ZING command " + Utility.ZingInfo(enmZINGCommand));

            switch (enmZINGCommand)
            {
                case ZINGCommands.VERSION_CMD:
                case ZINGCommands.RELEASE_INFO:
                    software.SetCurrVersion("0_0_0_0");
                    currStateUI.SetBoxContent(BoxNumber.BOX1, BoxsContent.CURRENT_VERSION, UNKNOWN);
                    HandleVersionReqTimeout();
                    break;

                case ZINGCommands.HALT_GPRS_STACK:
                    currStateUI.SetStatus("Disconnected from terminal. Please retry operation. ");
                    SetMouseCursor(CursorType.CT_NORMAL);
                    break;

                case ZINGCommands.RESET_CMD:
                    SetMouseCursor(CursorType.CT_NORMAL);

                    MessageBox.Show("Unable to reset Talrivo terminal."
                            + System.Environment.NewLine
                            + System.Environment.NewLine
                            + "Please power cycle the Talrivo terminal manually.",
                            platformName,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation);
                    currStateUI.SetStatus("");
                    break;

                case ZINGCommands.GPS_BYPASS_MODE_CMD:
                    SetMouseCursor(CursorType.CT_NORMAL);
                    LogMessage(EnumLogLevel.ERROR_REPORT,
                        "Cannot switch GPS off. You still can upgrade Talrivo terminal or restore old software on Talrivo terminal.");
                    blnGPSBypassModeCmdFailed = true;
                    currStateUI.SetStatus("");
                    break;

                case ZINGCommands.RESET_DONE:
                    currStateUI.SetStatus("Resetting terminal... Please wait...");
                    LogMessage(EnumLogLevel.DETAIL, "Reset done. Wait for Bootup .....");
                    break;

                default:
                    SetMouseCursor(CursorType.CT_NORMAL);
                    currStateUI.SetStatus("");
                    break;
            }
        }


        /// <summary>
        /// Performs actions in response to the ZING response timeout.
        /// </summary>
        public void HandleZingResponseTimeout()
        {
            tmrResponseWait.Stop();

            LogMessage(EnumLogLevel.INFO, "[Call]: HandleZingResponseTimeout()");
            LogMessage(EnumLogLevel.INFO, "ZING Timeout!  Last command sent:" + Utility.ZingInfo(enmZINGCommand));


            // A timeout on stack halt or disk check is still treated as ready, and the binary
            // upgrade goes on without that reply.
            if (enmZINGCommand == ZINGCommands.HALT_GPRS_STACK || enmZINGCommand == ZINGCommands.CHKDSK_CMD)
            {
                sckzing.Disconnect();

                tmrResponseWait.Stop();

                upgPrepState = EnumUpgradePrepState.UPG_PREP_STACK_READY;
                LogMessage(EnumLogLevel.DETAIL, "upgPrepState = " + Utility.Util_SwUpgPrepStateString(upgPrepState));

                software.Upgrade();
            }
            else
            {
                sckzing.Disconnect();
                tmrResponseWait.Stop();

                LogMessage(EnumLogLevel.DETAIL, "tmrResponse.Enabled = false");

                // The connection test sets the Banner and the LED
                // when the SW Upgrade sequence fails on an outage.
                sckTest.UpdateHost(strIPAddress);
                sckTest.Connect();
                LogMessage(EnumLogLevel.DETAIL, "tmrConnectionTest.Enabled = true");

                if (enmZINGCommand == ZINGCommands.GPS_BYPASS_MODE_CMD)
                {
                    blnGPSBypassModeCmdFailed = true;
                }
            }
        }

        public void HandleZingResponse_Tick(Object sender, EventArgs e)
        {
            HandleZingResponseTimeout();
        }

        /// <summary>
        /// Ends the retry period of the version request.
        /// </summary>
        private void HandleTimerVersionFetch_Tick(Object sender, EventArgs e)
        {
            LogMessage(EnumLogLevel.INFO, "[Call]: HandleTimerVersionFetch_Tick()");
            tmrVersionFetch.Stop();
            LogMessage(EnumLogLevel.DETAIL, "tmrVersionFetch.Enabled = false");
            blnRetryVersionFetch = false;
        }


        /// <summary>
        /// Handles a timout condition of the connection test socket.
        /// </summary>
        public void HandleTestConnectionTimeout()
        {
            sckTest.Disconnect();

            LogMessage(EnumLogLevel.INFO, "[Call]: HandleTestConnectionTimeout()");

            SetOkToFTP(false);

            switch (enmZINGCommand)
            {
                case ZINGCommands.VERSION_CMD:
                    if (blnFTPTimeout)
                    {
                        blnFTPTimeout = false;
                        MessageBox.Show("Connection timeout. " + Environment.NewLine +
                            "Cannot connect to terminal. " + Environment.NewLine +
                            Environment.NewLine + CHECK_CONNECTION_AND_RESET,
                                        platformName,
                                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    else
                    {
                        MessageBox.Show("Software version request failed."
                    + Environment.NewLine + Environment.NewLine +
                            CHECK_CONNECTION_AND_RESET,
                            platformName,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Hand);


                        currStateUI.SetStatus("");
                    }
                    break;
                default:
                    //This is not a unanticipated event.  Example occurs when a unit is in reset, and while
                    //performing the test while the component is down, the ZING Reset becomes timed-out on the
                    //unit and connection state is disconnected.  This causes this error to be thrown.
                    LogMessage(EnumLogLevel.ERROR_REPORT, "Unexpected tmrConnectionTest_Timer() expiration.");
                    break;
            }
            currStateUI.SetStatus("Connection timeout. Please check connection");

            // This message to be displayed only in the case of 
            // PIC upgrade being pending.
            if (blnPicUpgradePending)
            {
                MessageBox.Show("Connection timeout. " +
                    "\r\nSelect the menu: 'Tools -> Get Software Version' to check terminal connectivity." +
                    "\r\nUpgrade process may be continued if connectivity to the terminal is restored. ");
            }
            SetMouseCursor(CursorType.CT_NORMAL);

            DisableFTPbuttons();

            currStateUI.UpgradingNone();
        }

        private void HandleTimerInitFtpCheck_Tick(Object sender, EventArgs e)
        {
            LogMessage(EnumLogLevel.INFO, "[Call]: HandleTimerInitFtpCheck_Tick()");

            tmrInitFtpCheck.Stop();
            LogMessage(EnumLogLevel.DETAIL, "tmrInitFtpCheck.Enabled = false");

            AppInitFtpTrigger();
        }

        private void HandleTimerResetDelay_Tick(Object sender, EventArgs e)
        {
            LogMessage(EnumLogLevel.INFO, "[Call]: HandleTimerResetDelay_Tick()");

            tmrResetDelay.Stop();

            blnIsPostUpgradeVerFetch = true;
            blnRetryVersionFetch = true;
            //Set zero-state message
            UI_InitTermPicFields();
            // At this point, update the banner to tell user what SW is loaded, and whether or not
            // the upgrade of the Modem part has been successful.
            GetCurrentSoftwareVersion();
        }



        public void HandleTestConnected()
        {
            LogMessage(EnumLogLevel.INFO, "[Call]: HandleTestConnected().");

            SetOkToFTP(true);

            // A successful test after an FTP timeout only clears the flag. Otherwise, a reachable
            // host that failed the version command is marked as having an old boot ROM.
            if (blnFTPTimeout)
            {
                blnFTPTimeout = false;
            }
            else
            {
                switch (enmZINGCommand)
                {
                    case ZINGCommands.VERSION_CMD:
                        blnOldBootRom = true;
                        currStateUI.LEDDisconnected();
                        break;
                }

                SetMouseCursor(CursorType.CT_NORMAL);
            }
            currStateUI.LEDDisconnected();
            currStateUI.SetStatus("Please check connection");
            currStateUI.UpgradingNone();
            if (blnPicUpgradePending)
            {
                MessageBox.Show("Connection timeout. " +
                    "\r\nSelect the menu: 'Tools -> Get Software Version' to check terminal connectivity." +
                    "\r\nUpgrade process may be continued if connectivity to the terminal is restored. ");
            }
            else
            {
                currStateUI.SetStatus("Please retry operation. ");
            }
        }

        private void HandleVersionReqTimeout()
        {
            LogMessage(EnumLogLevel.INFO, "HandleVersionReqTimeout()");

            string problemSummary = string.Empty;

            //=== Start timer if it hasn't been already ===
            if (!tmrVersionFetch.Enabled && blnRetryVersionFetch)
            {
                tmrVersionFetch.Start();
            }


            //=== Retry until blnRetryVersionFetch eq. false (reset by Timer) ===
            if (blnRetryVersionFetch)
            {
                currStateUI.LEDDisconnected();
                currStateUI.SetStatus("Retry Software version request. ");
                System.Threading.Thread.Sleep(500);
                LogMessage(EnumLogLevel.DETAIL, "Retrying Version request.");
                GetCurrentSoftwareVersion();
                return;
            }


            problemSummary = "Software version request failed."
                                + string.Format("(IP address: {0}).", strIPAddress)
                                + Environment.NewLine +
                                "Please check connection";
            // The note on a non-default address is shown when the subnet or host octet differs from
            // 128 or 100.
            if (blnIsPostUpgradeVerFetch && (!strTermSubnet.Equals(DEFAULT_OCTET_3) || !strTermIP.Equals(DEFAULT_OCTET_4)))
            {
                problemSummary = problemSummary
                    + Environment.NewLine + Environment.NewLine
                    + "Note: Terminal IP address is configured as non-default : 192.168."
                    + strTermSubnet + "." + strTermIP
                    + Environment.NewLine + "Please restart the Upgrader and re-attempt using the default IP address: 192.168.128.100";
                blnIsPostUpgradeVerFetch = false;
            }

            MessageBox.Show(problemSummary +
                        Environment.NewLine + Environment.NewLine +
                        "Upgrade process may be continued if connectivity to the terminal is restored. ",
                        platformName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand);

            sckTest.Connect();
            LogMessage(EnumLogLevel.DETAIL, "tmrConnectionTest.Enabled = true");
            currStateUI.SetStatus("Software version request failed.");

            currStateUI.EnableReset();
        }


        public void HandleTelnetTimeout()
        {
            LogMessage(EnumLogLevel.VERBOSE, ">> HandleTelnetTimeout()");

            SetMouseCursor(CursorType.CT_NORMAL);
            currStateUI.SetStatus("Telnet Connection timeout. Please retry operation. ");

            if (picUpgradeState == EnumPicUpgradeState.PIC_UPG_STATE_INIT_CONNECT ||
                picUpgradeState == EnumPicUpgradeState.PIC_UPG_STATE_PREP_INIT_CONNECT)
            {
                MessageBox.Show("Telnet Connection timeout. " +
                    Environment.NewLine +
                    "- Check all cable connections." +
                    Environment.NewLine +
                    "- Please power cycle the Talrivo terminal manually." +
                    Environment.NewLine +
                    "- Repeat upgrade process. ",
                                    platformName,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
            }
            else
            {
                MessageBox.Show("Telnet Connection timeout. " +
                Environment.NewLine +
                "- Check all cable connections." +
                Environment.NewLine +
                "- Repeat upgrade process. ",
                platformName,
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
            }
            currStateUI.UpgradingNone();
        }

        private void HandleTimerWlanStatusPoll_Tick(Object sender, EventArgs e)
        {
            LogMessage(EnumLogLevel.DETAIL, "HandleTimerWlanStatusPoll_Tick() ");
            tmrWlanStatusPoll.Stop();
            software.ZingReq_SendWlanVersionReq();
            wlanStatusPollCount = wlanStatusPollCount + 1;
            LogMessage(EnumLogLevel.INFO, "WLAN Status poll count: " + wlanStatusPollCount);
        }



        public void DisableFTPbuttons()
        {
            LogMessage(EnumLogLevel.INFO, "[Call]: DisableFTPbuttons()");
            currStateUI.DisableAll();
            currStateUI.EnableReset();
        }

        #endregion

        //********************
        //         UI
        //********************

        #region UI methods

        private void SetOkToFTP(bool cond)
        {
            LogMessage(EnumLogLevel.INFO, "[Call]: setOKToFTP(): " + cond);

            // do operation on GUI according to given condition
            // On - indicate connection is established
            if (cond)
            {
                currStateUI.LEDConnected();
            }
            else
            {
                currStateUI.LEDDisconnected();
            }

            //Set application's condition flag
            blnIsOkToFTP = cond;
        }

        /// <summary>
        /// A normal cursor also re-enables the controls, and a busy cursor disables them. Callers
        /// use this to lock the UI while a command is in flight.
        /// </summary>
        public bool SetMouseCursor(CursorType cType)
        {
            LogMessage(EnumLogLevel.INFO, "[Call]: SetMouseCursor(): " + cType);

            switch (cType)
            {
                case CursorType.CT_NORMAL:
                    Cursor.Current = Cursors.Default;
                    EnableButtons();
                    return true;

                case CursorType.CT_BUSY:
                    Cursor.Current = Cursors.AppStarting;
                    DisableButtons();
                    return true;
            }

            // otherwise (no meaningful action has been done)
            return false;
        }

        private void DisableButtons()
        {
            LogMessage(EnumLogLevel.DETAIL, "[Call]: DisableButtons()");

            configuration.dictionaryUpgradableComponents[SOFTWARE] = false;
            configuration.dictionaryUpgradableComponents[PIC] = false;

            currStateUI.DisableAll();
        }

        public void EnableProgressBar()
        {
            LogMessage(EnumLogLevel.DETAIL, "[Call]: EnableProgressBar()");

            currStateUI.UpdateProgressBar(0);
            currStateUI.ShowProgressBar();
        }

        public void DisableProgressBar()
        {
            LogMessage(EnumLogLevel.DETAIL, "[Call]: DisableProgressBar()");

            currStateUI.HideProgressBar();
        }


        /// <summary>
        /// Decides which components the user is allowed to upgrade and enables the controls.
        /// </summary>
        private void EnableButtons()
        {
            LogMessage(EnumLogLevel.DETAIL, "[Call]: EnableButtons()");

            // Software upgrade only if the binary's boot level is compatible with the terminal
            if (intBinBootCompatLevel >= intUtBootRomLevel)
            {
                configuration.dictionaryUpgradableComponents[SOFTWARE] = true;
            }
            else
            {
                configuration.dictionaryUpgradableComponents[SOFTWARE] = false;
            }

            if (blnPicBinaryAvailable)
            {
                configuration.dictionaryUpgradableComponents[PIC] = true;
            }
            else
            {
                configuration.dictionaryUpgradableComponents[PIC] = false;
            }

            currStateUI.EnableAll();
        }


        private void EnableUserControls()
        {
            LogMessage(EnumLogLevel.DETAIL, "[Call]: EnableUserControls()");
            SetMouseCursor(CursorType.CT_NORMAL);
            SetOkToFTP(true);
            pic.ZingReq_GetPicReleaseInfo();
        }

        #endregion


        //********************
        //       UpdaterState
        //********************

        #region Component's UI function

        /// <summary>
        /// Check whether this upgrader application is working as Factory Mode
        /// When this mode appeared, features should not be limited
        /// </summary>
        private void UI_CheckFactoryMode()
        {
            LogMessage(EnumLogLevel.VERBOSE, ">> UI_CheckFactoryMode()");

            // The flag file name is appended directly to the home directory, so the path is only
            // correct if that string ends in a separator.
            if (!File.Exists(strHomeDirectory + FACTORY_MODE_FILE_NAME))
            {
                blnFactoryUpgradeMode = false;
                currStateUI.SetTitle(platformName);
                return;
            }

            //=== Factory Mode ON
            blnFactoryUpgradeMode = true;
            currStateUI.SetTitle(string.Format("{0}: FACTORY MODE", platformName));
            LogMessage(EnumLogLevel.INFO, "Upgrader is operating in FACTORY MODE");
        }

        private void UI_InitTermPicFields()
        {
            LogMessage(EnumLogLevel.VERBOSE, ">> UI_InitTermPicFields()");
            currStateUI.SetBoxContent(BoxNumber.BOX2, BoxsContent.CURRENT_VERSION, UNKNOWN);
        }

        private void UI_DisableAntennaFunctionality()
        {
            configuration.dictionaryUpgradableComponents[ADU] = false;
        }

        private void UI_CheckLocalPICFirmware()
        {
            LogMessage(EnumLogLevel.VERBOSE, ">> UI_CheckLocalPICFirmware()");
            strPicFile = Directory.GetFiles(strHomeDirectory, PIC_FILE_NAME);

            if (strPicFile.Length == 0)
            {
                blnFactoryUpgradeMode = false;
                blnPicBinaryAvailable = false;
                currStateUI.SetBoxContent(BoxNumber.BOX2, BoxsContent.NEW_VERSION, UNAVAILABLE);
                UI_DisablePICFunctionality(false);
            }
            else
            {
                blnPicBinaryAvailable = true;

                string pic_file = strPicFile[0].ToLower();
                //needs to be shifted over 4 char for the "PIC_" substring found in the filname
                int indexofContent = pic_file.IndexOf("pic_");

                // Everything after "pic_" up to ".s19" is the version, for example "PIC_1_0_4.s19"
                // gives "1_0_4". A name without "pic_" gives index -1, and the version then starts
                // 3 characters into the file name.
                pic_file = pic_file.Substring(indexofContent + 4);

                //This is cutting off the ".s19"
                pic_file = pic_file.Substring(0, (pic_file.Length - 4));

                //These are being used to pass the PIC version to the PIC component
                pic.SetNewVersion(pic_file);

                currStateUI.SetBoxContent(BoxNumber.BOX2,
                    BoxsContent.NEW_VERSION,
                    Utility.SearchAndReplace(pic_file, "_", "."));
                UI_EnablePICFunctionality();
            }

            // If PIC is NOT available on folder, unavailable for upgrade
            if (blnPicBinaryAvailable)
            {
                configuration.dictionaryUpgradableComponents[PIC] = true;
            }
            else
            {
                configuration.dictionaryUpgradableComponents[PIC] = false;
            }
        }

        /// <summary>
        /// 1) Disables the PIC new version field
        /// 2) Optionally disables the PIC current version field
        /// 3) Marks the PIC as not upgradable
        /// </summary>
        /// <param name="blnAll"></param>
        private void UI_DisablePICFunctionality(bool blnAll)
        {
            LogMessage(EnumLogLevel.VERBOSE, ">> UI_DisablePICFunctionality()");

            currStateUI.DisableBoxContent(BoxNumber.BOX2, BoxsContent.NEW_VERSION);
            if (blnAll)
            {
                currStateUI.DisableBoxContent(BoxNumber.BOX2, BoxsContent.CURRENT_VERSION);
            }
            configuration.dictionaryUpgradableComponents[PIC] = false;
        }


        private void UI_EnablePICFunctionality()
        {
            currStateUI.EnableBoxContent(BoxNumber.BOX2, BoxsContent.NEW_VERSION);
            currStateUI.EnableBoxContent(BoxNumber.BOX2, BoxsContent.CURRENT_VERSION);

            if (blnPicBinaryAvailable)
            {
                LogMessage(EnumLogLevel.INFO, "PIC binary available !");
            }
            else
            {
                LogMessage(EnumLogLevel.INFO, "PIC binary unavailable !");
                configuration.dictionaryUpgradableComponents[PIC] = false;
            }
        }


        /// <summary>
        /// Requests the current software version from the terminal.
        /// </summary>
        public void ZingReq_GetCurrentSoftwareVersion()
        {
            LogMessage(EnumLogLevel.VERBOSE, ">> ZingReq_GetCurrentSoftwareVersion()");

            if (sckzing.IsConnected())
            {
                sckzing.Disconnect();
            }
            SetMouseCursor(CursorType.CT_BUSY);
            software.SetCurrVersion("0_0_0_0");
            currStateUI.SetBoxContent(BoxNumber.BOX1, BoxsContent.CURRENT_VERSION, UNKNOWN);
            currStateUI.SetStatus("Retrieving terminal software version. ");
            enmZINGCommand = ZINGCommands.VERSION_CMD;
            sckzing.UpdateHost(strIPAddress);
            sckzing.Connect();
        }




        #endregion



        #region Utility functions

        private string GetVersionString(string strSource)
        {
            string mCurrentRelease = String.Empty;

            // This method needs to work for all product versions, as it is called from
            // the same place regardless of whether a 'Wave' version or 'NewSauce' version is
            // in use.
            //
            // Here is an example of the current version content for a Wave build
            //Wave0_2_3_0 - Oct  6 2009 (Talrivo HSP Operational), T2225_1_8_50 v200_2_2 (STDC v2.2 - Win32)
            //
            // Here is an example of the current version content for a NewSauce build
            // NewSauce4-Wave0_2_9_17 - Sep  5 2010 (Talrivo HSP Operational), T2225_1_8_50 v200_2_2 (STDC v2.2 - Win32)

            string strSourceTrim = strSource.Substring(0, strSource.IndexOf(" "));

            //seive through the string by reading every character in the current software version string....
            for (int i = 0; i < strSourceTrim.Length; i++)
            {
                char character = strSourceTrim[i]; //check each iteration if the character is a number or a decimal point
                if (((character >= '0') & (character <= '9')) | (character == '.')) //only numbers are extracted this way
                {
                    mCurrentRelease += (strSourceTrim[i].ToString());  //add each number to the variable mCurrentRelease
                }
            }
            return mCurrentRelease;
        }



        #endregion



        /// <summary>
        /// Finish the upgradation of the software and start a new version querey
        /// </summary>
        public void UpgradeComplete()
        {
            LogMessage(EnumLogLevel.INFO, "[Call]: UpgradeComplete()");

            blnRetryVersionFetch = true;
            ZingReq_GetCurrentSoftwareVersion();
        }



        #region BOOTROM Check
        private void AppInitFtpTrigger()
        {
            LogMessage(EnumLogLevel.DETAIL, "[Call]: AppInitFtpTrigger()");

            string strFileName = "upg_test.txt";

            // A 3-step put, get and delete of a small file checks FTP access once. The local copy
            // is removed afterwards, whatever the outcome.
            string strLocalQualifiedFileName = strLocalAppDataLocation + strFileName;
            string strRemoteQualifiedFileName = "/tffs0/" + strFileName;

            //ftp initialization
            if (ftp.FtpConnectionSetup())
            {
                LogMessage(EnumLogLevel.INFO, "Attempting Init FTP checks.");

                try
                {
                    File.WriteAllText(strLocalQualifiedFileName, "Test Data. Test Data. Test Data. Test Data.");
                }
                catch (Exception ex)
                {
                    LogMessage(EnumLogLevel.ERROR_REPORT, string.Format("Cannot write locally. Error message : {0}", ex.ToString()));
                    return;
                }

                if (!ftp.Upload(strLocalQualifiedFileName, strRemoteQualifiedFileName).Contains("NO ERROR"))
                {
                    LogMessage(EnumLogLevel.ERROR_REPORT, "Test file PUT failure.");
                }
                else
                {
                    LogMessage(EnumLogLevel.INFO, "Test file PUT Successful.");

                    if (!ftp.Download(strRemoteQualifiedFileName, strLocalQualifiedFileName).Contains("NO ERROR"))
                    {
                        LogMessage(EnumLogLevel.ERROR_REPORT, "Test file GET failure.");
                    }
                    else
                    {
                        LogMessage(EnumLogLevel.INFO, "Test file GET Successful.");

                        if (!ftp.Delete(strRemoteQualifiedFileName).Contains("NO ERROR"))
                        {
                            LogMessage(EnumLogLevel.ERROR_REPORT, "Test file DEL failure.");
                        }
                        else
                        {
                            LogMessage(EnumLogLevel.INFO, "Test file DEL Successful.");
                            currStateUI.SetStatus("Upgrader Initialization Successful. ");
                        }
                    }
                }

                string[] files = Directory.GetFiles(strLocalAppDataLocation, strFileName);
                foreach (string file in files)
                {
                    Utility.DeleteLocalFile(file);
                }
            }
        }
        #endregion

    }
}
