// Stand-in for the hand reader vendor's SDK (RecogSys.RdrAccess), which no registry serves: the
// data types and enums that the driver uses, written from its calls.
using System;
using System.Linq;

namespace RecogSys.RdrAccess
{
    public enum RSI_ERROR { NO_ERROR, NO_RESPONSE, INVALID_DATA, CMD_FAILED }

    public enum RSI_MODEL
    {
        RSI_MODEL_HANDKEY_II = 1,
        RSI_MODEL_HANDKEY_OR_COMPACT,
        RSI_MODEL_HANDPUNCH_3000,
        RSI_MODEL_HANDPUNCH_3000E,
        RSI_MODEL_HANDPUNCH_3500,
        RSI_MODEL_HANDPUNCH_3000_XL,
        RSI_MODEL_HANDPUNCH_2000E_XL,
        RSI_MODEL_HANDPUNCH_1000E_XL,
        F_SERIES_SIZE_1,
        F_SERIES_SIZE_2,
        F_SERIES_SIZE_3,
        F_SERIES_FAP10,
        F_SERIES_FAP45,
        HP4000 = RSI_MODEL_HANDPUNCH_3500,
        HP3000XL = RSI_MODEL_HANDPUNCH_3000_XL,
        HP2000XL = RSI_MODEL_HANDPUNCH_2000E_XL,
        HP1000XL = RSI_MODEL_HANDPUNCH_1000E_XL
    }

    public enum RSI_MEMORY_OPTIONS { RSI_MEMORY_128, RSI_MEMORY_256, RSI_MEMORY_640 }

    public enum RSI_ADAPTOR_TYPE { RSI_ADAPTOR_TYPE_SERIAL, RSI_ADAPTOR_TYPE_ENET, RSI_ADAPTOR_TYPE_DIALUP }

    public enum RSI_DATE_FORMAT
    {
        RSI_MM_DD_YY,
        RSI_MM_DD_YY_1,
        RSI_DD_MMM_YY,
        RSI_DD_MM_YY,
        RSI_DD_SLASH_MM_YY,
        RSI_MM_SLASH_DD_YY,
        RSI_MMM_DD_COMMA_YY,
        RSI_DD_MMM_YYYY
    }

    public enum RSI_BAUD { RSI_BAUD_9600, RSI_BAUD_19200, RSI_BAUD_38400, RSI_BAUD_57600, RSI_BAUD_115200, RSI_BAUD_230K, RSI_BAUD_460K, RSI_BAUD_AUTO }

    public enum RSI_PROMPT { PROMPT_TOUCH_AND_REMOVE }

    public enum RSI_FAMILY { HAND_READER }

    public enum RSI_DATALOG_FORMAT
    {
        RSI_DATALOG_TEMPLATE_COMPRESSED,
        DLOG_HP_4000 = RSI_DATALOG_TEMPLATE_COMPRESSED
    }

    /// <summary>
    /// A user's authority level; it reads as its number.
    /// </summary>
    public struct RSI_AUTHORITY_LEVEL
    {
        private readonly int _Value;
        private RSI_AUTHORITY_LEVEL(int value) { _Value = value; }

        public static readonly RSI_AUTHORITY_LEVEL RSI_PRIV_INIT_ADMIN = new RSI_AUTHORITY_LEVEL(0);
        public static readonly RSI_AUTHORITY_LEVEL RSI_PRIV_USER = new RSI_AUTHORITY_LEVEL(1);
        public static readonly RSI_AUTHORITY_LEVEL RSI_PRIV_ADMINISTRATOR = new RSI_AUTHORITY_LEVEL(2);
        public static readonly RSI_AUTHORITY_LEVEL RSI_PRIV_INSTALLER = new RSI_AUTHORITY_LEVEL(3);
        public static readonly RSI_AUTHORITY_LEVEL RSI_PRIV_MANUFACTURING = new RSI_AUTHORITY_LEVEL(4);
        public static readonly RSI_AUTHORITY_LEVEL RSI_PRIV_APPS_USER = new RSI_AUTHORITY_LEVEL(5);

        public static implicit operator int(RSI_AUTHORITY_LEVEL level) { return level._Value; }
        public static explicit operator RSI_AUTHORITY_LEVEL(int value) { return new RSI_AUTHORITY_LEVEL(value); }
    }

    public class RSI_STATUS
    {
        public int dlog_rdy;
        public int cmd_bsy;
        public int failed_cmd;
    }

    public class RSI_TIME_DATE
    {
        public byte year, month, day, hour, minute, second;
    }

    /// <summary>
    /// A short text held by the reader: a name, a message or the EPROM version.
    /// </summary>
    public class RSI_NAME
    {
        private string _Text = "";
        public void Set(string text) { _Text = text ?? ""; }
        public string Get() { return _Text; }
    }

    public class RSI_ID
    {
        private string _ID = "";
        public void SetID(string id) { _ID = id; }
        public string GetID() { return _ID; }
    }

    public class RSI_TEMPLATE
    {
        private byte[] _Data = new byte[9];
        public void Set(byte[] data) { _Data = (byte[])data.Clone(); }
        public byte[] Get() { return (byte[])_Data.Clone(); }

        /// <summary>
        /// How far apart two hands are: the sum of the bytes' differences, 0 for the same hand.
        /// </summary>
        public int Score(RSI_TEMPLATE other)
        {
            return _Data.Zip(other._Data, (a, b) => Math.Abs(a - b)).Sum();
        }
    }

    public class RSI_LAST_TEMPLATE
    {
        public RSI_TEMPLATE pTemplateVector = new RSI_TEMPLATE();
    }

    public class RSI_READER_INFO
    {
        public RSI_MODEL model;
        public RSI_NAME pConfig = new RSI_NAME();
        public RSI_MEMORY_OPTIONS memory;
        public uint sn;
        public RSI_ADAPTOR_TYPE adaptorType;
        public ushort usersEnrolled;
        public ushort userCap;
        public ushort dlogsPresent;
        public ushort dlogCap;
    }

    public class RSI_SETUP_DATA
    {
        public ushort threshold;
        public byte display12Hour;
        public RSI_TIME_DATE pDlsOn = new RSI_TIME_DATE();
        public RSI_TIME_DATE pDlsOff = new RSI_TIME_DATE();
        public RSI_BAUD networkBaudIndex;
    }

    public class RSI_EXT_SETUP_DATA
    {
        public RSI_DATE_FORMAT dateFmt;
        public byte serMode;
    }

    public class RSI_USER_RECORD
    {
        public RSI_ID pID = new RSI_ID();
        public RSI_AUTHORITY_LEVEL authorityLevel;
        public ushort rejectThreshold;
        public byte timeZone;
        public RSI_TEMPLATE pTemplateVector = new RSI_TEMPLATE();
    }

    public class RSI_EXT_USER_DATA
    {
        public RSI_NAME pName = new RSI_NAME();
    }

    public class RSI_EXT_USER_RECORD : RSI_USER_RECORD
    {
        public RSI_EXT_USER_DATA pXUD = new RSI_EXT_USER_DATA();
    }

    public class RSI_CALIBRATION_DATA
    {
        public int row, col, exposure;
    }

    public class RSI_DATALOG
    {
        public RSI_DATALOG_FORMAT format;
        public RSI_TIME_DATE pTimestamp = new RSI_TIME_DATE();
        public RSI_ID pOperand = new RSI_ID();
        public int taCode;
    }

    public class RSI_DISPLAY_MESSAGE
    {
        public int userSpecific;
        public RSI_NAME pMsg = new RSI_NAME();
    }
}
