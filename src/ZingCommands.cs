namespace UpgraderPlus
{
    /// <summary>
    /// Codes are sent as two big-endian bytes after the zero header. RESET_DONE arrives unsolicited
    /// and has no matching reply code.
    /// </summary>
    public enum ZINGCommands
    {
        RESET_DONE = 0x00, // Unsolicited: CamSpot to ZING manual Reset button was pressed.

        VERSION_CMD = 0x04,
        RESET_CMD = 0x0D,

        GPS_BYPASS_MODE_CMD = 0x0325,
        GPS_TEST_DATA_CMD = 0x0326,

        CHKDSK_CMD = 0x18,

        HALT_GPRS_STACK = 0x19,


        /* PIC Firmware Upgrade on Xx315 & Xx525 */
        PIC_REL_INFO = 0x0081,
        /* End of PIC Firmware Update on Xx315 & Xx525 */
        WLAN_VERSION_REQ = 0x041A,
        MEM_WRITE = 0x06,

        UPGRADE_ANT_FW = 0x90, // CamSpot to ZING, Antenna Firmware update
        ANT_FW_INFO = 0x91,  // ZING to CamSpot, Antenna Firmware Manager Unit Info
        RELEASE_INFO = 0x92 // ZING to CamSpot, Release Information
    }

}
