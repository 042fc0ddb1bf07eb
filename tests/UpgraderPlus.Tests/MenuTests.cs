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

                h.Platform.HandleGetVersionMenuClicked();

                h.WaitFor(() => h.Shown("PIC", BoxsContent.CURRENT_VERSION) == "1.0.4.7", 20, "the fetched PIC version");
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

                Assert.Equal("127.0.0.1", EnterAddress(h, "127.0.0.2"));

                h.WaitFor(() => h.Shown("PIC", BoxsContent.CURRENT_VERSION) == "1.0.4.2", 20, "the versions from the new address");
                Assert.Equal("1.2.3.4", h.Shown("Software", BoxsContent.CURRENT_VERSION));
                Assert.True(h.Ui(() => h.Form.Controls.OfType<Label>().Any(label => label.Text == "127.0.0.2")));
            }
        }

        [Fact]
        public void ConfigureModemInterfaceAsksForAnAddressWhenNoneIsEntered()
        {
            using (var h = new Harness())
            {
                h.StartConnected();

                EnterAddress(h, "");

                h.Answer("Please enter terminal's IP address.", DialogResult.OK);
            }
        }

        [Fact]
        public void ResetTerminalResetsThenFetchesTheVersionsAgain()
        {
            using (var h = new Harness())
            {
                h.StartConnected();

                h.Platform.HandleResetTerminalMenuClicked();

                h.WaitFor(() => h.TerminalOutput.Contains("restarting"), 10, "the terminal's restart");
                Assert.Equal("UNKNOWN", h.Platform.GetUIState().GetBoxContents(BoxNumber.BOX1, BoxsContent.CURRENT_VERSION));
                h.WaitFor(() => h.Shown("Software", BoxsContent.CURRENT_VERSION) == "1.2.3.4", 45, "the versions after the reset");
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

                string about = h.Answer("Upgrader tool for Talrivo IP+ terminals", DialogResult.OK);
                string date = System.IO.File.GetLastWriteTime(System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(typeof(TalrivoPlatform).Assembly.Location), "thip2_1_2_3_5.bin")).ToString("yyyy-MM-dd");
                Assert.Contains("Software version: 1.2.3.5, " + date, about);
                Assert.Contains("Tool version: 1.0.0.0", about);
            }
        }

        /// <summary>
        /// Tools > Configure Modem Interface: enters the address and clicks OK; returns the address
        /// the dialog showed.
        /// </summary>
        private static string EnterAddress(Harness h, string address)
        {
            h.Click(h.Menu("Configure Modem Interface").PerformClick);
            UpdateIPForm dialog = null;
            h.WaitFor(() => (dialog = Application.OpenForms.OfType<UpdateIPForm>().FirstOrDefault()) != null, 10, "the address dialog");
            return (string)dialog.Invoke((System.Func<string>)(() =>
            {
                string shown = dialog.GetValue();
                dialog.Controls.OfType<TextBox>().Single().Text = address;
                dialog.DialogResult = DialogResult.OK;
                return shown;
            }));
        }
    }
}
