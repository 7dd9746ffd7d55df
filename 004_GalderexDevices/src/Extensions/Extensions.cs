using Galderex.Common.Extensions;
using Galderex.Devices.Logs;

namespace Galderex.Devices.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// A datalog's time-and-attendance code as a registration type, UNDEFINED when no type has
        /// that value.
        /// </summary>
        public static RegistrationTypes AsRegistrationType(this int taCode)
        {
            return taCode.AsEnumeratorType(RegistrationTypes.UNDEFINED);
        }
    }
}
