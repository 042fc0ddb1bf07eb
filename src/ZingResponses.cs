namespace UpgraderPlus
{
    /// <summary>
    /// Each reply code is its command code plus 0x1000. For example, VERSION_CMD 0x04 gets
    /// VERSION_RESPONSE 0x1004, and WLAN_VERSION_REQ 0x041A gets WLAN_VERSION_CNF 0x141A.
    /// </summary>
    public enum ZINGResponses
    {
        VERSION_RESPONSE = 0x1004,
        RESET_RESPONSE = 0x100D,

        GPS_BYPASS_MODE_RESPONSE = 0x1325,
        GPS_TEST_DATA_RESPONSE = 0x1326,

        CHKDSK_RESPONSE = 0x1018,
        
        HALT_GPRS_STACK_RESPONSE = 0x1019,
        
        /* PIC Firmware Upgrade on Xx315 & Xx525 */
        PIC_REL_INFO_CNF = 0x1081,
        /* End of PIC Firmware Update on Xx315 & Xx525 */
        WLAN_VERSION_CNF = 0x141A,
        MEM_WRITE_CNF = 0x1006,
        
        UPGRADE_ANT_FW_CNF = 0x1090, /* ZING to CamSpot, Antenna Firmware update done */
        ANT_FW_INFO_CNF = 0x1091, /* ZING to CamSpot, Antenna Firmware Manager Unit Info */
        RELEASE_INFO_CNF = 0x1092 // ZING to CamSpot, Release Information
    }

	/// <summary>
	/// Values start at 1, so no member is zero.
	/// </summary>
	public enum ZING_AntUpdateFwOptions
	{
		SPFW_REQUESTUNITINFO_CMD = 0x01,
		SPFW_DOWNLOADFILE_CMD = 0x02,
		SPFW_SENDEXIT_CMD = 0x03,
		SPFW_SENDRESET_CMD = 0x04
	}
}
