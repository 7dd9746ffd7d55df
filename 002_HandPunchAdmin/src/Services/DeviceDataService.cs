using GalaSoft.MvvmLight.Messaging;
using Galderex.Devices.Connections;
using Galderex.Devices.RSI.Devices;
using Galderex.Devices.Users;
using HandPunchAdmin.DTO;
using HandPunchAdmin.Models;
using RecogSys.RdrAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace HandPunchAdmin.Services
{
    /// <summary>
    /// The reader's data for the view models. Each call connects with Connection, does its work
    /// off the UI thread and disconnects.
    /// </summary>
    public class DeviceDataService : IDeviceDataService
    {
        /// <summary>
        /// One device object shared by every call. Each call connects it and disconnects it again.
        /// </summary>
        private readonly RSIDevice _Device;

        public DeviceDataService(RSIDevice device)
        {
            _Device = device;
            // Levels 0 to 5, since Range(0, 6) gives 0, 1, 2, 3, 4, 5. Each is labelled with its
            // RSIPrivilegeTypes name, and a level with no member shows as its number.
            AccessLevelList = Enumerable.Range(0, 6).Select(i => new DeviceUserPrivilege(i, ((RSIPrivilegeTypes)i).ToString())).ToList();
            // One entry for each RSI_DATE_FORMAT member, in the enum's order.
            DateFormatList = Enum.GetValues(typeof(RSI_DATE_FORMAT)).Cast<RSI_DATE_FORMAT>().Select(f => new RSIDateFormat(f)).ToList();
        }

        public List<DeviceUserPrivilege> AccessLevelList { get; private set; }
        public List<RSIDateFormat> DateFormatList { get; private set; }
        public IConnection Connection { get; set; }

        private Task<T> Run<T>(Func<T> work)
        {
            return Task.Run(() =>
            {
                // Connection is read when the task runs, not when Run is called.
                _Device.Connect(Connection);
                try
                {
                    return work();
                }
                finally
                {
                    // Runs even when the work throws. The exception still reaches the awaiting
                    // caller through the task.
                    _Device.Disconnect();
                }
            });
        }

        private Task Run(Action work)
        {
            // The true is thrown away; it only lets actions share the Task<T> path.
            return Run(() => { work(); return true; });
        }

        public Task TestConnectionAsync()
        {
            // The test is to connect and disconnect with no work between. A failure surfaces as
            // the task's exception.
            return Run(() => { });
        }

        public Task<DeviceInfoModel> GetDeviceInfoAsync()
        {
            return Run(() => new DeviceInfoModel
            {
                Model = _Device.GetReaderModel(),
                SerialNumber = _Device.GetSerialNumber(),
                EPROMVersion = _Device.GetEPROMVersion(),
                MemorySize = _Device.GetMemorySize(),
                AdapterType = _Device.GetCommunicationAdaptorType(),
                BaudRate = _Device.GetBaudRate().ToString(),
                TotalUsers = _Device.GetUserCount().ToString(),
                MaximimUsers = _Device.GetMaxUserAllowed().ToString(),
                TotalLogs = _Device.GetAttLogCount().ToString(),
                MaximumLogs = _Device.GetMaxAttLogAllowed().ToString(),
                Treshold = _Device.GetMatchThreshold(),
                CalibrationData = _Device.GetCalibrationData().ToString()
            });
        }

        /// <summary>
        /// The reader's users, unchanged, limited to the reader's user capacity.
        /// </summary>
        public Task<DeviceUserModelList> GetUsersAsync()
        {
            return Run(() =>
            {
                var users = _Device.GetAllRSIUsers().Select(u => new DeviceUserModel(u)).ToList();
                // With a backup, users read from the reader start as Unchanged rather than New.
                users.ForEach(u => u.MakeBackup());
                return new DeviceUserModelList(users, _Device.GetMaxUserAllowed());
            });
        }

        public Task<DeviceDateTimeModel> GetDateAndTimeInfoAsync()
        {
            return Run(() => new DeviceDateTimeModel
            {
                DateAndTime = _Device.GetDateTime(),
                DateFormat = (RSIDateFormat)_Device.GetDateFormat(),
                TimeFormat24 = _Device.Get24HourFormat()
            });
        }

        public Task<DateTime> SetDateAndTimeAsync(DateTime dt)
        {
            return Run(() =>
            {
                _Device.SetDateTime(dt);
                // Read back so the caller gets the time the reader holds after the set.
                return _Device.GetDateTime();
            });
        }

        public Task SetThreshold(int deviceThreshold)
        {
            return Run(() => _Device.SetMatchThreshold(deviceThreshold));
        }

        public Task<CalibrationData> CalibrateAsync()
        {
            return Run(() => _Device.Calibrate());
        }

        public Task DeleteUserAsync(long id)
        {
            return Run(() => _Device.DeleteUser(id));
        }

        public Task DeleteUsersAsync(IEnumerable<long> ids)
        {
            // The ids are enumerated once, inside the task, before the first delete.
            return Run(() => { foreach (var id in ids.ToList()) _Device.DeleteUser(id); });
        }

        public Task AddDeviceUserAsync(DeviceUserModel deviceUser)
        {
            return Run(() => _Device.AddUser(deviceUser.User));
        }

        public Task RegisterHand(DeviceUserModel deviceUser, CancellationToken cancel)
        {
            return Run(() => _Device.RegisterHandTemplate(deviceUser.User, cancel));
        }

        /// <summary>
        /// Adds a new user and updates a modified one; others stay as they are on the reader.
        /// </summary>
        private void Upload(DeviceUserModel deviceUser)
        {
            // Unchanged and NewExceedsLimit users are skipped, so a user over the limit is never
            // added.
            if (deviceUser.UserState == DeviceUserState.New)
                _Device.AddUser(deviceUser.User);
            else if (deviceUser.UserState == DeviceUserState.Modified)
                _Device.UpdateUser(deviceUser.User);
        }

        public Task UpdateUserAsync(DeviceUserModel deviceUser)
        {
            return Run(() => Upload(deviceUser));
        }

        public Task UpdateUsersAsync(IEnumerable<DeviceUserModel> deviceUsers)
        {
            return Run(() => { foreach (var user in deviceUsers.ToList()) Upload(user); });
        }

        /// <summary>
        /// Compares every pair of the users, handing each result on as it comes and the outcome
        /// at the end; a cancelled token stops it.
        /// </summary>
        public async Task CheckTemplateMatchAsync(DeviceUserModel[] deviceUsers, CancellationToken cancelToken)
        {
            // Connects once for all pairs instead of through Run. Only the device calls go to
            // Task.Run; the loop and the messages stay on the calling context.
            await Task.Run(() => _Device.Connect(Connection));
            int compared = 0, matched = 0;
            try
            {
                // n users give n(n-1)/2 pairs; for example, 5 users give 10. Cancelling ends only
                // the inner loop. The outer loop then runs out its remaining i values without
                // comparing.
                for (int i = 0; i < deviceUsers.Length; i++)
                    for (int j = i + 1; j < deviceUsers.Length && !cancelToken.IsCancellationRequested; j++)
                    {
                        long id1 = deviceUsers[i].ID, id2 = deviceUsers[j].ID;
                        var result = new HandComparison { UserID1 = id1, UserID2 = id2, Score = await Task.Run(() => _Device.UserTemplateMatch(id1, id2)) };
                        compared++;
                        if (result.Score != 0) matched++;
                        Messenger.Default.Send(result, Tokens.HandComparisonResultAdded);
                    }
            }
            finally
            {
                // Disconnects even when a comparison throws. In that case the summary below is not
                // sent.
                await Task.Run(() => _Device.Disconnect());
            }
            // For example, cancelling after 3 pairs with one match sends "Cancelled. 3 pairs
            // compared, 1 matching."
            Messenger.Default.Send(string.Format("{0}{1} pairs compared, {2} matching.", cancelToken.IsCancellationRequested ? "Cancelled. " : "", compared, matched), Tokens.HandComparisonResult);
        }

        public Task SetDateFormat(RSIDateFormat dateFormat)
        {
            return Run(() => _Device.SetDateFormat(dateFormat));
        }

        public Task Set24HrFormat(bool timeFormat24Hours)
        {
            return Run(() => _Device.Set24HourFormat(timeFormat24Hours));
        }

        public Task<string> GetRawUsersDataAsync()
        {
            return Run(() => _Device.GetDeviceDataBank());
        }
    }
}
