/*
 * Describes one attendance entry: which user, how they verified, what kind of punch and when;
 * JobCode can be null.
 */
using Galderex.Devices.Common;
using Galderex.Devices.Common.Devices;
using Galderex.Devices.Connections;
using Galderex.Devices.Users;

using System;

namespace Galderex.Devices.Logs
{
    public interface IAttendanceLog
    {
        long UserID { get; set; }

        VerificationTypes VerificationType { get; set; }
        RegistrationTypes RegistrationType { get; set; }
        DateTime RegistrationTime { get; set; }

        int? JobCode { get; set; }
    }
}
