/*
 * Checks what the program shows and logs at start-up. The first test covers the new and current
 * versions, the connection state, the FTP self-test and the `Backup` folder. The other two cover
 * start-up without a reachable terminal and start-up without the bundled PIC file.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace UpgraderPlus.Tests
{
    /// <summary>
    /// Job 1, the start, and job 10, the log.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void StartShowsNewAndCurrentVersionsAndLogsEachStep()
        {
            using (var h = new Harness())
            {
                h.StartConnected();

                Assert.Equal("1.2.3.5", h.Shown("Software", BoxsContent.NEW_VERSION));
                Assert.Equal("1.2.3.4", h.Shown("Software", BoxsContent.CURRENT_VERSION));
                Assert.Equal("1.0.5.0", h.Shown("PIC", BoxsContent.NEW_VERSION));
                Assert.Equal("1.0.4.0", h.Shown("PIC", BoxsContent.CURRENT_VERSION));
                Assert.True(h.Platform.GetUIState().Connected);
                Assert.True(h.Ui(() => h.Check("Software").Enabled && h.Check("PIC").Enabled));

                // First run: the FTP self-test puts, gets and deletes its file.
                h.WaitFor(() => h.Platform.GetUIState().Status == "Upgrader Initialization Successful. ", 10, "the FTP self-test");
                // The self-test leaves no test file behind in the flash root.
                Assert.False(File.Exists(Path.Combine(h.Flash, "tffs0", "upg_test.txt")));
                Assert.True(Directory.Exists(Path.Combine(h.AppData, "Backup")));

                // Each request and response is logged by name, and these names mark the version,
                // WLAN and PIC steps along with the self-test's delete.
                string log = h.ReadLog();
                Assert.Contains("ZING Request :\tVERSION_CMD", log);
                Assert.Contains("ZING Request :\tWLAN_VERSION_REQ", log);
                Assert.Contains("ZING Response:\t\t\tPIC_REL_INFO_CNF", log);
                Assert.Contains("Test file DEL Successful.", log);
            }
        }

        [Fact]
        public void UnreachableTerminalReportsFailedVersionRequestThenTestsTheConnection()
        {
            using (var h = new Harness())
            {
                // The program starts with no terminal running, so the version request has nothing
                // to connect to.
                h.StartProgram();

                string message = h.Answer("Software version request failed.", DialogResult.OK);
                // The message names the address the program tried.
                Assert.Contains("(IP address: 127.0.0.1)", message);
                // A refused connection test can end before "Software version request failed." is set,
                // which then stays the status: the log tells that the test ran.
                h.WaitFor(() => h.ReadLog().Contains("HandleCommunicationError() for TEST") && h.Ui(() => h.Menu("Reset Terminal").Enabled),
                    10, "the connection test");
                // Even after the connection test, the program is still not connected, and the
                // version box stays UNKNOWN.
                Assert.False(h.Platform.GetUIState().Connected);
                Assert.Equal("UNKNOWN", h.Shown("Software", BoxsContent.CURRENT_VERSION));

                // Once the terminal answers, the user enters its address again from the menu.
                h.StartTerminal();
                h.EnterAddress("127.0.0.1");
                h.WaitForIdle();
                Assert.Equal("1.2.3.4", h.Shown("Software", BoxsContent.CURRENT_VERSION));
            }
        }

        [Fact]
        public void WithoutPicFileThePicNewVersionIsUnavailable()
        {
            string home = Path.GetDirectoryName(typeof(TalrivoPlatform).Assembly.Location);
            string picFile = Path.Combine(home, "PIC_1_0_5_0.s19");
            string aside = Path.Combine(home, "PIC_1_0_5_0.s19.aside");
            // The PIC file is moved aside before the harness starts so the program finds no new
            // PIC version at start-up.
            File.Move(picFile, aside);
            try
            {
                using (var h = new Harness())
                {
                    h.StartConnected();

                    Assert.Equal("UNAVAILABLE", h.Shown("PIC", BoxsContent.NEW_VERSION));
                    // Without a new PIC version, the PIC box cannot be ticked, while software
                    // upgrades stay possible.
                    Assert.False(h.Ui(() => h.Check("PIC").Enabled));
                    Assert.True(h.Ui(() => h.Check("Software").Enabled));
                }
            }
            finally
            {
                // Moving the file back in `finally` restores it even when an assertion fails, so
                // the other tests still find it; this runs after the harness has been disposed.
                File.Move(aside, picFile);
            }
        }
    }
}
