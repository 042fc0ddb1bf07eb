namespace UpgraderPlus
{  
    public enum EnumUpgradePrepState
    {
        /// <summary>
        /// Values rise in the order the preparation stages complete, 0 through 4.
        /// </summary>
        UPG_PREP_INVALID = 0,       /* Initial state */
        UPG_PREP_IDLE = 1,          /* There are still pending tasks */
        UPG_PREP_FS_READY = 2,      /* All tasks relating to preparing the file system are complete */
        UPG_PREP_STACK_READY = 3,   /* Tasks relating to preparing the stack are complete */
        UPG_PREP_ALL_DONE = 4       /* Task sequence to prepare for upgrade are all complete */
    } 
}
