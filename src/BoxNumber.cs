/*
 * Numbers boxes one to four; a default zero matches no member.
 */
namespace UpgraderPlus
{   public enum BoxNumber
    {
        BOX1 = 1,
        BOX2 = 2,
        BOX3 = 3,
        BOX4 = 4  
    }
}
