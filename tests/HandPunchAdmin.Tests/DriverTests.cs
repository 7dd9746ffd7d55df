using Galderex.Devices.Common.Devices;
using Galderex.Devices.Connections;
using Galderex.Devices.Devices;
using Galderex.Devices.Exceptions;
using Galderex.Devices.Logs;
using Galderex.Devices.RSI.Devices;
using Galderex.Devices.RSI.Users;
using Galderex.Devices.Users;
using RecogSys.RdrAccess;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace HandPunchAdmin.Tests
{
    /// <summary>
    /// The driver's jobs, each through RSIDevice on a simulated reader.
    /// </summary>
    public class DriverTests
    {
        /// <summary>
        /// A user counts as named only when the name is not empty. The first template byte varies
        /// so that users can be told apart in matches.
        /// </summary>
        private static RSIUser User(long id, string name = "", byte first = 1, int threshold = 0)
        {
            return new RSIUser(id, name, name != "", true, threshold, new RSIPrivilege(RSIPrivilegeTypes.Service), 2,
                new RSITemplate(new byte[] { first, 2, 3, 4, 5, 6, 7, 8, 9 }));
        }

        [Fact]
        public void ConnectsDisconnectsAndReconnects()
        {
            var device = TestReader.Connect(out var reader);
            Assert.True(device.Connected);
            Assert.Equal(AuthenticationType.Hand, device.AuthenticationTypes);

            device.Disconnect();
            Assert.False(device.Connected);
            device.Reconnect();
            Assert.True(device.Connected);
            device.Disconnect();
        }

        [Fact]
        public void ConnectingWhereNoReaderAnswersFails()
        {
            var connection = TestReader.Place(out var reader);
            connection.Port = TestReader.UnusedPort();
            var device = new RSIDevice(NLog.LogManager.CreateNullLogger());

            var error = Assert.Throws<DeviceConnectionException>(() => device.Connect(connection));
            Assert.Equal(10106, error.Code);
            // Connecting with no connection set also throws.
            Assert.Throws<DeviceConnectionException>(() => new RSIDevice(NLog.LogManager.CreateNullLogger()).Connect());
        }

        [Fact]
        public void SetsAndReadsTheClockAndItsFormats()
        {
            var device = TestReader.Connect(out var reader);
            var time = new DateTime(2031, 5, 6, 7, 8, 9);

            device.SetDateTime(time);
            // The clock runs on between setting it and reading it, so up to 2 s is allowed.
            Assert.InRange(device.GetDateTime() - time, TimeSpan.Zero, TimeSpan.FromSeconds(2));

            device.SetDateFormat(new RSIDateFormat(RSI_DATE_FORMAT.RSI_DD_MMM_YYYY));
            Assert.Equal(new RSIDateFormat(RSI_DATE_FORMAT.RSI_DD_MMM_YYYY), device.GetDateFormat());
            // The format's text is its description with an example date.
            Assert.Equal("Year 2000 Compliant (13JUL2000)", device.GetDateFormat().ToString());

            device.Set24HourFormat(true);
            Assert.True(device.Get24HourFormat());
            device.Set24HourFormat(false);
            Assert.False(device.Get24HourFormat());

            var dls = new DateTimePair(new DateTime(2031, 3, 30, 2, 0, 0), new DateTime(2031, 10, 26, 3, 0, 0));
            device.SetDaylightSaving(dls);
            Assert.Equal(dls.DateFrom, device.GetDaylightSaving().DateFrom);
            Assert.Equal(dls.DateTo, device.GetDaylightSaving().DateTo);
            // Null turns daylight saving off, and it then reads back as null.
            device.SetDaylightSaving(null);
            Assert.Null(device.GetDaylightSaving());
        }

        [Fact]
        public void ReportsTheReaderInformation()
        {
            var device = TestReader.Connect(out var reader);
            reader.SerialNumber = 4711;
            reader.AddPunch(1, 0, DateTime.Now);
            device.AddUser(User(5));

            Assert.Equal("HandPunch 4000", device.GetReaderModel());
            Assert.Equal("1.0.296", device.GetEPROMVersion());
            Assert.Equal("640K", device.GetMemorySize());
            Assert.Equal("4711", device.GetSerialNumber());
            Assert.Equal("Ethernet Card", device.GetCommunicationAdaptorType());
            Assert.Equal("HAND_READER", device.GetFamily());
            Assert.Equal(1, device.GetUserCount());
            Assert.Equal(3000, device.GetMaxUserAllowed());
            Assert.Equal(1, device.GetAttLogCount());
            Assert.Equal(5000, device.GetMaxAttLogAllowed());
            Assert.False(device.IsRebootRequired);
            // IDs have a fixed 10 digits, matching the highest ID, 9999999999, and the length
            // cannot be changed.
            Assert.Equal(10, device.GetMaxUserIdLength());
            Assert.Throws<NonExistentOptionException>(() => device.SetMaxUserIdLength(8));
        }

        [Fact]
        public void ReadsTheBaudRateAndSetsTheSerialMode()
        {
            var device = TestReader.Connect(out var reader);
            reader.Setup.networkBaudIndex = RSI_BAUD.RSI_BAUD_38400;
            Assert.Equal(BaudRates.BAUD_38400, device.GetBaudRate());

            device.SetRSConnectionType(RSConnectionType.RS485);
            Assert.Equal(RSConnectionType.RS485, device.GetRSConnectionType());
            device.SetRSConnectionType(RSConnectionType.RS232);
            Assert.Equal(RSConnectionType.RS232, device.GetRSConnectionType());
        }

        [Fact]
        public void SetsTheMatchThresholdAndRefusesOneOutOfRange()
        {
            var device = TestReader.Connect(out var reader);
            device.SetMatchThreshold(30);
            Assert.Equal(30, device.GetMatchThreshold());
            device.SetMatchThreshold(250);
            Assert.Equal(250, device.GetMatchThreshold());
            // The range is 30 to 250 inclusive. A refused value leaves the previous one in place.
            Assert.Throws<InvalidParameterException>(() => device.SetMatchThreshold(251));
            Assert.Equal(250, device.GetMatchThreshold());
        }

        [Fact]
        public void CalibratesAndReadsExposureOnlyFromANewerEprom()
        {
            var device = TestReader.Connect(out var reader);
            reader.Calibration = new RSI_CALIBRATION_DATA { row = 1, col = -1, exposure = 140 };
            var calibration = device.Calibrate();
            Assert.Equal("Row = 1, Column = -1, Exposure = 140", calibration.ToString());
            // This calibration data is not acceptable; the admin program warns about exposure 140.
            Assert.False(calibration.isAcceptable());

            // The version is changed before Reconnect, so the device sees it when connecting.
            reader.EPROMVersion = "1.0.250";
            device.Reconnect();
            calibration = device.GetCalibrationData();
            // With this EPROM the exposure is not read, and the calibration still counts as
            // acceptable.
            Assert.True(calibration.ExposureValueFailed);
            Assert.True(calibration.isAcceptable());
        }

        [Theory]
        [InlineData(RSI_MODEL.HP4000, 60)]
        [InlineData(RSI_MODEL.RSI_MODEL_HANDPUNCH_3000, 300)]
        public void ManagesUsersOverSeveralBanks(RSI_MODEL model, int count)
        {
            // These counts are meant to span several banks. Names are stored only on the HP4000.
            var device = TestReader.Connect(out var reader, model);
            bool named = model == RSI_MODEL.HP4000;
            int added = 0;
            device.AddedDeviceUser += (s, e) => added++;
            for (int i = 1; i <= count; i++)
                device.AddUser(User(i * 1000003L, named ? "User " + i : "", (byte)i, 50));
            Assert.Equal(count, added);
            // Adding an ID that already exists fails.
            Assert.Throws<DeviceConnectionException>(() => device.AddUser(User(1000003)));
            // With the capacity equal to the count, the next add gets the reader's data error.
            reader.UserCapacity = (ushort)count;
            Assert.Equal("Data Error #: 4", Assert.Throws<DeviceConnectionException>(() => device.AddUser(User(1))).Message);

            var all = device.GetAllRSIUsers();
            Assert.Equal(count, all.Count);
            // The highest ID, added last, reads back last and equal to what was written.
            Assert.Equal(User(count * 1000003L, named ? "User " + count : "", (byte)count, 50), all.Last());
            Assert.False(device.ErrorOccured);

            // 2000006 is 2 * 1000003, the second user added.
            var user = device.GetUser(2000006);
            user.Threshold = 120;
            user.Name = named ? "Renamed" : "";
            device.UpdateUser(user);
            Assert.Equal(user, device.GetUser(2000006));

            device.DeleteUser(user);
            Assert.Equal(count - 1, device.GetUserCount());
            // A second delete of the same user throws a user error, and updating the deleted user
            // throws a connection error.
            Assert.Throws<DeviceUserException>(() => device.DeleteUser(2000006));
            Assert.Throws<DeviceConnectionException>(() => device.UpdateUser(user));
        }

        [Fact]
        public async Task RegistersAPlacedHandAndAbortsWhenCancelled()
        {
            var device = TestReader.Connect(out var reader);
            var user = User(77, "Hand");
            device.AddUser(user);
            var hand = new byte[] { 9, 8, 7, 6, 5, 4, 3, 2, 1 };

            // Registration blocks until a hand is placed, so it runs on another task.
            var registering = Task.Run(() => device.RegisterHandTemplate(user, CancellationToken.None));
            SpinWait.SpinUntil(() => reader.Enrolling, 5000);
            reader.PlaceHand(hand);
            await registering;
            Assert.Equal("9-8-7-6-5-4-3-2-1", user.Template.ToString());
            Assert.Equal(user.Template, device.GetUser(77).Template);
            Assert.Equal("Hand", device.GetUser(77).Name);

            var cancel = new CancellationTokenSource();
            registering = Task.Run(() => device.RegisterHandTemplate(user, cancel.Token));
            SpinWait.SpinUntil(() => reader.Enrolling, 5000);
            cancel.Cancel();
            // Cancelling aborts with a connection error and takes the reader out of enrolling.
            await Assert.ThrowsAsync<DeviceConnectionException>(() => registering);
            Assert.False(reader.Enrolling);
        }

        [Fact]
        public void MatchesTemplatesOfTwoUsers()
        {
            var device = TestReader.Connect(out var reader);
            device.AddUser(User(1, "A", 10));
            device.AddUser(User(2, "B", 60, 30));
            device.AddUser(User(3, "C", 200, 30));

            // First template bytes 10 and 60 give 50; bytes 10 and 200 give 0.
            Assert.Equal(50, device.UserTemplateMatch(1, 2));
            Assert.Equal(0, device.UserTemplateMatch(1, 3));
        }

        [Fact]
        public void ReadsBackTheRawDataDump()
        {
            var device = TestReader.Connect(out var reader);
            for (int i = 1; i <= 55; i++)
                device.AddUser(User(i, "N" + i, (byte)i));
            string file = Path.GetTempFileName();
            File.WriteAllText(file, device.GetDeviceDataBank());

            var users = device.DebugGetAllUsersFromLogFile(file);
            Assert.Equal(device.GetAllUsers(), users);
        }

        [Fact]
        public void ReadsAttendanceLogsAndDeletesThem()
        {
            var device = TestReader.Connect(out var reader);
            var time = new DateTime(2030, 1, 2, 8, 0, 0);
            reader.AddPunch(12, 0, time);
            reader.AddPunch(13, 1, time.AddHours(9));
            // 4000000000 does not fit in an int, so user IDs are long. Type 7 has no mapping and
            // comes back UNDEFINED.
            reader.AddPunch(4000000000, 7, time);

            var logs = device.GetAllAttendanceLogs();
            Assert.Equal(new long[] { 12, 13, 4000000000 }, logs.Select(l => l.UserID));
            Assert.Equal(new[] { RegistrationTypes.IN, RegistrationTypes.OUT, RegistrationTypes.UNDEFINED }, logs.Select(l => l.RegistrationType).ToArray());
            Assert.Equal(time.AddHours(9), logs[1].RegistrationTime);
            Assert.Equal(VerificationTypes.HAND, logs[0].VerificationType);

            reader.AddPunch(15, 3, time);
            var enumerator = device.GetAttendanceLogEnumerator();
            Assert.True(enumerator.isLogExist());
            Assert.Equal(RegistrationTypes.BREAK_IN, enumerator.getNextLog().RegistrationType);
            Assert.False(enumerator.isLogExist());
            // Reading past the last log throws.
            Assert.Throws<Exception>(() => enumerator.getNextLog());

            reader.AddPunch(16, 0, time);
            reader.AddUnreadablePunch();
            // A single unreadable punch fails the whole read. The enumerator still returns the
            // logs before it and then throws.
            Assert.Throws<DeviceConnectionException>(() => device.GetAllAttendanceLogs());
            reader.AddPunch(16, 0, time);
            reader.AddUnreadablePunch();
            enumerator = device.GetAttendanceLogEnumerator();
            Assert.Equal(16, enumerator.getNextLog().UserID);
            Assert.Throws<DeviceConnectionException>(() => enumerator.getNextLog());

            reader.AddPunch(16, 0, time);
            device.DeleteAllAttendanceLogs();
            Assert.Equal(0, reader.PunchCount);
        }

        [Fact]
        public void ShowsAndClearsTheDisplayMessage()
        {
            var device = TestReader.Connect(out var reader);
            device.ShowDisplayMessage("Hello", true);
            Assert.Equal("Hello", reader.DisplayMessage);
            Assert.True(reader.Idle);

            device.ClearDisplayMessage();
            // Clearing the message puts back the ready text and ends the idle state.
            Assert.Equal("-    READY     -", reader.DisplayMessage);
            Assert.False(reader.Idle);
        }
    }
}
