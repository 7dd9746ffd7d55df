/*
 * Declares the asynchronous device operations over a settable connection: testing it, reading
 * device info, users, raw user data and clock settings, and setting clock, date format, 24-hour
 * mode and threshold. It also covers calibrating and adding, updating, deleting and enrolling
 * users. Two list properties supply the access-level and date-format choices.
 */
using Galderex.Devices.Connections;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace HandPunchAdmin.Services
{
    public interface IDeviceDataService
    {
        System.Collections.Generic.List<Models.DeviceUserPrivilege> AccessLevelList { get; }
        System.Collections.Generic.List<Galderex.Devices.RSI.Devices.RSIDateFormat> DateFormatList { get; }

        Galderex.Devices.Connections.IConnection Connection { get; set; }

        Task TestConnectionAsync();
        Task<DTO.DeviceInfoModel> GetDeviceInfoAsync();
        Task<Models.DeviceUserModelList> GetUsersAsync();
        Task<DTO.DeviceDateTimeModel> GetDateAndTimeInfoAsync();
        /// <summary>
        /// Unlike the other setters, this returns a DateTime rather than a plain Task.
        /// </summary>
        Task<DateTime> SetDateAndTimeAsync(DateTime dt);
        Task SetThreshold(int deviceThreshold);
        Task<Galderex.Devices.RSI.Devices.CalibrationData> CalibrateAsync();
        
        Task DeleteUserAsync(long id);
        Task DeleteUsersAsync(IEnumerable<long> ids);

        Task AddDeviceUserAsync(Models.DeviceUserModel deviceUser);
        /// <summary>
        /// RegisterHand and CheckTemplateMatchAsync are the only calls here that take a
        /// cancellation token.
        /// </summary>
        Task RegisterHand(Models.DeviceUserModel deviceUser, System.Threading.CancellationToken cancel);
        Task UpdateUserAsync(Models.DeviceUserModel deviceUser);
        Task UpdateUsersAsync(IEnumerable<Models.DeviceUserModel> deviceUsers);
        Task CheckTemplateMatchAsync(Models.DeviceUserModel[] deviceUsers, System.Threading.CancellationToken cancelToken);
        Task SetDateFormat(Galderex.Devices.RSI.Devices.RSIDateFormat dateFormat);
        Task Set24HrFormat(bool timeFormat24Hours);

        Task<string> GetRawUsersDataAsync();
    }
}
