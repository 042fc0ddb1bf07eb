/*
 * Covers the PIC upgrade, a software and PIC upgrade in one run, and the two rules that stop a PIC
 * upgrade: a battery and a terminal PIC from another release. `Upgrade` takes the answer to the
 * confirmation and the names of the boxes to tick. The tests then follow the terminal's output,
 * its simulated flash and the window's status.
 */
using System.Windows.Forms;
using Xunit;

namespace UpgraderPlus.Tests
{
    /// <summary>
    /// Job 7, the PIC upgrade, job 8, both upgrades in one run, and the PIC rules.
    /// </summary>
    public class PicTests
    {
        [Fact]
        public void PicUpgradeReflashesInBootRomModeAndShowsTheNewPicVersion()
        {
            using (var h = new Harness())
            {
                h.StartConnected();

                h.Upgrade(DialogResult.Yes, "PIC");

                // Telnet preparation, reset into BOOTROM mode, Telnet again, reflash, power-up.
                h.WaitFor(() => h.TerminalOutput.Contains("boot: BOOTROM"), 60, "the reset into BOOTROM mode");
                // The larger final argument gives the long reset and reflash sequence more time
                // before the manual power-up prompt must appear.
                h.Answer("Power-up the terminal manually", DialogResult.OK, 90);
                // A PIC-only run leaves the boot entry pointing at the software image that was
                // already running.
                Assert.Equal("/tffs0/app/thip2_1_2_3_4.bin", h.ReadFlash("tffs0/exec.txt"));
                h.WaitFor(() => h.Shown("PIC", BoxsContent.CURRENT_VERSION) == "1.0.5.0", 20, "the new PIC version");
                // The status text ends with a space, and the comparison needs it.
                h.WaitFor(() => h.Platform.GetUIState().Status == "Upgrade completed! ", 10, "the end of the upgrade");
                Assert.Equal("1.2.3.4", h.Shown("Software", BoxsContent.CURRENT_VERSION));
            }
        }

        [Fact]
        public void SoftwareThenPicUpgradeInOneRun()
        {
            using (var h = new Harness())
            {
                h.StartConnected();

                h.Upgrade(DialogResult.Yes, "Software", "PIC");

                // Both upgrades run before this prompt, so the allowance is wider than the 90 used
                // for the PIC-only run.
                h.Answer("Power-up the terminal manually", DialogResult.OK, 150);
                h.WaitFor(() => h.Shown("PIC", BoxsContent.CURRENT_VERSION) == "1.0.5.0", 20, "the new PIC version");
                Assert.Equal("1.2.3.5", h.Shown("Software", BoxsContent.CURRENT_VERSION));
                // Unlike the PIC-only run, the boot entry now names the new image.
                Assert.Equal("/tffs0/app/thip2_1_2_3_5.bin", h.ReadFlash("tffs0/exec.txt"));
            }
        }

        [Fact]
        public void BatteryPresentBlocksThePicUpgrade()
        {
            using (var h = new Harness())
            {
                h.StartConnected("--battery");

                h.Upgrade(DialogResult.Yes, "PIC");

                h.Answer("Battery detected.", DialogResult.OK, 30);
                h.WaitFor(() => h.Platform.GetUIState().Status == "Battery detected. PIC Upgrade blocked. ", 10, "the blocked upgrade");
                // The block happens before any flash change, so the boot entry still names the old
                // image.
                Assert.Equal("/tffs0/app/thip2_1_2_3_4.bin", h.ReadFlash("tffs0/exec.txt"));
                // No "restarting" line means the terminal was never reset.
                Assert.DoesNotContain("restarting", h.TerminalOutput);
            }
        }

        [Fact]
        public void OtherReleaseSeriesBlocksThePicUpgrade()
        {
            using (var h = new Harness())
            {
                h.StartConnected("--pic 2.0.0.0");

                h.Upgrade(DialogResult.Yes, "PIC");

                h.Answer("PIC Release Series conflict detected.", DialogResult.OK);
                // No PIC file was copied to the flash, so the block happens before the upload.
                Assert.False(System.IO.File.Exists(System.IO.Path.Combine(h.Flash, "tffs0", "pic.s19")));
            }
        }
    }
}
