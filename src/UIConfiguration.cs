using System.Collections.Generic;

namespace UpgraderPlus
{
    /// <summary>
    /// What a platform hands its window: names, the default address, the logo and the upgradable
    /// items in the order the window shows them. The platform marks each item upgradable or not.
    /// </summary>
    public class UIConfiguration
    {
        public string platformName;
        public string defaultIP;
        public string logoPath;
        public List<string> items;
        public Dictionary<string, bool> dictionaryUpgradableComponents = new Dictionary<string, bool>();

        public UIConfiguration(string title, string platformName, string buildDate, string defaultIP,
            string logoPath, List<string> items)
        {
            this.platformName = platformName;
            this.defaultIP = defaultIP;
            this.logoPath = logoPath;
            this.items = items;
        }
    }
}
