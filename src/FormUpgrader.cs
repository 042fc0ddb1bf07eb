using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace UpgraderPlus
{
    /// <summary>
    /// The main window. It creates the platform, shows the platform's StateUI, which it reads again
    /// every 200 ms on its own thread, and passes the user's actions to the platform.
    /// </summary>
    public class FormUpgrader : Form
    {
        /// <summary>
        /// Each item row is 30 px tall. Two items put rows at y 125 and 155, leave y at 185, the
        /// buttons at 195 and a client height of 315.
        /// </summary>
        private const int ROW_HEIGHT = 30;

        private readonly TerminalPlatform platform;
        private readonly StateUI state;
        private readonly UIConfiguration configuration;

        private readonly List<CheckBox> itemCheckBoxes = new List<CheckBox>();
        private readonly List<TextBox[]> itemVersionBoxes = new List<TextBox[]>();
        private readonly PictureBox picLogo = new PictureBox();
        private readonly Label lblIPAddress = new Label();
        private readonly CircularPanel ledConnection = new CircularPanel();
        private readonly Button btnUpgrade = new Button();
        private readonly Button btnRestore = new Button();
        private readonly ProgressBar progressBar = new ProgressBar();
        private readonly Label lblStatus = new Label();
        private readonly ToolStripMenuItem menuGetVersion = new ToolStripMenuItem("Get Software Version");
        private readonly ToolStripMenuItem menuResetTerminal = new ToolStripMenuItem("Reset Terminal");
        private readonly ToolStripMenuItem menuConfigureModem = new ToolStripMenuItem("Configure Modem Interface");
        private readonly ToolStripMenuItem menuAbout = new ToolStripMenuItem("About");
        private readonly Timer tmrRefresh = new Timer();

        /// <summary>
        /// The platform comes first because its configuration lists the items and the logo path
        /// that the layout is built from.
        /// </summary>
        public FormUpgrader()
        {
            platform = new TalrivoPlatform();
            state = platform.GetUIState();
            configuration = platform.GetConfiguration();

            InitializeComponent();
            // One refresh before the timer starts, so the first paint shows the platform's state
            // and not the control defaults.
            RefreshFromState();

            tmrRefresh.Interval = 200;
            // A Windows Forms timer ticks on the window's thread, so the state is polled from
            // there and never pushed from the platform's threads.
            tmrRefresh.Tick += (sender, e) => RefreshFromState();
            tmrRefresh.Start();
        }

        private void InitializeComponent()
        {
            var menuTools = new ToolStripMenuItem("Tools");
            menuTools.DropDownItems.AddRange(new ToolStripItem[] { menuGetVersion, menuResetTerminal, menuConfigureModem });
            var menuHelp = new ToolStripMenuItem("Help");
            menuHelp.DropDownItems.Add(menuAbout);
            var menu = new MenuStrip();
            menu.Items.AddRange(new ToolStripItem[] { menuTools, menuHelp });

            menuGetVersion.Click += (sender, e) => platform.HandleGetVersionMenuClicked();
            menuResetTerminal.Click += (sender, e) => platform.HandleResetTerminalMenuClicked();
            menuConfigureModem.Click += (sender, e) => platform.HandleUpdateIpMenuClicked();
            menuAbout.Click += (sender, e) =>
                platform.HandleAboutMenuClicked(Assembly.GetExecutingAssembly().GetName().Version.ToString());

            picLogo.SetBounds(12, 32, 150, 60);
            picLogo.SizeMode = PictureBoxSizeMode.Zoom;
            // Image.FromFile does not take the backslash path under Mono; a stream does.
            using (var logo = new FileStream(configuration.logoPath, FileMode.Open, FileAccess.Read))
            {
                picLogo.Image = new Bitmap(Image.FromStream(logo));
            }

            var lblIPCaption = new Label { Text = "Terminal IP address:", AutoSize = true, Location = new Point(180, 45) };
            lblIPAddress.SetBounds(300, 45, 110, 20);
            ledConnection.Location = new Point(420, 38);

            Controls.Add(new Label { Text = "New version", AutoSize = true, Location = new Point(150, 100) });
            Controls.Add(new Label { Text = "Current version", AutoSize = true, Location = new Point(300, 100) });

            int y = 125;
            foreach (string item in configuration.items)
            {
                var check = new CheckBox { Text = item, Location = new Point(12, y), Width = 130 };
                var boxes = new TextBox[2];
                for (int content = 0; content < 2; content++)
                {
                    boxes[content] = new TextBox { ReadOnly = true, TabStop = false, Location = new Point(150 + 150 * content, y), Width = 140 };
                    Controls.Add(boxes[content]);
                }
                itemCheckBoxes.Add(check);
                itemVersionBoxes.Add(boxes);
                Controls.Add(check);
                y += ROW_HEIGHT;
            }

            btnUpgrade.Text = "Upgrade";
            btnUpgrade.SetBounds(150, y + 10, 140, 28);
            btnUpgrade.Click += (sender, e) => platform.HandleUpgradeButtonClicked(GetSelectedItems());
            btnRestore.Text = "Restore";
            btnRestore.SetBounds(300, y + 10, 140, 28);
            btnRestore.Click += (sender, e) => platform.HandleRestoreButtonClicked(GetSelectedItems());

            progressBar.SetBounds(12, y + 50, 428, 20);
            lblStatus.SetBounds(12, y + 80, 428, 40);

            Controls.AddRange(new Control[] { menu, picLogo, lblIPCaption, lblIPAddress, ledConnection,
                btnUpgrade, btnRestore, progressBar, lblStatus });
            MainMenuStrip = menu;
            ClientSize = new Size(460, y + 130);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Icon = Properties.Resources.icon_talrivo;
        }

        /// <summary>
        /// Returns the checked item names in configuration order, or an empty list when nothing is
        /// checked.
        /// </summary>
        private List<string> GetSelectedItems()
        {
            var selected = new List<string>();
            foreach (CheckBox check in itemCheckBoxes)
            {
                if (check.Checked)
                {
                    selected.Add(check.Text);
                }
            }
            return selected;
        }

        private void RefreshFromState()
        {
            Text = state.Title;
            lblIPAddress.Text = state.IPAddress;
            ledConnection.BackColor = state.Connected ? Color.Green : Color.Red;

            for (int i = 0; i < itemCheckBoxes.Count; i++)
            {
                // Box numbers start at 1: item i is box i + 1.
                var box = (BoxNumber)(i + 1);
                bool upgradable;
                // An item missing from the dictionary leaves upgradable false, so its check box
                // stays disabled.
                configuration.dictionaryUpgradableComponents.TryGetValue(itemCheckBoxes[i].Text, out upgradable);
                itemCheckBoxes[i].Enabled = state.ControlsEnabled && upgradable;
                for (int content = 0; content < 2; content++)
                {
                    TextBox versionBox = itemVersionBoxes[i][content];
                    // Content 0 sits under "New version" and content 1 under "Current version", so
                    // the BoxsContent values must follow that order.
                    versionBox.Text = state.GetBoxContents(box, (BoxsContent)content);
                    versionBox.Enabled = state.IsBoxContentEnabled(box, (BoxsContent)content);
                    versionBox.BackColor = state.UpgradingBoxNumber == box ? Color.Khaki : SystemColors.Control;
                }
            }

            btnUpgrade.Enabled = btnRestore.Enabled = state.ControlsEnabled;
            // Every failure ends in EnableReset, and the platform's messages then send the user to
            // these Tools items; an empty address can always be corrected.
            menuGetVersion.Enabled = menuResetTerminal.Enabled = state.ResetEnabled;
            menuConfigureModem.Enabled = state.ResetEnabled || state.IPAddress == string.Empty;

            progressBar.Visible = state.ProgressBarVisible;
            // ProgressBar.Value throws outside Minimum..Maximum, so the value is clamped. With the
            // default range, 105 shows as 100.
            progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, state.ProgressValue));
            lblStatus.Text = state.Status;
        }
    }
}
