/*
 * Steps of a PIC upgrade with no explicit values, so each is numbered from zero in declaration
 * order and reordering shifts them.
 */
namespace UpgraderPlus
{
    public enum EnumPicUpgradeState
    {
        PIC_UPG_STATE_PREP_INVALID,
        PIC_UPG_STATE_PREP_INIT_CONNECT,
        PIC_UPG_STATE_PREP_UNAME_SENT,
        PIC_UPG_STATE_PREP_PASSWD_SENT, 
        PIC_UPG_STATE_PREP_LOGGEDIN,
        PIC_UPG_STATE_PREP_CHECK_BATT,
        PIC_UPG_STATE_PREP_CHK_IMG,
        PIC_UPG_STATE_PREP_BKUP_IMG,
        PIC_UPG_STATE_PREP_CREATE_XIMG,
        PIC_UPG_STATE_PREP_REBOOT,
        /// <summary>
        /// The connect and login steps repeat here without the PREP prefix, after PREP_REBOOT.
        /// </summary>
        PIC_UPG_STATE_INIT_CONNECT,
        PIC_UPG_STATE_UNAME_SENT,
        PIC_UPG_STATE_PASSWD_SENT,
        PIC_UPG_STATE_LOGGEDIN,
        PIC_UPG_STATE_RECOVER_IMG,
        PIC_UPG_STATE_CHECK_BATT,
        PIC_UPG_STATE_BATT_REBOOT_WAIT,
        PIC_UPG_STATE_REFLASH_SENT,
        PIC_UPG_STATE_WAIT_RESET
    }
}
