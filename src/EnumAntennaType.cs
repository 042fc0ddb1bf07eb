/*
 * Antenna kinds, with separate values for invalid and error.
 */
namespace UpgraderPlus
{
    public enum EnumAntennaType
    {
        ANTENNA_HN221_LANDMOBILE = 0,
        ANTENNA_HN321_MARITIME = 1,
        ANTENNA_INVALID = 2,
		ANTENNA_ERROR = 3
    }
}
