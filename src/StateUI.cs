namespace UpgraderPlus
{
    /// <summary>
    /// What the window shows, kept apart from the window: the platform sets it from socket and
    /// timer threads, also before the window exists, and the window reads it on its own thread.
    /// Box numbers start at BOX1, the first item.
    /// </summary>
    public class StateUI
    {
        /// <summary>
        /// One row per item, with BOX1 in row 0, and one column per BoxsContent value, 0 and 1.
        /// </summary>
        private readonly string[,] boxContents;
        private readonly bool[,] boxEnabled;

        public string Title { get; private set; }
        public string IPAddress { get; private set; }
        public string Status { get; private set; }
        public bool Connected { get; private set; }
        public bool ControlsEnabled { get; private set; }
        public bool ResetEnabled { get; private set; }
        public bool ProgressBarVisible { get; private set; }
        public int ProgressValue { get; private set; }
        /// <summary>
        /// default(BoxNumber) while no item is being upgraded.
        /// </summary>
        public BoxNumber UpgradingBoxNumber { get; private set; }

        /// <summary>
        /// itemCount must match the window's items, or a larger box number throws
        /// IndexOutOfRangeException. Every box starts empty and enabled.
        /// </summary>
        public StateUI(int itemCount)
        {
            boxContents = new string[itemCount, 2];
            boxEnabled = new bool[itemCount, 2];
            for (int i = 0; i < itemCount; i++)
            {
                boxContents[i, 0] = boxContents[i, 1] = string.Empty;
                boxEnabled[i, 0] = boxEnabled[i, 1] = true;
            }
            // These start empty rather than null, so the window's IPAddress == string.Empty test
            // holds before any address is set.
            Title = IPAddress = Status = string.Empty;
        }

        public void SetTitle(string title) { Title = title; }
        public void SetIPAddress(string ip) { IPAddress = ip; }
        public void SetStatus(string status) { Status = status; }

        public void SetBoxContent(BoxNumber box, BoxsContent content, string text)
        {
            // Pass only real boxes. default(BoxNumber), the "none" value, gives row -1 and throws.
            boxContents[(int)box - 1, (int)content] = text;
        }

        public string GetBoxContents(BoxNumber box, BoxsContent content)
        {
            return boxContents[(int)box - 1, (int)content];
        }

        public void EnableBoxContent(BoxNumber box, BoxsContent content) { boxEnabled[(int)box - 1, (int)content] = true; }
        public void DisableBoxContent(BoxNumber box, BoxsContent content) { boxEnabled[(int)box - 1, (int)content] = false; }

        public bool IsBoxContentEnabled(BoxNumber box, BoxsContent content)
        {
            return boxEnabled[(int)box - 1, (int)content];
        }

        /// <summary>
        /// DisableAll also clears ResetEnabled, and EnableReset sets only that one, so the upgrade
        /// controls stay off after a failure.
        /// </summary>
        public void EnableAll() { ControlsEnabled = true; ResetEnabled = true; }
        public void DisableAll() { ControlsEnabled = false; ResetEnabled = false; }
        public void EnableReset() { ResetEnabled = true; }

        public void LEDConnected() { Connected = true; }
        public void LEDDisconnected() { Connected = false; }

        public void UpgradingBox(BoxNumber box) { UpgradingBoxNumber = box; }
        public void UpgradingNone() { UpgradingBoxNumber = default(BoxNumber); }

        public void ShowProgressBar() { ProgressBarVisible = true; }
        public void HideProgressBar() { ProgressBarVisible = false; }
        public void UpdateProgressBar(int value) { ProgressValue = value; }
    }
}
