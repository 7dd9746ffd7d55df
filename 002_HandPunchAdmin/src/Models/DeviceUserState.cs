/*
 * Marks a device user as unchanged, modified, new, or new beyond the limit.
 */
using Galderex.Devices.RSI.Devices;

namespace HandPunchAdmin.Models
{
    public enum DeviceUserState
    { 
        Unchanged,
        Modified,
        New,
        NewExceedsLimit
    }
}
