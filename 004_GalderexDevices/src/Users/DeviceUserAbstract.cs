using Galderex.Common.BusinessObjects;
using System;

namespace Galderex.Devices.Users
{
    /// <summary>
    /// This interface is empty, so any device's template type can be held in Template.
    /// </summary>
    public interface ITemplate
    {
    }

    public interface ITimeZone
    {
    }

    /// <summary>
    /// A device user whose rules, added by each device's user class, Validate checks.
    /// </summary>
    [Serializable]
    public abstract class DeviceUserAbstract : BusinessObject, IDeviceUser
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public bool isUserNameSupported { get; set; }
        public bool Enabled { get; set; }
        public int Threshold { get; set; }
        public VerificationTypes TypeOfVerification { get; set; }
        public int[] TimeZones { get; set; }
        public IPrivilege Privilege { get; set; }
        public ITemplate Template { get; set; }

        /// <summary>
        /// Each device's user class returns a copy of its own type.
        /// </summary>
        public abstract IDeviceUser Clone();
    }
}
