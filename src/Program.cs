/*
 * Entry point: enables visual styles, sets the text rendering default, then runs FormUpgrader's
 * message loop until that form closes.
 */
using System;
using System.Windows.Forms;

namespace UpgraderPlus
{
    using UpgradeProgressState = EnumUpgradeProgressState;
    using UpgradePrepState = EnumUpgradePrepState;
    using UpgradeState = EnumUpgradeState;

    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Must run before any window exists, or Windows Forms throws an
            // InvalidOperationException.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormUpgrader());
        }
    }
}
