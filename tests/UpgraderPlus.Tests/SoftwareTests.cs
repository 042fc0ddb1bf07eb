/*
 * Covers the software upgrade, the confirmation, the boot-level rule and the restore from the
 * local `Backup` folder. Each test works against a simulated terminal whose flash is a folder on
 * disk. That lets the tests read back exactly which images, boot entry and backups an action left
 * behind, while the terminal's output and the log show which steps ran.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace UpgraderPlus.Tests
{
    /// <summary>
    /// Job 6, the software upgrade, and job 9, the restore, with the rules they rest on.
    /// </summary>
    public class SoftwareTests
    {
        [Fact]
        public void SoftwareUpgradeBacksUpReplacesAndBootsTheNewImage()
        {
            using (var h = new Harness())
            {
                // Three old images, each taking 3 s to delete: together longer than one FTP timeout.
                File.WriteAllText(Path.Combine(h.Flash, "tffs0", "app", "thip2_1_2_3_2.bin"), "older image");
                File.WriteAllText(Path.Combine(h.Flash, "tffs0", "app", "thip2_1_2_3_3.bin"), "older image");
                h.StartConnected("--delete-seconds 3");
                // The upgrade is clicked only after the FTP self-test reports success, and this
                // wait is wider than the 10 used on an unslowed terminal.
                h.WaitFor(() => h.Platform.GetUIState().Status == "Upgrader Initialization Successful. ", 20, "the FTP self-test");

                h.Upgrade(DialogResult.Yes, "Software");

                h.WaitFor(() => h.TerminalOutput.Contains("restarting"), 30, "the reset after the upload");
                // All three old images are gone, and only the new one is left.
                Assert.Equal(new[] { "thip2_1_2_3_5.bin" }, Names(Path.Combine(h.Flash, "tffs0", "app")));
                Assert.Equal("/tffs0/app/thip2_1_2_3_5.bin", h.ReadFlash("tffs0/exec.txt"));
                Assert.Equal(new[] { "thip2_1_2_3_4.bin" }, Names(Path.Combine(h.AppData, "Backup")));
                h.WaitFor(() => h.Shown("Software", BoxsContent.CURRENT_VERSION) == "1.2.3.5", 45, "the new version");
                h.WaitForIdle();
            }
        }

        [Fact]
        public void DecliningTheConfirmationChangesNothing()
        {
            using (var h = new Harness())
            {
                h.StartConnected();

                h.Upgrade(DialogResult.No, "Software");

                // Declining starts nothing to wait for, so a fixed two-second pause gives any
                // unwanted command time to show up in the output.
                System.Threading.Thread.Sleep(2000);
                Assert.DoesNotContain("0x0018", h.TerminalOutput);
                Assert.Equal("/tffs0/app/thip2_1_2_3_4.bin", h.ReadFlash("tffs0/exec.txt"));
                // The Upgrade button is usable again after the refusal.
                Assert.True(h.Ui(() => h.Button("Upgrade").Enabled));
            }
        }

        [Fact]
        public void ImageBelowTheTerminalsBootLevelMayNotBeUpgraded()
        {
            using (var h = new Harness())
            {
                // The terminal is started alone and the program afterwards, so the boot-level
                // warning appears during start-up rather than after a fetch.
                h.StartTerminal("--boot-level 3");
                h.StartProgram();

                h.Answer("You will not be allowed to upgrade software.", DialogResult.OK);

                h.WaitForIdle();
                // The boot-level rule disables only the software box; the PIC box stays enabled.
                Assert.False(h.Ui(() => h.Check("Software").Enabled));
                Assert.True(h.Ui(() => h.Check("PIC").Enabled));
            }
        }

        [Fact]
        public void RestorePutsTheBackedUpReleaseBack()
        {
            using (var h = new Harness())
            {
                h.StartConnected();
                // The backup is written after start-up has created the `Backup` folder, and it is
                // the only release on offer.
                File.WriteAllText(Path.Combine(h.AppData, "Backup", "thip2_1_2_3_3.bin"), "backed-up release");

                h.Click(h.Button("Restore").PerformClick);
                h.Answer("Do you want to proceed Restoring the Release: 1.2.3.3", DialogResult.Yes);

                h.WaitFor(() => h.TerminalOutput.Contains("restarting"), 20, "the reset after the restore");
                // The uploaded file holds the backup's own content, which proves it came from the
                // backup folder.
                Assert.Equal("backed-up release", h.ReadFlash("tffs0/app/thip2_1_2_3_3.bin"));
                Assert.Equal("/tffs0/app/thip2_1_2_3_3.bin", h.ReadFlash("tffs0/exec.txt"));
                h.WaitFor(() => h.Shown("Software", BoxsContent.CURRENT_VERSION) == "1.2.3.3", 45, "the restored version");
                // The restore flag is cleared once the restored version is back on screen.
                Assert.False(h.Platform.blnIsRestoreInProgress);
            }
        }

        [Fact]
        public void RestoreWhenTheTerminalIsGoneReportsOnlyTheFailedUpload()
        {
            using (var h = new Harness())
            {
                h.StartConnected();
                h.WaitFor(() => h.Platform.GetUIState().Status == "Upgrader Initialization Successful. ", 10, "the FTP self-test");
                File.WriteAllText(Path.Combine(h.AppData, "Backup", "thip2_1_2_3_3.bin"), "backed-up release");
                // The terminal is stopped after the self-test, so the restore's upload is the
                // first thing to find it gone.
                h.StopTerminal();

                h.Click(h.Button("Restore").PerformClick);
                h.Answer("Do you want to proceed Restoring the Release: 1.2.3.3", DialogResult.Yes);

                // The upload fails at once; once the FTP timeout has passed, it must not also time out.
                h.WaitFor(() => h.ReadLog().Contains("HandleFTPConnectionError()"), 5, "the failed upload", false);
                // `FTP_TIMEOUT_INTERVAL` is in milliseconds, as the sleep shows; one second past
                // it is long enough for a timeout to have logged if it were still armed.
                System.Threading.Thread.Sleep(FtpSender.FTP_TIMEOUT_INTERVAL + 1000);
                Assert.DoesNotContain("HandleConnectionTimeout() for FTP", h.ReadLog());
            }
        }

        [Fact]
        public void RestoreWithoutBackupIsNotPossible()
        {
            using (var h = new Harness())
            {
                h.StartConnected();

                h.Click(h.Button("Restore").PerformClick);

                // The `Backup` folder exists but is empty, so the restore ends at this message.
                h.Answer("No Restore versions available.", DialogResult.OK);
                Assert.Equal("/tffs0/app/thip2_1_2_3_4.bin", h.ReadFlash("tffs0/exec.txt"));
            }
        }

        /// <summary>
        /// Returns bare file names in the order `Directory.GetFiles` gives, which is not promised
        /// to be sorted; each caller here expects exactly one file.
        /// </summary>
        private static string[] Names(string folder)
        {
            return System.Array.ConvertAll(Directory.GetFiles(folder), Path.GetFileName);
        }
    }
}
