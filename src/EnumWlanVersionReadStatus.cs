/*
 * Outcomes of a WLAN version read, with explicit values; zero means success, and three and four
 * are the read failures.
 */
namespace UpgraderPlus
{
    public enum EnumWlanVersionReadStatus
    {
        DIAG_WLAN_VERSION_READ_SUCCESS = 0,
        DIAG_WLAN_VERSION_UPDATE_FAILED = 1,
        DIAG_WLAN_VERSION_WLAN_FW_INCORRECT = 2,
        DIAG_WLAN_VERSION_READ_FAIL_CMD = 3,
        DIAG_WLAN_VERSION_READ_FAIL_MODULE_OFF = 4,
        DIAG_WLAN_VERSION_NOT_CHECKED = 5,
        DIAG_WLAN_VERSION_UPDATE_IN_PROGRESS = 6    /* progressing with upgrading WLAN Firmware */
    }
}
