/*
 * Enumerates two HP series values, F_SERIES and E_SERIES.
 */
namespace Galderex.Devices.RSI.Devices
{
    public enum HPSeries
    {
        F_SERIES,
        E_SERIES
    }
}
