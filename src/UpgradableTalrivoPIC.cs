/*
 * Runs a PIC firmware upgrade on a terminal. It uploads the PIC binary over FTP, then steps a
 * Telnet shell session through a state machine driven by the replies, and uses timers to limit
 * waits and to pace restarts. UpgradePrep checks the release-series prefix and Upgrade starts the
 * FTP put. HandleFTPExecutionCompleted then calls HandleTerminalRestart, which opens Telnet either
 * in the PREP states or, in boot-ROM mode, straight in the post-restart states. ProcessTelnetData
 * advances talrivo.picUpgradeState by one reply at a time; all progress lives in fields of the
 * shared TalrivoPlatform. ZingReq_GetPicReleaseInfo separately starts a Zing request for the PIC
 * release information.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Timers;
namespace UpgraderPlus
{
    /// <summary>
    /// Class <c>UpgradableTalrivoPIC</c>
    /// Encapsulates unique aspects of upgrading a Talrivo PIC
    /// </summary>
    public class UpgradableTalrivoPIC : Upgradable
    {
        //Shared Mutable State
        private TalrivoPlatform talrivo;
        /// <summary>
        /// Transport objects copied from the platform in the constructor. The ftp upload, the
        /// telnet shell session and the zing release-info request all act on these same instances,
        /// so connecting or disconnecting here affects the platform's connections too.
        /// </summary>
        private ZingSender zing;
        private FtpSender ftp;
        private TelnetSender telnet;
        /// <summary>
        /// Status-bar handle taken from the platform. It also supplies the current version text,
        /// read from box 2 in Util_PICReleaseSeriesPermitsUpgrade.
        /// </summary>
        public StateUI currStateUI;

        /// <summary>
        /// One-shot 25 s timer started when the reflash command has been answered. When it fires,
        /// HandlePicUpgResetDelay asks the user to power the terminal up.
        /// </summary>
        private System.Timers.Timer tmrPicUpgResetDelay;
        /// <summary>
        /// One-shot 20 s watchdog. Each Telnet step that sends a command calls Start again, and
        /// every firing counts toward the abort limit in HandlePicUpgradeCountTimer.
        /// </summary>
        private System.Timers.Timer tmrPicUpgrCnt;
        /// <summary>
        /// One-shot 5 s timer started after the PREP phase finishes. When it fires it asks the
        /// platform to reset the terminal.
        /// </summary>
        private System.Timers.Timer tmrFiveSecDelayedReset;
        /// <summary>
        /// Number of times the watchdog has fired. Steps do not reset it; only the abort, the
        /// battery block and HandlePicUpgResetDelay set it back to 0.
        /// </summary>
        private int intPicUpgrCounter;
        /// <summary>
        /// Captures the platform's UI and transport objects and marks both versions unknown. It
        /// creates the three timers with AutoReset off, so each one fires at most once per Start
        /// call. The timers are not started here. Their Elapsed handlers run on a thread-pool
        /// thread because no SynchronizingObject is set.
        /// </summary>
        public UpgradableTalrivoPIC(TalrivoPlatform platform)
        {
            currStateUI = platform.GetUIState();
            talrivo = platform;
            newVersion = TalrivoPlatform.UNKNOWN;
            currVersion = TalrivoPlatform.UNKNOWN;
            zing = platform.sckzing;
            ftp = platform.ftp;
            telnet = platform.telnet;

            this.tmrPicUpgResetDelay = new System.Timers.Timer();
            this.tmrPicUpgResetDelay.Interval = 25000;
            // With AutoReset false the timer stops after one Elapsed event. Any wait that should
            // be timed again has to call Start again.
            this.tmrPicUpgResetDelay.AutoReset = false;
            this.tmrPicUpgResetDelay.Elapsed += new System.Timers.ElapsedEventHandler(this.HandlePicUpgResetDelay);

            this.tmrPicUpgrCnt = new System.Timers.Timer();
            this.tmrPicUpgrCnt.Interval = 20000;
            this.tmrPicUpgrCnt.AutoReset = false;
            this.tmrPicUpgrCnt.Elapsed += new System.Timers.ElapsedEventHandler(this.HandlePicUpgradeCountTimer);

            this.tmrFiveSecDelayedReset = new System.Timers.Timer();
            this.tmrFiveSecDelayedReset.Interval = 5000;
            this.tmrFiveSecDelayedReset.AutoReset = false;
            this.tmrFiveSecDelayedReset.Elapsed += new System.Timers.ElapsedEventHandler(this.HandleFiveSecDelayedReset_Tick);
        }


        /// <summary>
        /// Gate run before the upload. If the release-series check fails, it reports the conflict
        /// and returns without changing currUpgradeState. Otherwise it marks the binary stage done
        /// and hands control back to the platform's upgrade-state handler.
        /// </summary>
        public override void UpgradePrep()
        {
            talrivo.LogMessage(EnumLogLevel.VERBOSE, ">> PIC.UpgradePrep()");
            // This throws if newVersion, or the current version shown in the UI, is shorter than
            // two characters, because the helper takes a two-character Substring of each.
            if (Util_PICReleaseSeriesPermitsUpgrade(newVersion) == false)
            {
                currStateUI.SetStatus("PIC Release Series conflict detected. PIC Upgrade not possible. ");

                // MessageBox.Show is modal, so the cursor is reset only after the user dismisses
                // the error.
                MessageBox.Show("PIC Release Series conflict detected.  PICUpgrade not possible. ", talrivo.GetPlatformName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                talrivo.SetMouseCursor(CursorType.CT_NORMAL);
                return;
            }
            // Setting currUpgradeState before calling Handle_UpgradeState lets the platform move
            // on to its next stage from this new state.
            talrivo.currUpgradeState = EnumUpgradeState.UPG_STATE_BIN_DONE;
            talrivo.LogMessage(EnumLogLevel.INFO, "currUpgradeState = UPG_STATE_BIN_DONE");
            talrivo.Handle_UpgradeState();
        }


        /// <summary>
        /// Starts the FTP put of the PIC binary. The cursor stays busy until a later step resets
        /// it. The work continues in HandleFTPExecutionCompleted once the transfer ends.
        /// </summary>
        public override void Upgrade()
        {
            talrivo.LogMessage(EnumLogLevel.VERBOSE, ">> PIC.Upgrade()");
            talrivo.SetMouseCursor(CursorType.CT_BUSY);

            // Only the first entry of strPicFile is uploaded; any further entries are ignored. An
            // empty array takes the error branch.
            if (talrivo.strPicFile.Length > 0)
            {
                // Set before BeginExecute so that the completion handler knows the finished FTP
                // command was this upload.
                talrivo.enmFTPCommand = FTPCommands.UPGRADE_PIC_SA_CMD;
                talrivo.LogMessage(EnumLogLevel.DETAIL, "FTP state : UPGRADE_PIC_SA_CMD");

                CommunicationObject args = new CommunicationObject();
                args.command = FTPOperations.PUT.ToString();
                args.arg2 = talrivo.strPicFile[0]; // Local File
                args.arg1 = TalrivoPlatform.TARGET_PIC_BIN; // Remote File
                talrivo.UI_UpdateUIUpgProgressState(EnumUpgradeProgressState.UPG_PROGRESS_PIC_FW);
                currStateUI.SetStatus("PIC:Uploading software! Wait... ");
           
                // Asynchronous, so this call returns at once. The outcome is seen only through
                // HandleFTPExecutionCompleted.
                ftp.BeginExecute(args);
            }
            else
            {
                // When no PIC file is found, the method returns after resetting the cursor and
                // leaves both upgrade states untouched.
                MessageBox.Show("Unable to find pic-binary in home directory " + talrivo.strHomeDirectory + "." + Environment.NewLine + "Please copy PIC file in " + talrivo.strHomeDirectory, talrivo.GetPlatformName(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                talrivo.SetMouseCursor(CursorType.CT_NORMAL);
                return;
            }

        }


        /// <param name="result"></param>
        public void HandleFTPExecutionCompleted(CommunicationObject result)
        {
            // Chooses its action from talrivo.enmFTPCommand, not from result; the result argument
            // is only received. Any command other than the PIC upload falls through and changes
            // nothing.
            talrivo.LogMessage(EnumLogLevel.DETAIL, "[Call]: HandleFTPExecutionCompleted()" + talrivo.enmFTPCommand.ToString());
            switch (talrivo.enmFTPCommand)
            {
                case FTPCommands.UPGRADE_PIC_SA_CMD:
                    talrivo.LogMessage(EnumLogLevel.DETAIL, "Closing FTP connection");
                    // Recording CLOSE_CONNECTION means a second completion for the same transfer
                    // falls into the default case and does not restart the Telnet sequence.
                    talrivo.enmFTPCommand = FTPCommands.CLOSE_CONNECTION;
                    currStateUI.SetStatus("PIC Successfully uploaded! Wait... ");
                    // Must be set before HandleTerminalRestart, which proceeds only when
                    // picUpgradeState is PREP_INIT_CONNECT.
                    talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_PREP_INIT_CONNECT;
                    talrivo.LogMessage(EnumLogLevel.DETAIL, "picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));
                    HandleTerminalRestart();
                    break;
                default:
                    break;

            }
        }


        /// <summary>
        /// Opens the Telnet session that carries the rest of the upgrade. Boot-ROM mode skips the
        /// PREP steps: InitPICUpgradeBootRom moves the state straight to INIT_CONNECT. The normal
        /// path keeps PREP_INIT_CONNECT, so the pointer-file backup and terminal restart run first.
        /// In any other state the method does nothing.
        /// </summary>
        private void HandleTerminalRestart()
        {
            talrivo.LogMessage(EnumLogLevel.INFO, "HandleTerminalRestart(). Expected Connection closure. UPG-State: " + Utility.CurrentUpgradeState(talrivo.enmFTPCommand));
            if (talrivo.picUpgradeState == EnumPicUpgradeState.PIC_UPG_STATE_PREP_INIT_CONNECT)
            {
                if (talrivo.blnBootRomMode == true)
                {
                    talrivo.LogMessage(EnumLogLevel.INFO, "Initializing PIC Upgrade.");
                    talrivo.UI_UpdateUIUpgProgressState(EnumUpgradeProgressState.UPG_PROGRESS_PIC_FW);
                    InitPICUpgradeBootRom();
                }
                else
                {
                    talrivo.LogMessage(EnumLogLevel.INFO, "Start Preparing for PIC Upgrade");
                    talrivo.UI_UpdateUIUpgProgressState(EnumUpgradeProgressState.UPG_PROGRESS_PIC_FW);
                    UPG_PreparePICUpgrade();
                }
            }
        }

        /// <summary>
        /// Sets INIT_CONNECT before connecting, so the first login prompt is handled by the
        /// post-restart branch of ProcessTelnetData.
        /// </summary>
        public void InitPICUpgradeBootRom()
        {
            talrivo.LogMessage(EnumLogLevel.VERBOSE, ">> InitPICUpgradeBootRom()");
            talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_INIT_CONNECT;
            talrivo.LogMessage(EnumLogLevel.DETAIL, "picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));
            // Points the Telnet client at the current IP address before connecting, in case the
            // address changed since the last session.
            telnet.UpdateHost(talrivo.strIPAddress);
            telnet.Connect();
            currStateUI.SetStatus("Attempting Upgrade PIC Connecting... ");
        }

        /// <summary>
        /// Sets no state of its own. It relies on the caller having left picUpgradeState at
        /// PREP_INIT_CONNECT, so the first reply enters the PREP login branch.
        /// </summary>
        public void UPG_PreparePICUpgrade()
        {
            talrivo.LogMessage(EnumLogLevel.VERBOSE, ">> UPG_PreparePICUpgrade()");
            telnet.UpdateHost(talrivo.strIPAddress);
            telnet.Connect();
            currStateUI.SetStatus("Attempting Upgrade PIC Connecting... ");
        }


        /// <summary>
        /// Handles one Telnet reply. Only obj.listString[0] is read, so an empty list throws before
        /// any state is checked. Each branch sends at most one command and sets the state that
        /// expects its reply.
        /// </summary>
        public void ProcessTelnetData(CommunicationObject obj)
        {
            string talrivo_recv = obj.listString[0];
            talrivo.LogMessage(EnumLogLevel.DETAIL, "__________________________________________");
            talrivo.LogMessage(EnumLogLevel.DETAIL, "processTelnetData()");
            // The cursor is set to busy on every reply. Only the abort, timeout, battery and
            // reset-delay paths set it back to normal.
            talrivo.SetMouseCursor(CursorType.CT_BUSY);
            string strSendData;
            // Telnet replies are handled as a state machine keyed on talrivo.picUpgradeState.
            // Each reply is matched by substring, and a reply that matches no branch leaves the
            // state as it is, so the next chunk is tested again against the same expectations. The
            // PREP_* states back up the image pointer file and restart the terminal. The states
            // without PREP run after the restart: they restore the pointer file and send the
            // reflash command.
            switch (talrivo.picUpgradeState)
            {
                // Three login outcomes are accepted here. A username prompt or a BSP banner with a
                // login prompt gets the user name. A bare "->" shell prompt means no login was
                // asked for, so the code changes directory at once and skips the password states.
                case EnumPicUpgradeState.PIC_UPG_STATE_PREP_INIT_CONNECT:
                    talrivo.LogMessage(EnumLogLevel.INFO, " ----------- STATE: PIC_UPG_STATE_PREP_INIT_CONNECT");
                    if (talrivo_recv.Contains(TalrivoPlatform.USERNAME_PROMPT))
                    {
                        strSendData = TalrivoPlatform.USERNAME + "\r\n";
                        talrivo.LogMessage(EnumLogLevel.DETAIL, Utility.DataOut(strSendData, strSendData.Length));
                        telnet.Send(strSendData);
                        talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_PREP_UNAME_SENT;
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));
                    }
                    else if (talrivo_recv.Contains(TalrivoPlatform.VXWORKS_BSP2C) || talrivo_recv.Contains(TalrivoPlatform.VXWORKS_BSP2A)
                        && talrivo_recv.Contains(TalrivoPlatform.BSP_USERNAME_PROMPT))
                    {
                        strSendData = TalrivoPlatform.USERNAME + "\r\n";
                        talrivo.LogMessage(EnumLogLevel.DETAIL, Utility.DataOut(strSendData, strSendData.Length));
                        telnet.Send(strSendData);
                        talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_PREP_UNAME_SENT;
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));
                    }
                    else if (talrivo_recv.Contains("->"))
                    {
                        talrivo.LogMessage(EnumLogLevel.INFO, "Connect outcome:" + Utility.DataDump(talrivo_recv, talrivo_recv.Length));
                        // Changing to /tffs0/ first lets the later copy, mv, printf and rm
                        // commands use bare file names in that directory.
                        strSendData = "cd \"/tffs0/\"" + "\r\n";
                        talrivo.LogMessage(EnumLogLevel.DETAIL, Utility.DataOut(strSendData, strSendData.Length));
                        telnet.Send(strSendData);
                        talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_PREP_LOGGEDIN;
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));
                    }
                    else if (talrivo_recv.Contains("Sorry, session limit reached."))
                    {
                        // The state stays PREP_INIT_CONNECT. MesgAbortPicUpgrade disconnects and
                        // disables the FTP buttons, so the run ends here.
                        MesgAbortPicUpgrade("Make sure there is other no active Telnet session to the TE.");
                    }
                    break;
                case EnumPicUpgradeState.PIC_UPG_STATE_PREP_UNAME_SENT:
                    talrivo.LogMessage(EnumLogLevel.INFO, " ----------- STATE: PIC_UPG_STATE_PREP_UNAME_SENT");
                    // Any reply without the password prompt leaves the state unchanged, so the
                    // next chunk is tested again for the prompt.
                    if (talrivo_recv.Contains(TalrivoPlatform.PASSWORD_PROMPT))
                    {
                        // The password line is sent but deliberately kept out of the log, unlike
                        // every other command.
                        strSendData = "TELNET_PASSWORD_PLACEHOLDER\r\n";
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "Sending Password.."); //Don't display password
                        telnet.Send(strSendData);
                        talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_PREP_PASSWD_SENT;
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));
                        currStateUI.SetStatus("Connecting... ");
                    }
                    break;
                case EnumPicUpgradeState.PIC_UPG_STATE_PREP_PASSWD_SENT:
                    talrivo.LogMessage(EnumLogLevel.INFO, " ----------- STATE: PIC_UPG_STATE_PREP_PASSWD_SENT");
                    // A "->" shell prompt after the password shows that the login succeeded. The
                    // same cd step follows as for a direct shell.
                    if (talrivo_recv.Contains("->"))
                    {
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "Connect outcome :" + Utility.DataDump(talrivo_recv, talrivo_recv.Length));
                        strSendData = "cd \"/tffs0/\"" + "\r\n";
                        talrivo.LogMessage(EnumLogLevel.DETAIL, Utility.DataOut(strSendData, strSendData.Length));
                        telnet.Send(strSendData);
                        talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_PREP_LOGGEDIN;
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));
                        currStateUI.SetStatus("Connected! ");

                    }
                    break;

                case EnumPicUpgradeState.PIC_UPG_STATE_PREP_LOGGEDIN:
                    talrivo.LogMessage(EnumLogLevel.INFO, " ----------- STATE: PIC_UPG_STATE_PREP_LOGGEDIN");
                    talrivo.SetMouseCursor(CursorType.CT_BUSY);
                    // The reply to the cd must contain the value-0 text before pic_data_show is
                    // sent. Other replies are ignored while the watchdog started below runs.
                    if (talrivo_recv.Contains("value = 0 = 0x0"))
                    {
                        strSendData = "pic_data_show" + "\r\n";
                        talrivo.LogMessage(EnumLogLevel.DETAIL, Utility.DataOut(strSendData, strSendData.Length));
                        telnet.Send(strSendData);
                        talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_PREP_CHECK_BATT;
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));
                        currStateUI.SetStatus("Preparing for PIC-Upgrade... ");
                        // First start of the watchdog in the PREP phase. If no step restarts it,
                        // the counter reaches its limit after 11 firings.
                        tmrPicUpgrCnt.Start();
                    }

                    break;
                case EnumPicUpgradeState.PIC_UPG_STATE_PREP_CHECK_BATT:
                    talrivo.LogMessage(EnumLogLevel.INFO, " ----------- STATE: PIC_UPG_STATE_CHECK_BATT");
                    talrivo.SetMouseCursor(CursorType.CT_BUSY);
                    talrivo.LogMessage(EnumLogLevel.DETAIL, "cmd outcome: " + Utility.DataDump(talrivo_recv, talrivo_recv.Length));

                    // The continue branch is tested first. A reply with BATT_PRESENT=0, or one
                    // containing FAIL or ERROR anywhere, proceeds, even if it also contains
                    // BATT_PRESENT=1. Only a reply with BATT_PRESENT=1 and none of those three
                    // strings reaches the battery branch.
                    if (talrivo_recv.Contains("BATT_PRESENT=0") || talrivo_recv.Contains("FAIL") || talrivo_recv.Contains("ERROR"))
                    {
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "cd outcome: " + Utility.DataDump(talrivo_recv, talrivo_recv.Length));
                        // The one-argument copy of the pointer file is used for its reply. In
                        // PREP_CHK_IMG, a value-0 reply leads to the backup and a value -1 reply
                        // skips it.
                        strSendData = "copy \"" + talrivo.imagePointerFileName + "\"" + "\r\n";
                        talrivo.LogMessage(EnumLogLevel.DETAIL, Utility.DataOut(strSendData, strSendData.Length));
                        telnet.Send(strSendData);
                        talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_PREP_CHK_IMG;
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));
                        currStateUI.SetStatus("Continuing Upgrade PIC");
                    }
                    else if (talrivo_recv.Contains("BATT_PRESENT=1"))
                    {   //Abort PIC Upgrade - detected Battery
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "PIC UPG FAILURE: " + Utility.DataDump(talrivo_recv, talrivo_recv.Length));

                        // The modal box blocks until the user dismisses it, so all the state
                        // resets below run afterwards.
                        MessageBox.Show("PIC Upgrade failed.  \r\n\r\nReasons for failure:  \r\n     - Battery detected. \r\nRemove the Battery and retry the PIC Upgrade. ", talrivo.GetPlatformName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // PIC_DONE plus Handle_UpgradeState lets the platform move past the PIC
                        // stage without reflashing. The watchdog and counter are cleared, and
                        // picUpgradeState returns to INIT_CONNECT before the session is dropped.
                        talrivo.currUpgradeState = EnumUpgradeState.UPG_STATE_PIC_DONE;
                        talrivo.LogMessage(EnumLogLevel.INFO, "currUpgradeState = " + Utility.Util_UpgStateString(talrivo.currUpgradeState));
                        talrivo.Handle_UpgradeState();
                        currStateUI.SetStatus("Battery detected. PIC Upgrade blocked. ");
                        talrivo.SetMouseCursor(CursorType.CT_NORMAL);
                        tmrPicUpgrCnt.Stop();
                        this.intPicUpgrCounter = 0;
                        talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_INIT_CONNECT;
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));
                        telnet.Disconnect();
                    }
                    else
                    { //Just Waiting....
                        // The state is unchanged, so the next reply chunk is checked again for the
                        // battery flag. The watchdog started in PREP_LOGGEDIN keeps counting
                        // meanwhile.
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "Just waiting for PIC info.");
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));
                    }
                    break;

                case EnumPicUpgradeState.PIC_UPG_STATE_PREP_CHK_IMG:

                    talrivo.LogMessage(EnumLogLevel.INFO, " ----------- STATE: enumPicUpgradeState.PIC_UPG_STATE_PREP_CHK_IMG");
                    talrivo.SetMouseCursor(CursorType.CT_BUSY);
                    talrivo.LogMessage(EnumLogLevel.DETAIL, "copy outcome: " + Utility.DataDump(talrivo_recv, talrivo_recv.Length));
                    // Both outcomes end in PREP_CREATE_XIMG. Value 0 goes through PREP_BKUP_IMG,
                    // so the pointer file is first renamed to uimage.txt. Value -1 writes the
                    // placeholder pointer file straight away. Any other reply waits.
                    if (talrivo_recv.Contains("value = 0 = 0x0"))
                    {

                        // uimage.txt is the backup name that the post-restart states copy in
                        // PASSWD_SENT and move back in LOGGEDIN. Renaming it here changes the
                        // recovery step too.
                        strSendData = "mv \"" + talrivo.imagePointerFileName + "\",\"uimage.txt\"" + "\r\n";
                        talrivo.LogMessage(EnumLogLevel.DETAIL, Utility.DataOut(strSendData, strSendData.Length));
                        telnet.Send(strSendData);
                        talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_PREP_BKUP_IMG;
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "mobility.picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));
                        currStateUI.SetStatus("Preparing for PIC-Upgrade... ");
                        tmrPicUpgrCnt.Start();
                    }
                    else if (talrivo_recv.Contains("value = -1 = 0xffffffff"))
                    {

                        // Writes the placeholder text into the pointer file, so the file exists
                        // for the restart even though no backup was made.
                        strSendData = "printf \"dummy_file_name \" > " + talrivo.imagePointerFileName + "\r\n";
                        talrivo.LogMessage(EnumLogLevel.DETAIL, Utility.DataOut(strSendData, strSendData.Length));
                        telnet.Send(strSendData);
                        talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_PREP_CREATE_XIMG;
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "mobility.picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));
                        currStateUI.SetStatus("Preparing for PIC-Upgrade... ");
                        tmrPicUpgrCnt.Start();
                    }
                    break;

                case EnumPicUpgradeState.PIC_UPG_STATE_PREP_BKUP_IMG:

                    talrivo.LogMessage(EnumLogLevel.INFO, " ----------- STATE: enumPicUpgradeState.PIC_UPG_STATE_PREP_BKUP_IMG");
                    talrivo.SetMouseCursor(CursorType.CT_BUSY);
                    talrivo.LogMessage(EnumLogLevel.DETAIL, "mv outcome: " + Utility.DataDump(talrivo_recv, talrivo_recv.Length));
                    // Only a value-0 reply to the mv continues. Any other reply leaves the state
                    // as is until the watchdog gives up.
                    if (talrivo_recv.Contains("value = 0 = 0x0"))
                    {
                        strSendData = "printf \"dummy_file_name \" > " + talrivo.imagePointerFileName + "\r\n";
                        talrivo.LogMessage(EnumLogLevel.DETAIL, Utility.DataOut(strSendData, strSendData.Length));
                        telnet.Send(strSendData);
                        talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_PREP_CREATE_XIMG;
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "mobility.picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));
                        currStateUI.SetStatus("Preparing for PIC-Upgrade... ");
                        tmrPicUpgrCnt.Start();
                    }
                    break;
                case EnumPicUpgradeState.PIC_UPG_STATE_PREP_CREATE_XIMG:

                    talrivo.LogMessage(EnumLogLevel.INFO, " ----------- STATE: enumPicUpgradeState.PIC_UPG_STATE_PREP_CREATE_XIMG");
                    talrivo.SetMouseCursor(CursorType.CT_BUSY);
                    talrivo.LogMessage(EnumLogLevel.DETAIL, "creat outcome: " + Utility.DataDump(talrivo_recv, talrivo_recv.Length));
                    // Any reply containing "value = " is accepted, whatever the number, so the
                    // printf result is never checked.
                    if (talrivo_recv.Contains("value = "))
                    {
                        // The 5 s timer triggers ResetTerminal after the session has been dropped
                        // here. The watchdog is stopped because the restart takes longer than its
                        // waits. PREP_REBOOT has no case below, so replies in that state only
                        // reach the default branch.
                        tmrFiveSecDelayedReset.Start();
                        tmrPicUpgrCnt.Stop();
                        talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_PREP_REBOOT;
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "mobility.picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));
                        currStateUI.SetStatus("Restart terminal prior to PIC reflash.");
                        telnet.Disconnect();
                        currStateUI.SetStatus("PIC Upgrade will continue after Restart. Please Do Not Interrupt ! ");
                    }
                    break;


                // Post-restart login, reached from boot-ROM mode or after a battery block or
                // timeout. It mirrors PREP_INIT_CONNECT but moves into the non-PREP states.
                case EnumPicUpgradeState.PIC_UPG_STATE_INIT_CONNECT:
                    talrivo.LogMessage(EnumLogLevel.INFO, " ----------- STATE: PIC_UPG_STATE_INIT_CONNECT");
                    if (talrivo_recv.Contains(TalrivoPlatform.USERNAME_PROMPT))
                    {
                        strSendData = TalrivoPlatform.USERNAME + "\r\n";
                        talrivo.LogMessage(EnumLogLevel.DETAIL, Utility.DataOut(strSendData, strSendData.Length));
                        telnet.Send(strSendData);
                        talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_UNAME_SENT;
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));
                    }
                    else if (talrivo_recv.Contains(TalrivoPlatform.VXWORKS_BSP2C) || talrivo_recv.Contains(TalrivoPlatform.VXWORKS_BSP2A)
                        && talrivo_recv.Contains(TalrivoPlatform.BSP_USERNAME_PROMPT))
                    {
                        strSendData = TalrivoPlatform.USERNAME + "\r\n";
                        talrivo.LogMessage(EnumLogLevel.DETAIL, Utility.DataOut(strSendData, strSendData.Length));
                        telnet.Send(strSendData);
                        talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_UNAME_SENT;
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));
                    }
                    else if (talrivo_recv.Contains("->"))
                    {
                        talrivo.LogMessage(EnumLogLevel.INFO, "Connect outcome:" + Utility.DataDump(talrivo_recv, talrivo_recv.Length));
                        // On a direct shell prompt only the cd is sent. The pointer-file copy that
                        // PASSWD_SENT adds is not sent here, so LOGGEDIN acts on the cd's own
                        // reply.
                        strSendData = "cd \"/tffs0/\"" + "\r\n";
                        talrivo.LogMessage(EnumLogLevel.DETAIL, Utility.DataOut(strSendData, strSendData.Length));
                        telnet.Send(strSendData);
                        talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_LOGGEDIN;
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));
                    }
                    else if (talrivo_recv.Contains("Sorry, session limit reached."))
                    {
                        MesgAbortPicUpgrade("Make sure there is other no active Telnet session to the TE.");
                    }
                    break;
                case EnumPicUpgradeState.PIC_UPG_STATE_UNAME_SENT:
                    talrivo.LogMessage(EnumLogLevel.INFO, " ----------- STATE: PIC_UPG_STATE_UNAME_SENT");
                    if (talrivo_recv.Contains(TalrivoPlatform.PASSWORD_PROMPT))
                    {
                        strSendData = "TELNET_PASSWORD_PLACEHOLDER\r\n";
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "Sending Password.."); //Don't display password
                        telnet.Send(strSendData);
                        talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_PASSWD_SENT;
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));
                        currStateUI.SetStatus("Connecting... ");
                    }
                    break;
                case EnumPicUpgradeState.PIC_UPG_STATE_PASSWD_SENT:
                    talrivo.LogMessage(EnumLogLevel.INFO, " ----------- STATE: enumPicUpgradeState.PIC_UPG_STATE_PASSWD_SENT");
                    if (talrivo_recv.Contains("->"))
                    {
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "Connect outcome :" + Utility.DataDump(talrivo_recv, talrivo_recv.Length));
                        // The cd and the copy of uimage.txt go out on one line. LOGGEDIN then
                        // chooses between removing the pointer file and restoring it from the
                        // backup, based on the reply.
                        strSendData = "cd \"/tffs0/\"; copy \"uimage.txt\"" + "\r\n";
                        talrivo.LogMessage(EnumLogLevel.DETAIL, Utility.DataOut(strSendData, strSendData.Length));
                        telnet.Send(strSendData);
                        talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_LOGGEDIN;
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "mobility.picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));
                        currStateUI.SetStatus("Recovering Image. ");

                    }
                    break;

                case EnumPicUpgradeState.PIC_UPG_STATE_LOGGEDIN:
                    talrivo.LogMessage(EnumLogLevel.INFO, " ----------- STATE: enumPicUpgradeState.PIC_UPG_STATE_LOGGEDIN");
                    talrivo.SetMouseCursor(CursorType.CT_BUSY);
                    // Value -1 is tested first. The pointer file is removed and the backup is not
                    // moved back. On value 0, uimage.txt is renamed over the pointer file. Both
                    // paths go to RECOVER_IMG and restart the watchdog.
                    if (talrivo_recv.Contains("value = -1 = 0xffffffff"))
                    {
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "cd outcome: " + Utility.DataDump(talrivo_recv, talrivo_recv.Length));
                        strSendData = "rm \"" + talrivo.imagePointerFileName + "\"" + "\r\n";
                        talrivo.LogMessage(EnumLogLevel.DETAIL, Utility.DataOut(strSendData, strSendData.Length));
                        telnet.Send(strSendData);
                        talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_RECOVER_IMG;
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "mobility.picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));
                        currStateUI.SetStatus("Recovering Image. ");
                        tmrPicUpgrCnt.Start();
                    }
                    else if (talrivo_recv.Contains("value = 0 = 0x0"))
                    {
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "cd/copy outcome: " + Utility.DataDump(talrivo_recv, talrivo_recv.Length));
                        strSendData = "mv \"uimage.txt\", \"" + talrivo.imagePointerFileName + "\"" + "\r\n";
                        talrivo.LogMessage(EnumLogLevel.DETAIL, Utility.DataOut(strSendData, strSendData.Length));

                        telnet.Send(strSendData);
                        talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_RECOVER_IMG;
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "mobility.picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));
                        currStateUI.SetStatus("Recovering Image. ");
                        tmrPicUpgrCnt.Start();
                    }
                    break;
                case EnumPicUpgradeState.PIC_UPG_STATE_RECOVER_IMG:

                    talrivo.LogMessage(EnumLogLevel.INFO, " ----------- STATE: enumPicUpgradeState.PIC_UPG_STATE_RECOVER_IMG");
                    talrivo.SetMouseCursor(CursorType.CT_BUSY);
                    // The reflash is sent only after the recovery command reports value 0. Any
                    // other reply waits here while the watchdog counts.
                    if (talrivo_recv.Contains("value = 0 = 0x0"))
                    {
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "cd outcome: " + Utility.DataDump(talrivo_recv, talrivo_recv.Length));
                        strSendData = "pic_driver_reflash 1" + "\r\n";
                        talrivo.LogMessage(EnumLogLevel.DETAIL, Utility.DataOut(strSendData, strSendData.Length));
                        telnet.Send(strSendData);
                        talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_REFLASH_SENT;
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "mobility.picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));

                        currStateUI.SetStatus("Sending PIC reflash command.");
                        tmrPicUpgrCnt.Start();
                        // Clears the platform's post-reset version-check flag and retry count, so
                        // checks made after the coming reset start from zero.
                        talrivo.postResetVerReq = false;
                        talrivo.postResetRetryCount = 0;
                    }
                    break;
                case EnumPicUpgradeState.PIC_UPG_STATE_REFLASH_SENT:
                    talrivo.LogMessage(EnumLogLevel.INFO, " ----------- STATE: enumPicUpgradeState.PIC_UPG_STATE_REFLASH_SENT");
                    talrivo.SetMouseCursor(CursorType.CT_BUSY);
                    // The check only decides whether to log. Any reply, whatever its result, moves
                    // the state to WAIT_RESET.
                    if (talrivo_recv.Contains("value = 0 = 0x0"))
                    {
                        talrivo.LogMessage(EnumLogLevel.DETAIL, "Reflash: " + Utility.DataDump(talrivo_recv, talrivo_recv.Length));
                    }
                    talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_WAIT_RESET;
                    talrivo.LogMessage(EnumLogLevel.DETAIL, "mobility.picUpgradeState = " + Utility.Util_PicUpgStateString(talrivo.picUpgradeState));
                    // The session is dropped and the 25 s prompt timer starts. currUpgradeState
                    // becomes PIC_DONE, but Handle_UpgradeState is not called here. The watchdog
                    // started in RECOVER_IMG keeps running. With reflash sent at t=0 and answered
                    // at t=3 s, it fires at 20 s, before the prompt at 28 s stops it.
                    telnet.Disconnect();
                    currStateUI.SetStatus("PIC Upgrade will continue after Restart. Please Do Not Interrupt ! ");
                    tmrPicUpgResetDelay.Start();
                    talrivo.currUpgradeState = EnumUpgradeState.UPG_STATE_PIC_DONE;
                    talrivo.LogMessage(EnumLogLevel.INFO, "currUpgradeState = " + Utility.Util_UpgStateString(talrivo.currUpgradeState));
                    break;
                case EnumPicUpgradeState.PIC_UPG_STATE_WAIT_RESET:
                    talrivo.LogMessage(EnumLogLevel.INFO, " ----------- STATE: enumPicUpgradeState.PIC_UPG_STATE_WAIT_RESET");
                    // Any reply in WAIT_RESET just returns the state to INIT_CONNECT. Nothing is
                    // sent, so the next session starts a fresh post-restart login.
                    talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_INIT_CONNECT;
                    break;
                default:
                    // Reached in PREP_REBOOT and any other state without a case. The reply is
                    // ignored apart from the cursor.
                    talrivo.SetMouseCursor(CursorType.CT_BUSY);
                    break;
            }
        }


        private void HandlePicUpgradeCountTimer(System.Object sender, System.EventArgs e)
        {
            talrivo.LogMessage(EnumLogLevel.VERBOSE, ">> HandlePicUpgradeCountTimer()");
            this.intPicUpgrCounter = this.intPicUpgrCounter + 1;
            // Because Interval is 20 s and the timer only counts when it is restarted, passing 10
            // means 11 firings, about 220 s of waiting across steps. The counter is reset to 0
            // when the upgrade ends: here, when the battery blocks it, and in HandlePicUpgResetDelay.
            if (this.intPicUpgrCounter > 10)
            {
                // On timeout the watchdog and counter are cleared, the user is told, and then the
                // session is dropped. Because the box is modal, the disconnect waits for the user
                // to dismiss it.
                tmrPicUpgrCnt.Stop();
                this.intPicUpgrCounter = 0;
                talrivo.SetMouseCursor(CursorType.CT_NORMAL);
                MessageBox.Show("PIC Upgrade failed. Click 'OK' and try again. If it fails again, contact technical support.", talrivo.GetPlatformName(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                telnet.Disconnect();
                // Returning to INIT_CONNECT means the next Telnet session starts at the
                // post-restart login. currUpgradeState is left unchanged.
                talrivo.picUpgradeState = EnumPicUpgradeState.PIC_UPG_STATE_INIT_CONNECT;
                currStateUI.SetStatus("");
            }
        }


        /// <summary>
        /// Runs 5 s after the PREP phase ends. blnRetryVersionFetch is cleared before the platform
        /// resets the terminal.
        /// </summary>
        private void HandleFiveSecDelayedReset_Tick(System.Object sender, System.EventArgs e)
        {
            talrivo.LogMessage(EnumLogLevel.VERBOSE, ">> HandleFiveSecDelayedReset_Tick()");
            tmrFiveSecDelayedReset.Stop();
            talrivo.blnRetryVersionFetch = false;
            talrivo.ResetTerminal();
        }


        /// <summary>
        /// Runs 25 s after the reflash reply. OK calls UpgradeComplete; Cancel skips it. In both
        /// cases the watchdog is stopped, the counter is reset and the cursor returns to normal.
        /// </summary>
        private void HandlePicUpgResetDelay(System.Object sender, System.EventArgs e)
        {
            talrivo.LogMessage(EnumLogLevel.VERBOSE, ">> HandlePicUpgResetDelay()");
            tmrPicUpgResetDelay.Stop();

            if (MessageBox.Show("- Power-up the terminal manually by pressing the Power-button. \r\n- Wait until the the unit is Powered up. \r\n- Click 'OK' to continue when the unit is up. \r\n", talrivo.GetPlatformName(),
                               MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
            {
                talrivo.UpgradeComplete();
            }

            tmrPicUpgrCnt.Stop();
            this.intPicUpgrCounter = 0;
            talrivo.SetMouseCursor(CursorType.CT_NORMAL);
        }


        /// <summary>
        /// Restore is not offered for the PIC; both restore entry points throw
        /// NotSupportedException.
        /// </summary>
        public override void RestorePrep()
        {
            throw new NotSupportedException();
        }

        public override void Restore()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Ends a run that cannot continue. picUpgradeState is left where it was, the session is
        /// dropped, and the FTP buttons are disabled, so the status text tells the user to restart
        /// the application.
        /// </summary>
        private void MesgAbortPicUpgrade(string mesg)
        {
            currStateUI.SetStatus("PIC Upgrade failed. Close and restart Upgrader. ");
            MessageBox.Show("PIC Upgrade failed. Close and restart Upgrader. " + Environment.NewLine + mesg, talrivo.GetPlatformName(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            telnet.Disconnect();
            talrivo.SetMouseCursor(CursorType.CT_NORMAL);
            talrivo.DisableFTPbuttons();
        }

        /// <summary>
        /// In boot-ROM mode the version check is skipped and control goes straight back to the
        /// platform's upgrade-state handler. Otherwise any open Zing connection is closed first, so
        /// the new request starts on a fresh connection to the current address.
        /// </summary>
        public void ZingReq_GetPicReleaseInfo()
        {
            talrivo.LogMessage(EnumLogLevel.VERBOSE, ">> ZingReq_GetPicReleaseInfo()");
            if (talrivo.blnBootRomMode == true) //Skip PIC version check for BOOT-ROM mode
            {
                talrivo.LogMessage(EnumLogLevel.INFO, "Skipping PIC version check due to BOOTROM mode");
                talrivo.Handle_UpgradeState();
                return;
            }
            if (zing.IsConnected() == true)
            {
                zing.Disconnect();
            }
            talrivo.SetMouseCursor(CursorType.CT_BUSY);

            try
            {
                // With an empty IP address no request is made and the user is asked to enter one.
                if (!(talrivo.strIPAddress == ""))
                {
                    currStateUI.SetStatus("Fetching PIC Release Info ...");
                    // PIC_REL_INFO is recorded in enmZINGCommand before connecting, so the Zing
                    // reply can be matched to this request.
                    talrivo.enmZINGCommand = ZINGCommands.PIC_REL_INFO;
                    zing.UpdateHost(talrivo.strIPAddress);
                    zing.Connect();
                    talrivo.LogMessage(EnumLogLevel.DETAIL, "tmrConnect.Enabled = True");
                }
                else
                {
                    MessageBox.Show("Please enter terminal's IP address.", talrivo.GetPlatformName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception e_PicRelInfo)
            {
                talrivo.LogMessage(EnumLogLevel.ERROR_REPORT, ">> e_PicRelInfo");
                talrivo.LogMessage(EnumLogLevel.DETAIL, Environment.NewLine + e_PicRelInfo.ToString());
            }
        }



        /// <summary>
        /// Returns true when the upgrade may go ahead: either the release prefixes match or factory
        /// mode is on. It returns false when the upgrade is blocked.
        /// </summary>
        private bool Util_PICReleaseSeriesPermitsUpgrade(string strNewVersion)
        {
            talrivo.LogMessage(EnumLogLevel.VERBOSE, ">> Util_PICReleaseSeriesPermitsUpgrade()");
            bool retVal = false;

            // Only the current version has its dots replaced before the first two characters are
            // compared. For example, current 3.1.0 becomes 3_1_0 with prefix 3_, which matches a
            // newVersion starting 3_ but not one starting 3.
            string strCurrVersion = currStateUI.GetBoxContents(BoxNumber.BOX2, BoxsContent.CURRENT_VERSION);
            strCurrVersion = Utility.SearchAndReplace(strCurrVersion, ".", "_");
            // Substring(0, 2) throws ArgumentOutOfRangeException when either string is shorter
            // than two characters, so both versions need at least two characters.
            strCurrVersion = strCurrVersion.Substring(0, 2);
            string strPICVersion = strNewVersion.Substring(0, 2);
            talrivo.LogMessage(EnumLogLevel.INFO, "Current PIC Ver:  Prefix: " + strCurrVersion);
            talrivo.LogMessage(EnumLogLevel.INFO, "Upgrading PIC Ver:  Prefix: " + strPICVersion);

            if (strCurrVersion.Equals(strPICVersion))
            {
                retVal = true;
                talrivo.LogMessage(EnumLogLevel.INFO, "Release Streams Match !");
            }
            else if (talrivo.blnFactoryUpgradeMode == true)
            {
                retVal = true; //Allow PIC to be upgraded in factory mode
                talrivo.LogMessage(EnumLogLevel.INFO, "Factory mode Override !");
            }
            else
            {
                retVal = false;
                talrivo.LogMessage(EnumLogLevel.INFO, "PIC Upgrade Not permitted !");
            }
            return retVal;
        }
    }
}
