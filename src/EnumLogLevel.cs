namespace UpgraderPlus
{
    public enum EnumLogLevel
    { 
        /// <summary>
        /// A lower number means higher priority. ZingSender logs requests at INFO and call traces
        /// at DETAIL.
        /// </summary>
        ERROR_REPORT = 0,       /*  Highest priority log; messages that always should be recorded; Fatal Errors or Garbage ZING messages */
     
        INFO = 1,               /* Minimal amount of high-level messages, recorded during a normal operation */
        VERBOSE = 2,            /* High-level messages, recorded during a normal operation */
        DETAIL = 3              /* Lowest priority log */
    }
}
