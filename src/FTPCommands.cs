/*
 * FTP actions with explicit values zero to nine; zero is NO_ACTION_CMD, so a default-initialized
 * field holds it.
 */
namespace UpgraderPlus
{
    public enum FTPCommands
    {
        NO_ACTION_CMD = 0,
        GET_IMG_CMD = 1,
        SEARCH_ALL_BIN_FILE = 2,
        CD_TO_BIN_FOLDER = 3,
        DELETE_OLD_BIN_FILE = 4,
        CLS_INI_PROCEED_RAWFTP = 5,
        CLOSE_CONNECTION = 6,
        GET_LOG_CMD = 7,
        UPGRADE_PIC_SA_CMD = 8,
        UPGRADE_ANTENNA_IAC_CMD = 9
    }
}
