namespace UpgraderPlus
{
    public enum EnumUpgradeProgressState
    {
        /// <summary>
        /// Names the component being upgraded. INVALID, which is 0, is the default.
        /// </summary>
        UPG_PROGRESS_INVALID = 0,           /* Initial state */
        UPG_PROGRESS_IDLE = 1,              /* Not upgrading state */
        UPG_PROGRESS_SW_BIN = 2,            /* Upgrading software state*/      
        UPG_PROGRESS_ANT_FW = 3,            /* Upgrading antenna firmware state */
        UPG_PROGRESS_PIC_FW = 4             /* Upgrading PIC firmware state */    
    }
}
