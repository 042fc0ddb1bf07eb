/*
 * Channel a call or event came through, with ZING at zero.
 */
namespace UpgraderPlus
{ 
    public enum CommunicationType
    {
        ZING = 0,
        FTP = 1,
        TELNET = 2,
        TEST = 3
    }
}
