/*
 * Base for a component that can be upgraded or restored. It holds the new and current version
 * strings behind plain getters and setters, and subclasses supply the preparation and action
 * steps.
 */
namespace UpgraderPlus
{
    using UpgradeProgressState = EnumUpgradeProgressState;
    using UpgradePrepState = EnumUpgradePrepState;
    using UpgradeState = EnumUpgradeState;

    public abstract class Upgradable
    {
        protected string newVersion;
        protected string currVersion;

        public string GetNewVersion()
        {
            return newVersion;
        }

        public string GetCurrVersion()
        {
            return currVersion;
        }

        public void SetNewVersion(string version)
        {
            newVersion = version;
        }

        public void SetCurrVersion(string version)
        {
            currVersion = version;
        }

		/// <summary>
		/// Prep and action are separate abstract members, one pair each for upgrade and restore.
		/// </summary>
		public abstract void UpgradePrep();
		
		public abstract void RestorePrep();
		
		public abstract void Upgrade();
		
		public abstract void Restore();
    }
}
