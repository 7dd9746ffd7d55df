/*
 * Holds a device clock reading with its date format and 12- or 24-hour choice.
 */
using Galderex.Devices.RSI.Devices;
using System;

namespace HandPunchAdmin.DTO
{
    public class DeviceDateTimeModel
    {
        public DateTime DateAndTime { get; set; }

        public RSIDateFormat DateFormat { get; set; }

        public bool TimeFormat24 { get; set; }
    }
}
