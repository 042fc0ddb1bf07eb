namespace UpgraderPlus
{


    public enum EnumUpgradeState
    {
        /// <summary>
        /// Each DONE value marks one component's upgrade as completed. The default is INVALID.
        /// </summary>
        UPG_STATE_INVALID = 0,
        UPG_STATE_IDLE = 1,
        UPG_STATE_BIN_DONE = 2,     /* BIN Upgrade completed */
        UPG_STATE_ANT_DONE = 3,     /* Antenna FW Upgrade completed */
        UPG_STATE_PIC_DONE = 4      /* PIC FW Upgrade completed */
    }
}
