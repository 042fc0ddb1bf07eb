using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace UpgraderPlus
{
    /// <summary>
    /// Class <c>UpgradableTalrivoSoftware</c>
    /// Encapsulates unique aspects of upgrading and restoring the Talrivo software image
    /// </summary>
    public class UpgradableTalrivoSoftware : Upgradable
    {
        //Shared Mutable State
        private TalrivoPlatform talrivo;
        /// <summary>
        /// Both are the platform's own senders, taken once here. The platform receives their
        /// completions.
        /// </summary>
        private ZingSender zing;
        private FtpSender ftp;
        public StateUI currStateUI;

        /// <summary>
        /// Names of the old images found in the image folder, deleted before the upload.
        /// </summary>
        private List<string> oldBinFiles = new List<string>();
        /// <summary>
        /// Local path of the backed-up release that Restore puts back.
        /// </summary>
        private string strRestoreFile;

        public UpgradableTalrivoSoftware(TalrivoPlatform platform)
        {
            currStateUI = platform.GetUIState();
            talrivo = platform;
            // Both versions start as the platform's UNKNOWN marker.
            newVersion = TalrivoPlatform.UNKNOWN;
            currVersion = TalrivoPlatform.UNKNOWN;
            zing = platform.sckzing;
            ftp = platform.ftp;
        }

        public void ZingReq_SendWlanVersionReq()
        {
            talrivo.LogMessage(EnumLogLevel.VERBOSE, ">> ZingReq_SendWlanVersionReq()");
            currStateUI.SetStatus("Retrieving WLAN version info...");
            SendZingCommand(ZINGCommands.WLAN_VERSION_REQ);
        }

        public override void UpgradePrep()
        {
            talrivo.LogMessage(EnumLogLevel.VERBOSE, ">> Software.UpgradePrep()");
            talrivo.UI_UpdateUIUpgProgressState(EnumUpgradeProgressState.UPG_PROGRESS_SW_BIN);
            currStateUI.SetStatus("Preparing Terminal FileSystem for Upgrade.. ");
            // Back to IDLE first. A STACK_READY left over from an earlier run would make Upgrade()
            // skip straight to the FTP transfer.
            talrivo.upgPrepState = EnumUpgradePrepState.UPG_PREP_IDLE;
            talrivo.LogMessage(EnumLogLevel.DETAIL, "upgPrepState = " + Utility.Util_SwUpgPrepStateString(talrivo.upgPrepState));
            // The reply, or its timeout, brings the platform back to Upgrade().
            SendZingCommand(ZINGCommands.CHKDSK_CMD);
        }

        /// <summary>
        /// Called by the platform as each preparation step completes or times out.
        /// </summary>
        public override void Upgrade()
        {
            talrivo.LogMessage(EnumLogLevel.VERBOSE, ">> Software.Upgrade(), upgPrepState = " + Utility.Util_SwUpgPrepStateString(talrivo.upgPrepState));
            // The steps run FS_READY, then HALT_GPRS_STACK, then STACK_READY, then the FTP read.
            // IDLE and ALL_DONE do nothing, so a late call starts no second transfer.
            switch (talrivo.upgPrepState)
            {
                case EnumUpgradePrepState.UPG_PREP_FS_READY:
                    currStateUI.SetStatus("Checking Terminal Readiness ...");
                    SendZingCommand(ZINGCommands.HALT_GPRS_STACK);
                    break;

                case EnumUpgradePrepState.UPG_PREP_STACK_READY:
                    // Set ALL_DONE before the transfer starts, so a repeated call cannot begin it
                    // again.
                    talrivo.upgPrepState = EnumUpgradePrepState.UPG_PREP_ALL_DONE;
                    talrivo.LogMessage(EnumLogLevel.DETAIL, "upgPrepState = " + Utility.Util_SwUpgPrepStateString(talrivo.upgPrepState));
                    currStateUI.SetStatus("Upgrade in Progress ... ");
                    // Read the image pointer file: it names the running image, which is backed up.
                    talrivo.enmFTPCommand = FTPCommands.GET_IMG_CMD;
                    BeginFtp(FTPOperations.READ, "/tffs0/" + talrivo.imagePointerFileName, string.Empty, null);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Lists the terminal's image folder. The platform also calls it when the pointer file is
        /// absent.
        /// </summary>
        public void UpgAction_ListBinFolder()
        {
            talrivo.LogMessage(EnumLogLevel.VERBOSE, ">> UpgAction_ListBinFolder()");
            currStateUI.SetStatus("Retrieving list of binary files..");
            talrivo.enmFTPCommand = FTPCommands.SEARCH_ALL_BIN_FILE;
            BeginFtp(FTPOperations.LIST, "/tffs0/" + talrivo.imageDirectoryName, string.Empty, null);
        }

        /// <param name="result"></param>
        public void HandleFTPExecutionCompleted(CommunicationObject result)
        {
            talrivo.LogMessage(EnumLogLevel.DETAIL, "[Call]: Software.HandleFTPExecutionCompleted() " + talrivo.enmFTPCommand.ToString());
            switch (talrivo.enmFTPCommand)
            {
                case FTPCommands.GET_IMG_CMD:
                    // The pointer file holds the running image's path.
                    // "/tffs0/app/thip2_1_2_3_4.bin" is backed up as
                    // strBackupDirectory\thip2_1_2_3_4.bin.
                    string runningImage = result.status.Trim();
                    talrivo.LogMessage(EnumLogLevel.INFO, "Running image: " + runningImage);
                    talrivo.blnHasImageFile = true;
                    currStateUI.SetStatus("Backing up current Release ...");
                    string backupResult = ftp.Download(runningImage,
                        talrivo.strBackupDirectory + "\\" + runningImage.Substring(runningImage.LastIndexOf('/') + 1));
                    // A failed backup is only logged and the upgrade goes on, so Restore may find
                    // no copy of this release.
                    if (backupResult.Contains("NO ERROR"))
                    {
                        currStateUI.SetStatus("Release Backup Successful !");
                    }
                    else
                    {
                        talrivo.LogMessage(EnumLogLevel.ERROR_REPORT, "Backup failed: " + backupResult);
                    }
                    UpgAction_ListBinFolder();
                    break;

                case FTPCommands.SEARCH_ALL_BIN_FILE:
                    // A LIST line ends with the entry's name (and '\r' from a CRLF server).
                    oldBinFiles = result.listString
                        .Select(line => line.Trim().Split(' ').Last())
                        .Where(name => name.StartsWith(talrivo.binFilePrefix))
                        .ToList();
                    talrivo.LogMessage(EnumLogLevel.INFO, "Old images: " + string.Join(", ", oldBinFiles));
                    // With nothing to delete, no DELETE with an empty list is ever started.
                    if (oldBinFiles.Count == 0)
                    {
                        UploadNewImage();
                        break;
                    }
                    currStateUI.SetStatus("Cleaning up obsolete files");
                    talrivo.enmFTPCommand = FTPCommands.DELETE_OLD_BIN_FILE;
                    // All deletions go in one operation with full paths, and their completion
                    // comes back once, as DELETE_OLD_BIN_FILE.
                    BeginFtp(FTPOperations.DELETE, string.Empty, string.Empty,
                        oldBinFiles.Select(name => GetImagePath(name)).ToList());
                    break;

                case FTPCommands.DELETE_OLD_BIN_FILE:
                    // The upload goes ahead whatever the deletion returned.
                    UploadNewImage();
                    break;

                case FTPCommands.CLS_INI_PROCEED_RAWFTP:
                    currStateUI.SetStatus("Successfully uploaded! Wait... ");
                    // The pointer is written only after the upload completes, so the terminal
                    // never boots a partial image.
                    WriteImagePointer(GetImagePath(GetNewImageName()));
                    talrivo.currUpgradeState = EnumUpgradeState.UPG_STATE_BIN_DONE;
                    talrivo.LogMessage(EnumLogLevel.INFO, "currUpgradeState = " + Utility.Util_UpgStateString(talrivo.currUpgradeState));
                    talrivo.ResetTerminal();
                    break;

                default:
                    break;
            }
        }

        public override void RestorePrep()
        {
            talrivo.LogMessage(EnumLogLevel.VERBOSE, ">> Software.RestorePrep()");
            string[] backups = Directory.GetFiles(talrivo.strBackupDirectory, talrivo.binFilePattern);
            if (backups.Length == 0)
            {
                currStateUI.SetStatus("No Restore versions available. Restore not possible. ");
                MessageBox.Show("No Restore versions available. Restore not possible. ", talrivo.GetPlatformName(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // The newest backup is the release that ran before the last upgrade.
            strRestoreFile = backups.OrderBy(File.GetLastWriteTime).Last();
            if (MessageBox.Show("Do you want to proceed Restoring the Release: " + GetVersion(strRestoreFile),
                    talrivo.GetPlatformName(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Set only once the user confirms. "No" leaves the platform untouched.
                talrivo.blnIsRestoreInProgress = true;
                Restore();
            }
        }

        public override void Restore()
        {
            talrivo.LogMessage(EnumLogLevel.VERBOSE, ">> Software.Restore()");
            talrivo.UI_UpdateUIUpgProgressState(EnumUpgradeProgressState.UPG_PROGRESS_SW_BIN);
            currStateUI.SetStatus("Restoring Talrivo terminal with version " + GetVersion(strRestoreFile));
            talrivo.EnableProgressBar();
            // The platform sends this upload's completion to RestoreUploadComplete.
            BeginFtp(FTPOperations.PUT, GetImagePath(Path.GetFileName(strRestoreFile)), strRestoreFile, null);
        }

        public void RestoreUploadComplete(CommunicationObject result)
        {
            talrivo.LogMessage(EnumLogLevel.VERBOSE, ">> Software.RestoreUploadComplete()");
            // The image keeps the backup's file name: backup thip2_1_2_3_3.bin becomes
            // /tffs0/app/thip2_1_2_3_3.bin.
            WriteImagePointer(GetImagePath(Path.GetFileName(strRestoreFile)));
            currStateUI.SetStatus("Successfully restored! Wait... ");
            talrivo.ResetTerminal();
        }

        private void UploadNewImage()
        {
            talrivo.LogMessage(EnumLogLevel.VERBOSE, ">> UploadNewImage()");
            currStateUI.SetStatus("Upgrading Talrivo terminal with version " + Utility.SearchAndReplace(newVersion, "_", "."));
            talrivo.EnableProgressBar();
            talrivo.enmFTPCommand = FTPCommands.CLS_INI_PROCEED_RAWFTP;
            // No separator is added here, so strHomeDirectory must end with one.
            BeginFtp(FTPOperations.PUT, GetImagePath(GetNewImageName()), talrivo.strHomeDirectory + GetNewImageName(), null);
        }

        /// <summary>
        /// Points the terminal's image pointer file at the given image.
        /// </summary>
        private void WriteImagePointer(string imagePath)
        {
            // strLocalAppDataLocation must end with a separator too.
            string localFile = talrivo.strLocalAppDataLocation + talrivo.imagePointerFileName;
            File.WriteAllText(localFile, imagePath);
            string uploadResult = ftp.Upload(localFile, "/tffs0/" + talrivo.imagePointerFileName);
            talrivo.LogMessage(EnumLogLevel.INFO, talrivo.imagePointerFileName + " -> " + imagePath + ": " + uploadResult);
            // The local copy is deleted whatever the upload returned.
            Utility.DeleteLocalFile(localFile);
        }

        private string GetNewImageName()
        {
            // A prefix "thip2_" with newVersion "1_2_3_5" gives "thip2_1_2_3_5.bin".
            return talrivo.binFilePrefix + newVersion + ".bin";
        }

        private string GetImagePath(string imageName)
        {
            // imageDirectoryName is relative to /tffs0. "app" gives /tffs0/app/<name>.
            return "/tffs0/" + talrivo.imageDirectoryName + "/" + imageName;
        }

        /// <summary>
        /// The version an image's name carries, e.g. "thip2_1_2_3_4.bin" gives "1.2.3.4".
        /// </summary>
        private static string GetVersion(string imageFile)
        {
            string name = Path.GetFileNameWithoutExtension(imageFile);
            // Only the last 7 characters are read, so this fits four single-digit parts.
            // "thip2_1_2_3_10" gives ".2.3.10", and a name under 7 characters throws.
            return Utility.SearchAndReplace(name.Substring(name.Length - 7), "_", ".");
        }

        private void BeginFtp(FTPOperations operation, string remote, string local, List<string> targets)
        {
            CommunicationObject args = new CommunicationObject();
            args.command = operation.ToString();
            args.arg1 = remote;
            args.arg2 = local;
            // With no targets, listString keeps the CommunicationObject's own value.
            if (targets != null)
            {
                args.listString = targets;
            }
            ftp.BeginExecute(args);
        }

        private void SendZingCommand(ZINGCommands command)
        {
            // Each command gets a fresh connection to the current strIPAddress, so a changed
            // address takes effect on the next command.
            if (zing.IsConnected())
            {
                zing.Disconnect();
            }
            talrivo.enmZINGCommand = command;
            zing.UpdateHost(talrivo.strIPAddress);
            zing.Connect();
            talrivo.LogMessage(EnumLogLevel.DETAIL, "tmrConnect.Enabled = True");
        }
    }
}
