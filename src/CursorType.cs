namespace UpgraderPlus
{
    public enum CursorType
    {
        /// <summary>
        /// CT_NORMAL is zero, the default value.
        /// </summary>
        CT_NORMAL = 0,              /* normal ARROW */
        CT_BUSY = 1                 /* busy state with hour glass */
    }
}
