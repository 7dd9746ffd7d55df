using Galderex.Devices.Users;
using System;

namespace Galderex.Devices.Logs
{
    public class AttendanceLog : IAttendanceLog
    {
        public AttendanceLog(long userID, VerificationTypes verificationType, RegistrationTypes registrationType, DateTime registrationTime)
        {
            UserID = userID;
            VerificationType = verificationType;
            RegistrationType = registrationType;
            RegistrationTime = registrationTime;
        }

        public long UserID { get; set; }
        public VerificationTypes VerificationType { get; set; }
        public RegistrationTypes RegistrationType { get; set; }
        public DateTime RegistrationTime { get; set; }
        /// <summary>
        /// JobCode is not a constructor argument, so it stays null until a caller sets it.
        /// </summary>
        public int? JobCode { get; set; }
    }
}
