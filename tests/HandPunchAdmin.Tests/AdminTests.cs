using GalaSoft.MvvmLight.Messaging;
using Galderex.Devices.Connections;
using Galderex.Devices.RSI.Devices;
using Galderex.Devices.RSI.Users;
using HandPunchAdmin.Models;
using HandPunchAdmin.Services;
using HandPunchAdmin.ViewModels;
using RecogSys.RdrAccess;
using System;
using System.Linq;
using System.Threading;
using Xunit;

namespace HandPunchAdmin.Tests
{
    /// <summary>
    /// The admin program's jobs, each through its view model, DeviceDataService and RSIDevice on a
    /// simulated reader.
    /// </summary>
    public class AdminTests : IDisposable
    {
        private readonly SimulatedReader _Reader;
        private readonly DeviceDataService _Data;
        private readonly TestDialogService _Dialog = new TestDialogService();
        private readonly TestNavigationService _Navigation = new TestNavigationService();
        private readonly NLog.ILogger _Logger = NLog.LogManager.CreateNullLogger();

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own simulated reader
        /// and data service.
        /// </summary>
        public AdminTests()
        {
            var connection = TestReader.Place(out _Reader);
            _Data = new DeviceDataService(new RSIDevice(_Logger)) { Connection = connection };
            _Navigation.NewAddUser = () => new AddUserViewModel(_Data, _Logger, _Dialog, _Navigation);
            _Navigation.NewComparison = () => new HandTemplateComparisonViewModel(_Data, _Logger, _Dialog, _Navigation);
        }

        public void Dispose()
        {
            // Clears the MVVM Light default messenger, so view models left over from this test
            // receive nothing sent by the next one.
            Messenger.Reset();
        }

        /// <summary>
        /// The template text needs nine numbers joined by dashes; RuleTests shows that "1-2-3" is
        /// refused.
        /// </summary>
        private static DeviceUserModel User(long id, string template = "1-2-3-4-5-6-7-8-9")
        {
            return new DeviceUserModel(new RSIUser(id, "User " + id, true, true, 0, new RSIPrivilege(0), 0, new RSITemplate(template)));
        }

        /// <summary>
        /// Writes the users straight to the reader first, then downloads them through the view
        /// model, so its list starts from what the reader holds.
        /// </summary>
        private DeviceUsersViewModel DownloadUsers(params DeviceUserModel[] onReader)
        {
            foreach (var user in onReader)
                _Data.AddDeviceUserAsync(user).Wait();
            var viewModel = new DeviceUsersViewModel(_Data, _Logger, _Dialog, _Navigation);
            _Dialog.Run(() => viewModel.DownloadUsersCommand.Execute(null));
            return viewModel;
        }

        [Fact]
        public void ConnectsAndTellsWhenNoReaderAnswers()
        {
            var viewModel = new DeviceConnectionViewModel(_Data, _Logger, _Dialog, _Navigation)
            {
                Host = "127.0.0.1",
                Port = ((NetworkConnection)_Data.Connection).Port,
                DeviceNumber = 3
            };
            _Dialog.Run(() => viewModel.ConnectCommand.Execute(null));
            // Dialog messages are recorded with their kind as a prefix, for example "Info: " or
            // "Error: ".
            Assert.Equal("Info: Connected to the reader.", _Dialog.Messages.Last());

            // No reader listens on this port, so the same command must now end in an error
            // message.
            viewModel.Port = TestReader.UnusedPort();
            _Dialog.Run(() => viewModel.ConnectCommand.Execute(null));
            Assert.StartsWith("Error: Unable to connect to the reader.", _Dialog.Messages.Last());
        }

        [Fact]
        public void DownloadsTheDeviceInformation()
        {
            _Reader.SerialNumber = 42;
            _Reader.AddPunch(1, 0, DateTime.Now);
            var viewModel = new DeviceInfoViewModel(_Data, _Logger, _Dialog, _Navigation);
            _Dialog.Run(() => viewModel.DownloadInfoData.Execute(null));

            // Total users is "0" because this test adds none; total logs is "1" because of the
            // single punch above.
            Assert.Equal(new[] { "HandPunch 4000", "42", "1.0.296", "640K", "Ethernet Card", "BAUD_9600", "0", "3000", "1", "5000" },
                new[] { viewModel.DeviceModel, viewModel.SerialNumber, viewModel.EPROMVersion, viewModel.MemorySize, viewModel.AdapterType,
                    viewModel.BaudRate, viewModel.TotalUsers, viewModel.MaximumUsers, viewModel.TotalLogs, viewModel.MaximumLogs });
            Assert.Equal(100, viewModel.DeviceThreshold);
            Assert.Equal("Row = 0, Column = 0, Exposure = 110", viewModel.CalibrationData);
        }

        [Fact]
        public void CalibratesAndWarnsOfAnExposureOutOfRange()
        {
            _Reader.Calibration = new RSI_CALIBRATION_DATA { row = 1, col = 2, exposure = 140 };
            var viewModel = new DeviceInfoViewModel(_Data, _Logger, _Dialog, _Navigation);
            _Dialog.Run(() => viewModel.CalibrateDeviceCommand.Execute(null));

            Assert.Equal("Row = 1, Column = 2, Exposure = 140", viewModel.CalibrationData);
            Assert.True(viewModel.IsCalibrationRequired);
            // The warning may arrive after Run returns, so the test polls for it for up to 5 s.
            Assert.True(SpinWait.SpinUntil(() => _Dialog.Messages.Any(m => m.StartsWith("Warning: Calibration exposure")), 5000));
        }

        [Fact]
        public void SavesTheThreshold()
        {
            var viewModel = new DeviceInfoViewModel(_Data, _Logger, _Dialog, _Navigation);
            _Dialog.Run(() => viewModel.DownloadInfoData.Execute(null));
            viewModel.DeviceThreshold = 150;
            _Dialog.Run(() => viewModel.SaveDeviceThresholdCommand.Execute(null));
            Assert.Equal(150, _Reader.Setup.threshold);
        }

        [Fact]
        public void PullsAndSetsTheDateTimeAndItsFormats()
        {
            var viewModel = new DeviceDateTimeViewModel(_Data, _Logger, _Dialog, _Navigation);
            var time = new DateTime(2030, 1, 2, 3, 4, 5);
            _Reader.Clock = time;
            _Dialog.Run(() => viewModel.PullDeviceDateAndTimeCommand.Execute(null));
            // The reader's clock keeps running, so the value read back may be up to 3 s past the
            // time that was set.
            Assert.InRange(viewModel.DeviceDateAndTime.Value, time, time.AddSeconds(3));
            Assert.Equal(new RSIDateFormat(RSI_DATE_FORMAT.RSI_MM_DD_YY_1), viewModel.DateFormat);
            Assert.False(viewModel.TimeFormat24Hours);

            // Sets the value an hour back and then waits up to 3 s for the view model to bring it
            // back to now by itself.
            viewModel.CurrentDateTime = DateTime.Now.AddHours(-1);
            Assert.True(SpinWait.SpinUntil(() => viewModel.CurrentDateTime > DateTime.Now.AddMinutes(-1), 3000));
            _Dialog.Run(() => viewModel.SetCurrentDeviceDateAndTimeCommand.Execute(null));
            // After the current time is sent, the reader's clock must be within 3 s of the local
            // clock.
            Assert.InRange(_Reader.Clock - DateTime.Now, TimeSpan.FromSeconds(-3), TimeSpan.FromSeconds(3));

            viewModel.DeviceDateAndTime = new DateTime(2032, 7, 8, 9, 10, 11);
            _Dialog.Run(() => viewModel.SetDeviceDateAndTimeCommand.Execute(null));
            Assert.InRange(_Reader.Clock, new DateTime(2032, 7, 8, 9, 10, 11), new DateTime(2032, 7, 8, 9, 10, 14));

            viewModel.DateFormat = viewModel.DateFormatList.Single(f => f.RSIValue == RSI_DATE_FORMAT.RSI_DD_MMM_YY);
            _Dialog.Run(() => viewModel.SetDeviceDateFormatCommand.Execute(null));
            Assert.Equal(RSI_DATE_FORMAT.RSI_DD_MMM_YY, _Reader.ExtSetup.dateFmt);

            viewModel.TimeFormat24Hours = true;
            _Dialog.Run(() => viewModel.SetDeviceTimeFormatCommand.Execute(null));
            // display12Hour 0 is the reader's 24-hour setting.
            Assert.Equal(0, _Reader.Setup.display12Hour);
            // A failure in any step above would have left a message here.
            Assert.Empty(_Dialog.Messages);
        }

        [Fact]
        public void DownloadsUsers()
        {
            _Reader.UserCapacity = 10;
            var viewModel = DownloadUsers(User(3), User(1));

            // Users are added as 3 then 1 but listed as 1, 3, in ID order.
            Assert.Equal(new long[] { 1, 3 }, viewModel.DeviceUsers.Select(u => u.ID).ToArray());
            Assert.All(viewModel.DeviceUsers, u => Assert.Equal(DeviceUserState.Unchanged, u.UserState));
            Assert.Equal("User 3", viewModel.DeviceUsers[1].Name);
            // The list's limit comes from the reader's capacity of 10.
            Assert.Equal(10, viewModel.DeviceUsers.UserLimit);
            Assert.True(viewModel.UsersDownloaded);
        }

        [Fact]
        public void AddsAUserUnderAFreeId()
        {
            var viewModel = DownloadUsers(User(1), User(2));
            viewModel.AddNewDeviceUserCommand.Execute(null);
            var addUser = _Navigation.AddUser;
            // With IDs 1 and 2 taken, the new user is offered ID 3.
            Assert.Equal(3, addUser.UserID);

            addUser.UserName = "Added";
            addUser.Threshold = 20;
            _Dialog.Run(() => addUser.AddCommand.Execute(null));

            var added = viewModel.DeviceUsers.Last();
            Assert.Equal(3, added.ID);
            // The 20 entered is below 30, the lowest threshold RuleTests accepts other than 0, and
            // the added user ends up with 30.
            Assert.Equal(30, added.Threshold);
            Assert.Equal(DeviceUserState.Unchanged, added.UserState);
            Assert.Equal(3, _Reader.UserCount);
            Assert.Empty(_Dialog.Messages);
        }

        [Fact]
        public void UpdatesOneUserAndAllModifiedLeavingThoseOverTheLimitOff()
        {
            // The capacity of 3 leaves room for only one more user beside the two on the reader.
            _Reader.UserCapacity = 3;
            var viewModel = DownloadUsers(User(1), User(2));
            var users = viewModel.DeviceUsers;
            users[0].Threshold = 120;
            Assert.Equal(DeviceUserState.Modified, users[0].UserState);
            _Dialog.Run(() => viewModel.UpdateSelectedUserChangesCommand.Execute(users[0]));
            Assert.Equal(DeviceUserState.Unchanged, users[0].UserState);

            users[1].Name = "Renamed";
            // Merging 5 and 6 makes four users against a limit of 3. User 6 is marked over the
            // limit, so only 5 is written.
            users.Merge(new DeviceUserModelList(new[] { User(5), User(6) }, 3));
            users.FindByID(6).ExceedsLimit = true;
            _Dialog.Run(() => viewModel.UpdateDeviceUsersCommand.Execute(null));

            Assert.Equal(DeviceUserState.NewExceedsLimit, users.FindByID(6).UserState);
            // Users 1, 2 and 5 end Unchanged; user 6 stays NewExceedsLimit.
            Assert.Equal(3, users.Count(u => u.UserState == DeviceUserState.Unchanged));
            var onReader = _Data.GetUsersAsync().Result;
            Assert.Equal(new long[] { 1, 2, 5 }, onReader.Select(u => u.ID).ToArray());
            Assert.Equal(120, onReader.FindByID(1).Threshold);
            Assert.Equal("Renamed", onReader.FindByID(2).Name);
            Assert.Empty(_Dialog.Messages);
        }

        [Fact]
        public void CancelsChanges()
        {
            var viewModel = DownloadUsers(User(1));
            var user = viewModel.DeviceUsers[0];
            user.Name = "Changed";
            user.Threshold = 200;
            user.TimeZone = 5;

            // The values go back to those downloaded: the helper's name, and 0 for both threshold
            // and time zone.
            viewModel.CancelSelectedUserChangesCommand.Execute(user);
            Assert.Equal("User 1", user.Name);
            Assert.Equal(0, user.Threshold);
            Assert.Equal(0, user.TimeZone);
            Assert.Equal(DeviceUserState.Unchanged, user.UserState);
        }

        [Fact]
        public void DeletesOneAndSelectedUsersClearingOverTheLimitMarksAsRoomFrees()
        {
            // The reader is full with 1, 2 and 3, so the merged users 7, 8 and 9 are all over the
            // limit.
            _Reader.UserCapacity = 3;
            var viewModel = DownloadUsers(User(1), User(2), User(3));
            var users = viewModel.DeviceUsers;
            users.Merge(new DeviceUserModelList(new[] { User(7), User(8), User(9) }, 3));
            foreach (var id in new long[] { 7, 8, 9 })
                users.FindByID(id).ExceedsLimit = true;

            _Dialog.Run(() => viewModel.DeleteSelectedUserCommand.Execute(users[0]));
            Assert.Equal(2, _Reader.UserCount);
            // Deleting user 1 frees one place, and the first user over the limit, 7, becomes New.
            Assert.Equal(DeviceUserState.New, users.FindByID(7).UserState);

            // User 8 is not on the reader, yet it is deleted from the list along with 2 and 3.
            foreach (var id in new long[] { 2, 3, 8 })
                users.FindByID(id).Selected = true;
            _Dialog.Run(() => viewModel.DeleteDeviceUsersCommand.Execute(null));
            Assert.Equal(0, _Reader.UserCount);
            Assert.Equal(new long[] { 7, 9 }, users.Select(u => u.ID).ToArray());
            // Deleting 2 and 3 frees more room, so 9 also loses its over-the-limit mark.
            Assert.Equal(DeviceUserState.New, users.FindByID(9).UserState);
            Assert.Empty(_Dialog.Messages);
        }

        [Fact]
        public void RegistersAHand()
        {
            var viewModel = DownloadUsers(User(4));
            var user = viewModel.DeviceUsers[0];
            // Start is used rather than Run because registering waits for a hand. The test waits
            // for the reader to enroll, then places one.
            _Dialog.Start(() => viewModel.RegisterHandCommand.Execute(user));
            Assert.True(SpinWait.SpinUntil(() => _Reader.Enrolling, 5000));
            _Reader.PlaceHand(new byte[] { 9, 8, 7, 6, 5, 4, 3, 2, 1 });
            _Dialog.WaitIdle();

            Assert.Equal("9-8-7-6-5-4-3-2-1", user.Template);
            Assert.Equal("9-8-7-6-5-4-3-2-1", _Data.GetUsersAsync().Result[0].Template);
        }

        [Fact]
        public void ComparesTheSelectedUsersTemplates()
        {
            // The templates differ only in their first byte: 10, 12 and 200. Three users give
            // three pairs.
            var viewModel = DownloadUsers(User(1, "10-10-10-10-10-10-10-10-10"), User(2, "12-10-10-10-10-10-10-10-10"), User(3, "200-10-10-10-10-10-10-10-10"));
            viewModel.SelectAllUsersCommand.Execute(null);
            _Dialog.Run(() => viewModel.CheckTemplateMatchCommand.Execute(null));

            var comparison = _Navigation.Comparison;
            Assert.Equal(3, comparison.Results.Count);
            // First bytes 10 and 12 give a score of 2.
            Assert.Equal(2, comparison.Results.Single(r => r.UserID1 == 1 && r.UserID2 == 2).Score);
            Assert.Equal("3 pairs compared, 1 matching.", comparison.Status);
        }

        [Fact]
        public void MergesUsersAndMarksThoseOverTheLimit()
        {
            var list = new DeviceUserModelList(new[] { User(4), User(2) }, 3);
            var kept = list.FindByID(2);
            kept.MakeBackup();
            var changed = User(2);
            changed.Name = "Merged";
            // The merged users come in unsorted: 3, 2, 1.
            list.Merge(new DeviceUserModelList(new[] { User(3), changed, User(1) }, 3));

            Assert.Equal(new long[] { 1, 2, 3, 4 }, list.Select(u => u.ID).ToArray());
            // An ID already in the list keeps its existing object. That object takes the merged
            // values and turns Modified because a backup was made.
            Assert.Same(kept, list.FindByID(2));
            Assert.Equal(DeviceUserState.Modified, kept.UserState);
            // Four users against a limit of 3.
            Assert.True(list.UserLimitExceeded);

            var over = list.FindByID(1);
            over.ExceedsLimit = true;
            over.MakeBackup();
            // A new user over the limit shows NewExceedsLimit; clearing the mark makes it New
            // again.
            Assert.Equal(DeviceUserState.NewExceedsLimit, over.UserState);
            over.ExceedsLimit = false;
            Assert.Equal(DeviceUserState.New, over.UserState);
        }
    }
}
