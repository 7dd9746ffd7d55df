using System;

namespace Galderex.Devices.Common.Devices
{
    /// <summary>
    /// A device's own date format.
    /// </summary>
    public interface IDateFormat
    {
    }

    /// <summary>
    /// Both ends are settable. Nothing here keeps DateFrom before DateTo.
    /// </summary>
    public class DateTimePair
    {
        public DateTimePair(DateTime dateFrom, DateTime dateTo)
        {
            DateFrom = dateFrom;
            DateTo = dateTo;
        }

        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
    }
}
