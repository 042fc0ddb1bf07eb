/*
 * Drives the Tools and Help menus of the main window through a `Harness` that runs a simulated
 * terminal beside the program and disposes both at the end of each test. Most tests follow the
 * same order. `StartConnected` brings the program up against the default terminal. The terminal is
 * then stopped and restarted with new options so that a re-fetch can be told apart from a cached
 * value. After that the test clicks a menu item, answers the dialogs it raises by their text, and
 * polls with `WaitFor` until the version boxes show the expected text.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace UpgraderPlus.Tests
{
    /// <summary>
    /// Jobs 2 to 5: the Tools and Help menus.
    /// </summary>
    public class MenuTests
    {
        [Fact]
        public void GetSoftwareVersionFetchesTheVersionsAgain()
        {
            using (var h = new Harness())
            {
                h.StartConnected();
                // The terminal's PIC now reports another version.
                h.StopTerminal();
                h.StartTerminal("--pic 1.0.4.7");

                // `Click` receives the menu item's `PerformClick` as a delegate rather than
                // calling it directly.
                h.Click(h.Menu("Get Software Version").PerformClick);

                h.WaitFor(() => h.Shown("PIC", BoxsContent.CURRENT_VERSION) == "1.0.4.7", 20, "the fetched PIC version");
                // The software version is unchanged because the restarted terminal was given only
                // a new PIC version.
                Assert.Equal("1.2.3.4", h.Shown("Software", BoxsContent.CURRENT_VERSION));
                Assert.True(h.Platform.GetUIState().Connected);
            }
        }

        [Fact]
        public void ConfigureModemInterfaceAppliesTheNewAddressAndFetchesTheVersionsFromIt()
        {
            using (var h = new Harness())
            {
                h.StartConnected();
                // The terminal moves to another address.
                h.StopTerminal();
                h.StartTerminal("--host 127.0.0.2 --pic 1.0.4.2");

                // `EnterAddress` returns the address that was in the field before the new one was
                // typed; here that is the start address 127.0.0.1.
                Assert.Equal("127.0.0.1", h.EnterAddress("127.0.0.2"));

                h.WaitFor(() => h.Shown("PIC", BoxsContent.CURRENT_VERSION) == "1.0.4.2", 20, "the versions from the new address");
                Assert.Equal("1.2.3.4", h.Shown("Software", BoxsContent.CURRENT_VERSION));
                // `Ui` returns the result of the lambda, so the label scan yields a boolean
                // proving that the new address is displayed on the form.
                Assert.True(h.Ui(() => h.Form.Controls.OfType<Label>().Any(label => label.Text == "127.0.0.2")));
            }
        }

        [Fact]
        public void ConfigureModemInterfaceAsksForAnAddressWhenNoneIsEntered()
        {
            using (var h = new Harness())
            {
                h.StartConnected();

                // An empty address is accepted by the dialog, and the prompt only comes from the
                // fetch that follows.
                h.EnterAddress("");

                h.Answer("Please enter terminal's IP address.", DialogResult.OK);
                // The fetch without an address greyed every control out before its message.
                h.WaitFor(() => h.Shown("Software", BoxsContent.CURRENT_VERSION) == "UNKNOWN", 5, "the controls greyed out");

                // The address can be entered again from the menu.
                Assert.Equal("", h.EnterAddress("127.0.0.1"));
                h.WaitForIdle();
                // `WaitForIdle` comes first so that the box is read after the fetch triggered by
                // the re-entered address has finished.
                Assert.Equal("1.2.3.4", h.Shown("Software", BoxsContent.CURRENT_VERSION));
            }
        }

        [Fact]
        public void ConfigureModemInterfaceWithANameInsteadOfAnAddressReportsTheFailedRequest()
        {
            using (var h = new Harness())
            {
                h.StartConnected();

                // A host name is passed through as typed instead of being resolved, and the
                // request then fails.
                h.EnterAddress("talrivo");

                string message = h.Answer("Software version request failed.", DialogResult.OK);
                // The failure message echoes the entered text exactly.
                Assert.Contains("(IP address: talrivo)", message);
                // The returned value shows that the rejected name stayed in the address field
                // until it was replaced.
                Assert.Equal("talrivo", h.EnterAddress("127.0.0.1"));
                h.WaitForIdle();
                Assert.Equal("1.2.3.4", h.Shown("Software", BoxsContent.CURRENT_VERSION));
            }
        }

        [Fact]
        public void ResetTerminalResetsThenFetchesTheVersionsAgain()
        {
            using (var h = new Harness())
            {
                h.StartConnected();

                h.Click(h.Menu("Reset Terminal").PerformClick);

                // The reset command must reach the terminal before the screen is checked for the
                // cleared version.
                h.WaitFor(() => h.TerminalOutput.Contains("restarting"), 10, "the terminal's restart");
                // The window redraws every 200 ms: the old version may still be on screen.
                h.WaitFor(() => h.Shown("Software", BoxsContent.CURRENT_VERSION) == "UNKNOWN", 5, "the reset on screen");
                // The platform waits 26 s for the terminal to restart before it fetches again.
                h.WaitFor(() => h.Shown("Software", BoxsContent.CURRENT_VERSION) == "1.2.3.4", 45, "the versions after the reset");
                // Waiting for idle keeps the harness from being disposed while the post-reset
                // fetch is still running.
                h.WaitForIdle();
            }
        }

        [Fact]
        public void AboutShowsTheSoftwareVersionItsDateAndTheToolVersion()
        {
            using (var h = new Harness())
            {
                h.StartConnected();

                h.Click(h.Menu("About").PerformClick);

                // The About box is found by its title text, and `Answer` returns its full message
                // for the checks below.
                string about = h.Answer("Upgrader tool for Talrivo IP+ terminals", DialogResult.OK);
                string date = System.IO.File.GetLastWriteTime(System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(typeof(TalrivoPlatform).Assembly.Location), "thip2_1_2_3_5.bin")).ToString("yyyy-MM-dd");
                Assert.Contains("Software version: 1.2.3.5, " + date, about);
                Assert.Contains("Tool version: 1.0.0.0", about);
            }
        }
    }
}
