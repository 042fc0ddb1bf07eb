/*
 * Two kinds of box content: new version is zero, current version is one.
 */
namespace UpgraderPlus
{
    public enum BoxsContent
    {
        NEW_VERSION = 0,
        CURRENT_VERSION = 1
    }
}
