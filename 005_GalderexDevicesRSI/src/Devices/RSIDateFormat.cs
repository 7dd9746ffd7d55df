using Galderex.Devices.Common.Devices;
using Galderex.Devices.RSI.Extensions;
using RecogSys.RdrAccess;

namespace Galderex.Devices.RSI.Devices
{
    /// <summary>
    /// One of the reader's date formats; two are equal when they hold the same format.
    /// </summary>
    public class RSIDateFormat : IDateFormat
    {
        public RSIDateFormat(RSI_DATE_FORMAT format)
        {
            RSIValue = format;
        }

        public RSI_DATE_FORMAT RSIValue { get; private set; }

        public override string ToString()
        {
            return RSIValue.AsString();
        }

        public override bool Equals(object obj)
        {
            var other = obj as RSIDateFormat;
            return other != null && other.RSIValue == RSIValue;
        }

        public override int GetHashCode()
        {
            return RSIValue.GetHashCode();
        }
    }
}
