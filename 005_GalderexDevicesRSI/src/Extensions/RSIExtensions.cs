using System;
using RecogSys.RdrAccess;
using Galderex.Devices.Exceptions;
using Galderex.Devices.Users;

namespace Galderex.Devices.RSI.Extensions
{
    public static class RSIExtensions
    {
        /// <summary>
        /// Maps reader privilege codes 0 to 5. Any other code gives Unknown.
        /// </summary>
        public static RSIPrivilegeTypes AsRSIPrevilegeType(this int item)
        {
            switch (item)
            {
                case 0: return RSIPrivilegeTypes.None;
                case 1: return RSIPrivilegeTypes.Service;
                case 2: return RSIPrivilegeTypes.Setup;
                case 3: return RSIPrivilegeTypes.Management;
                case 4: return RSIPrivilegeTypes.Enrollment;
                case 5: return RSIPrivilegeTypes.Security;
                default: return RSIPrivilegeTypes.Unknown;
            }
        }


        /// <summary>
        /// Unknown has no reader level and throws.
        /// </summary>
        public static RSI_AUTHORITY_LEVEL AsRSI_AUTHORITY_LEVEL(this RSIPrivilegeTypes priv)
        {
            switch (priv)
            {
                case RSIPrivilegeTypes.None: return RSI_AUTHORITY_LEVEL.RSI_PRIV_INIT_ADMIN;
                case RSIPrivilegeTypes.Service: return RSI_AUTHORITY_LEVEL.RSI_PRIV_USER;
                case RSIPrivilegeTypes.Setup: return RSI_AUTHORITY_LEVEL.RSI_PRIV_ADMINISTRATOR;
                case RSIPrivilegeTypes.Management: return RSI_AUTHORITY_LEVEL.RSI_PRIV_INSTALLER;
                case RSIPrivilegeTypes.Enrollment: return RSI_AUTHORITY_LEVEL.RSI_PRIV_MANUFACTURING;
                case RSIPrivilegeTypes.Security: return RSI_AUTHORITY_LEVEL.RSI_PRIV_APPS_USER;
                default: throw new Exception("Unknown RSIPrivilegeType");
            }
        }

        /// <summary>
        /// A year of 0 means none was given. The date goes in the current year, or in next year if
        /// already past: on 10 June 2024, 1 March becomes 1 March 2025.
        /// </summary>
        public static DateTime AsDateTime(this RSI_TIME_DATE date)
        {
            DateTime dt;
            if (date.year == 0)
            {
                dt = new DateTime(DateTime.Now.Year, date.month, date.day, date.hour, date.minute, date.second);
                if (DateTime.Compare(dt, DateTime.Now) < 0)
                {
                    dt = new DateTime(DateTime.Now.Year + 1, date.month, date.day, date.hour, date.minute, date.second);
                }
            }
            else
            {
                // Other years below 2000 are offsets from 2000, so 5 becomes 2005. An impossible
                // day or month throws from the DateTime constructor.
                int year = date.year;
                if (year < 2000) year += 2000;
                dt = new DateTime(year, date.month, date.day, date.hour, date.minute, date.second);
            }
            return dt;
        }

        /// <summary>
        /// Matching ignores case. Unknown patterns throw, and null input throws on ToUpper.
        /// </summary>
        public static RSI_DATE_FORMAT AsRSIDate(this string date)
        {
            date = date.ToUpper();
            switch(date ) {
                case "MM/DD/YY"  :
                    return RSI_DATE_FORMAT.RSI_MM_DD_YY_1;
                case "DD-MMM-YY" :
                    return RSI_DATE_FORMAT.RSI_DD_MMM_YY;
                case "DD-MM-YY"  :
                    return RSI_DATE_FORMAT.RSI_DD_MM_YY;
                case "DD/MM/YY"  :
                    return RSI_DATE_FORMAT.RSI_DD_SLASH_MM_YY;
                case "MM-DD-YY"  :
                    return RSI_DATE_FORMAT.RSI_MM_SLASH_DD_YY;
                case "MMM DD, YY":
                    return RSI_DATE_FORMAT.RSI_MMM_DD_COMMA_YY;
                case "DDMMMYYYY":
                    return RSI_DATE_FORMAT.RSI_DD_MMM_YYYY;
                default:
                    throw new Exception("Invalid date format");
            }
        }

        /// <summary>
        /// The year is stored as an offset from 2000, so 2024 becomes 24. The byte cast wraps years
        /// after 2255.
        /// </summary>
        public static RSI_TIME_DATE AsRSIDateTime(this DateTime date)
        {
            if (DateTime.Compare(date, new DateTime(2000, 1, 1)) < 0)
            {
                throw new Exception("Incorrect date.  Date must be after year 2000");
            }
            var d = new RSI_TIME_DATE();
            d.year = (byte)(date.Year - 2000);
            d.month = (byte)date.Month;
            d.day = (byte)date.Day;
            d.hour = (byte)date.Hour;
            d.minute = (byte)date.Minute;
            d.second = (byte)date.Second;
            return d;            
        }

        /// <summary>
        /// Unmapped values throw.
        /// </summary>
        public static Galderex.Devices.Connections.BaudRates AsBaudRate(this RSI_BAUD baud)
        {
            switch (baud)
            {
                case RSI_BAUD.RSI_BAUD_9600: return Connections.BaudRates.BAUD_9600;
                case RSI_BAUD.RSI_BAUD_19200: return Connections.BaudRates.BAUD_19200;
                case RSI_BAUD.RSI_BAUD_38400: return Connections.BaudRates.BAUD_38400;
                case RSI_BAUD.RSI_BAUD_57600: return Connections.BaudRates.BAUD_57600;
                case RSI_BAUD.RSI_BAUD_115200: return Connections.BaudRates.BAUD_115200;
                case RSI_BAUD.RSI_BAUD_230K: return Connections.BaudRates.BAUD_230400;
                case RSI_BAUD.RSI_BAUD_460K: return Connections.BaudRates.BAUD_460K;
                case RSI_BAUD.RSI_BAUD_AUTO: return Connections.BaudRates.AUTO;
                default: throw new Exception("Unkown Baud Rate value");
            }
        }

        /// <summary>
        /// Both month-first variants share one label, so not every format converts back through
        /// AsRSIDate.
        /// </summary>
        public static string AsString(this RSI_DATE_FORMAT date)
        {
            switch (date)
            {
                case RSI_DATE_FORMAT.RSI_MM_DD_YY:  return "U.S. Default (07/13/03)";
                case RSI_DATE_FORMAT.RSI_MM_DD_YY_1: return "U.S. Default (07/13/03)";
                case RSI_DATE_FORMAT.RSI_DD_MMM_YY: return "International Alpha Dash (13-JUL-03)";
                case RSI_DATE_FORMAT.RSI_DD_MM_YY: return "International Numeric Dash (13-07-03)";
                case RSI_DATE_FORMAT.RSI_DD_SLASH_MM_YY: return "International Numeric Dash (13/07/03)";
                case RSI_DATE_FORMAT.RSI_MM_SLASH_DD_YY: return "U.S. Numeric Dash (07-13-03)";
                case RSI_DATE_FORMAT.RSI_MMM_DD_COMMA_YY: return "U.S. Alpha Comma (JUL 13, 03)";
                case RSI_DATE_FORMAT.RSI_DD_MMM_YYYY: return "Year 2000 Compliant (13JUL2000)";
                default: throw new Exception("Invalid date format");
            }
        }

        /// <summary>
        /// Unlisted models return a label holding the enum name instead of throwing.
        /// </summary>
        public static string AsString(this RSI_MODEL model)
        {
            switch (model)
            {
                case RSI_MODEL.RSI_MODEL_HANDPUNCH_3500: return "HandPunch 4000";
                case RSI_MODEL.RSI_MODEL_HANDPUNCH_3000: return "HandPunch 3000";
                case RSI_MODEL.RSI_MODEL_HANDPUNCH_3000_XL: return "HandPunch 3000 XL";
                case RSI_MODEL.RSI_MODEL_HANDPUNCH_3000E: return "HandPunch 2000";
                case RSI_MODEL.RSI_MODEL_HANDPUNCH_2000E_XL: return "HandPunch 2000 XL";
                case RSI_MODEL.RSI_MODEL_HANDKEY_OR_COMPACT: return "HandKey CR";
                case RSI_MODEL.RSI_MODEL_HANDPUNCH_1000E_XL: return "HandPunch 1000 XL";
                case RSI_MODEL.RSI_MODEL_HANDKEY_II: return "HandKey II";
                default: return "Unknown Model - " + model.ToString();
            }
        }

        public static string AsString(this RSI_MEMORY_OPTIONS memory)
        {
            switch (memory)
            {
                case RSI_MEMORY_OPTIONS.RSI_MEMORY_128:return "128K";
                case RSI_MEMORY_OPTIONS.RSI_MEMORY_256: return "256K";
                case RSI_MEMORY_OPTIONS.RSI_MEMORY_640: return "640K";
                default: return "Unknown memory size";
            }
        }

        public static string AsString(this RSI_ADAPTOR_TYPE adaptor)
        {
            switch (adaptor)
            {
                case RSI_ADAPTOR_TYPE.RSI_ADAPTOR_TYPE_ENET: return "Ethernet Card";
                case RSI_ADAPTOR_TYPE.RSI_ADAPTOR_TYPE_DIALUP: return "Dialup modem";
                case RSI_ADAPTOR_TYPE.RSI_ADAPTOR_TYPE_SERIAL: return "Serial";
                default: return "Unknown adapter type";
            }
        }
    }
}
