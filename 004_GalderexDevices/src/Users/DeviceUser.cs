/*
 * Describes a user stored on a device, with ID, name, enabled state, match threshold, verification
 * method, time-zone list and a privilege exposed as an int through IPrivilege. Clone and Validate
 * let callers copy and check a user. Two separate privilege-level enums follow, along with the
 * list of verification methods.
 */
using Galderex.Devices.Common.Devices;

using System.ComponentModel;
using System.Data.SqlClient;

namespace Galderex.Devices.Users
{
    public interface IDeviceUser
    {
        /// <summary>
        /// Stored as long, as IAttendanceLog.UserID is, so ten-digit IDs fit a log entry.
        /// </summary>
        long ID { get; set; }
        string Name { get; set; }
        bool isUserNameSupported { get; set; }
        bool Enabled { get; set; }
        int Threshold { get; set; }

        VerificationTypes TypeOfVerification { get; set; }

        int[] TimeZones { get; set; }
        IPrivilege Privilege { get; set; }

        IDeviceUser Clone();
        bool Validate();
    }
    public interface IPrivilege
    {
        int AsInt { get; set; }
        string ToString();
    }
    public enum RSIPrivilegeTypes
    {
        None,
        Service,
        Setup,
        Management,
        Enrollment,
        Security,
        Unknown = 99
    }

    /// <summary>
    /// Values 0 to 4 name real methods; VIRTUAL at 90 and UNDEFINED at 99 sit well outside that
    /// range.
    /// </summary>
    public enum VerificationTypes
    {
        PASSWORD = 0x00,
        FINGERPRINT = 0x01,
        FINGERPRINT_AND_PASSWORD = 0x02,
        PROXIMITY_CARD = 0x03,
        HAND = 0x04,
        VIRTUAL = 90,
        UNDEFINED = 99
    }

    public enum ZKPrivilegeType
    {
        User = 0x00,

        Enroller = 0x01,

        /// <summary>
        /// The text is readable only through reflection or TypeDescriptor; ToString still returns
        /// AdminDeprecated.
        /// </summary>
        [Description("Admin Deprecated")]
        AdminDeprecated = 0x02,

        Admin = 0x03,

        Unknown = 99
    }
}
