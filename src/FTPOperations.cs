/*
 * Basic FTP operations, with LIST at zero as the default.
 */
namespace UpgraderPlus
{
    public enum FTPOperations
    {
        LIST = 0,
        PUT = 1,
        GET = 2,
        READ = 3,
        DELETE = 4,
        CLOSE = 5
    }
}
