// Stand-in for the hand reader vendor's SDK (RecogSys.RdrAccess), which no registry serves: the
// links and the reader commands that the driver calls, answered by a SimulatedReader. No socket or
// port is opened. Calls answer 1 for success and 0 for failure; GetError tells why.
using System;
using System.Linq;

namespace RecogSys.RdrAccess
{
    public abstract class CRsiCom
    {
        internal SimulatedReader Reader;

        public int SetRxTimeout(uint milliseconds) { return 1; }
    }

    public class CRsiComWinsock : CRsiCom, IDisposable
    {
        private string _Host;
        private ushort _Port;

        public void SetHost(string host) { _Host = host; }
        public void SetPortA(ushort port) { _Port = port; }

        /// <summary>
        /// Links to the reader at the host and port, 0 when none answers there.
        /// </summary>
        public int Connect()
        {
            Reader = SimulatedReader.Find(_Host + ":" + _Port);
            return Reader == null ? 0 : 1;
        }

        public void Disconnect() { Reader = null; }
        public void ResetSocket() { Reader = null; }
        public void Dispose() { Reader = null; }
    }

    public class CRsiComSerial : CRsiCom
    {
        public CRsiComSerial(string portName)
        {
            Reader = SimulatedReader.Find(portName);
        }

        public int IsConnected() { return Reader == null ? 0 : 1; }
        public void Close() { Reader = null; }
    }

    public class CRsiNetwork : IDisposable
    {
        private CRsiCom _Com;

        public void SetCom(CRsiCom com) { _Com = com; }
        public CRsiCom GetCom() { return _Com; }
        public void SetNetworkName(string name) { }
        public int IsConnected() { return _Com != null && _Com.Reader != null ? 1 : 0; }
        public void Attach(CRsiHandReader reader) { reader.Network = this; }
        public void Detach(CRsiHandReader reader) { reader.Network = null; }
        public void Dispose() { _Com = null; }
    }

    public class CRsiDataBank
    {
        internal byte[] Data = new byte[4096];

        public byte[] Get() { return (byte[])Data.Clone(); }
    }

    public class CRsiHandReader : IDisposable
    {
        internal CRsiNetwork Network;
        private byte _Address;
        private RSI_READER_INFO _Info = new RSI_READER_INFO();
        private RSI_FAMILY _Family;
        private RSI_ERROR _Error;
        private int _DataError;

        public void SetAddress(byte address) { _Address = address; }
        public void SetName(string name) { }
        public void SetEnabled(bool enabled) { }
        public void SetInfo(RSI_READER_INFO info) { _Info = info; }
        public RSI_READER_INFO GetInfo() { return _Info; }
        public void SetFamily(RSI_FAMILY family) { _Family = family; }
        public RSI_FAMILY GetFamily() { return _Family; }
        public RSI_ERROR GetError() { return _Error; }
        public int GetDataError() { return _DataError; }
        public void Dispose() { Network = null; }

        /// <summary>
        /// The reader on the attached link when it has this reader's address.
        /// </summary>
        private SimulatedReader Reader
        {
            get
            {
                var com = Network == null ? null : Network.GetCom();
                var reader = com == null ? null : com.Reader;
                return reader != null && reader.Address == _Address ? reader : null;
            }
        }

        public int IsConnected() { return Reader == null ? 0 : 1; }

        /// <summary>
        /// Runs a command on the reader; a command that returns false failed on invalid data,
        /// numbered by dataError.
        /// </summary>
        private int Run(Func<SimulatedReader, bool> command, int dataError = 1)
        {
            var reader = Reader;
            _Error = RSI_ERROR.NO_ERROR;
            if (reader == null)
                _Error = RSI_ERROR.NO_RESPONSE;
            else
                lock (reader)
                    if (!command(reader))
                    {
                        _Error = RSI_ERROR.INVALID_DATA;
                        _DataError = dataError;
                    }
            return _Error == RSI_ERROR.NO_ERROR ? 1 : 0;
        }

        private static void CopyFields(object from, object to)
        {
            foreach (var field in from.GetType().GetFields())
                field.SetValue(to, field.GetValue(from));
        }

        private static void FillTime(RSI_TIME_DATE date, DateTime time, int year)
        {
            date.year = (byte)year;
            date.month = (byte)time.Month;
            date.day = (byte)time.Day;
            date.hour = (byte)time.Hour;
            date.minute = (byte)time.Minute;
            date.second = (byte)time.Second;
        }

        public int CmdGetStatus() { return Run(r => true); }

        public int CmdGetStatus(RSI_STATUS status)
        {
            return Run(r =>
            {
                status.dlog_rdy = r.Punches.Count;
                status.cmd_bsy = r.Enrolling ? 1 : 0;
                status.failed_cmd = 0;
                return true;
            });
        }

        public int CmdGetReaderInfo(RSI_READER_INFO info)
        {
            return Run(r =>
            {
                info.model = r.Model;
                info.pConfig.Set(r.EPROMVersion);
                info.memory = r.Memory;
                info.sn = r.SerialNumber;
                info.adaptorType = r.AdaptorType;
                info.usersEnrolled = (ushort)r.Users.Count;
                info.userCap = r.UserCapacity;
                info.dlogsPresent = (ushort)r.Punches.Count;
                info.dlogCap = r.DatalogCapacity;
                return true;
            });
        }

        public int CmdGetTime(RSI_TIME_DATE date)
        {
            return Run(r =>
            {
                DateTime now = r.Clock;
                FillTime(date, now, now.Year - 2000);
                return true;
            });
        }

        public int CmdPutTime(RSI_TIME_DATE date)
        {
            return Run(r =>
            {
                r.Clock = new DateTime(2000 + date.year, date.month, date.day, date.hour, date.minute, date.second);
                return true;
            }, 2);
        }

        public int CmdGetSetup(RSI_SETUP_DATA setup) { return Run(r => { CopyFields(r.Setup, setup); return true; }); }
        public int CmdPutSetup(RSI_SETUP_DATA setup) { return Run(r => { CopyFields(setup, r.Setup); return true; }); }
        public int CmdGetExtSetup(RSI_EXT_SETUP_DATA setup) { return Run(r => { CopyFields(r.ExtSetup, setup); return true; }); }
        public int CmdPutExtSetup(RSI_EXT_SETUP_DATA setup) { return Run(r => { CopyFields(setup, r.ExtSetup); return true; }); }

        private static bool FillUser(SimulatedReader reader, string id, RSI_USER_RECORD record)
        {
            long key;
            SimulatedReader.User user;
            if (!long.TryParse(id, out key) || !reader.Users.TryGetValue(key, out user))
                return false;
            record.pID.SetID(id);
            record.authorityLevel = (RSI_AUTHORITY_LEVEL)user.Authority;
            record.rejectThreshold = user.Threshold;
            record.timeZone = user.TimeZone;
            record.pTemplateVector.Set(user.Template);
            var extended = record as RSI_EXT_USER_RECORD;
            if (extended != null)
                extended.pXUD.pName.Set(user.Name);
            return true;
        }

        /// <summary>
        /// Writes a user, new or not; a record without a name keeps the name the reader holds.
        /// </summary>
        private static bool StoreUser(SimulatedReader reader, RSI_USER_RECORD record)
        {
            long key = long.Parse(record.pID.GetID());
            SimulatedReader.User old;
            bool exists = reader.Users.TryGetValue(key, out old);
            if (!exists && reader.Users.Count >= reader.UserCapacity)
                return false;
            var extended = record as RSI_EXT_USER_RECORD;
            reader.Users[key] = new SimulatedReader.User
            {
                Template = record.pTemplateVector.Get(),
                Authority = record.authorityLevel,
                Threshold = record.rejectThreshold,
                TimeZone = record.timeZone,
                Name = extended != null ? extended.pXUD.pName.Get() : exists ? old.Name : ""
            };
            return true;
        }

        public int CmdGetUser(RSI_ID id, RSI_USER_RECORD record) { return Run(r => FillUser(r, id.GetID(), record), 3); }
        public int CmdGetExtUser(string id, RSI_EXT_USER_RECORD record) { return Run(r => r.IsExtended && FillUser(r, id, record), 3); }
        public int CmdPutUserRecord(RSI_USER_RECORD record) { return Run(r => StoreUser(r, record), 4); }
        public int CmdPutExtUser(RSI_EXT_USER_RECORD record) { return Run(r => r.IsExtended && StoreUser(r, record), 4); }

        public int CmdRemoveUser(string id)
        {
            long key;
            return Run(r => long.TryParse(id, out key) && r.Users.Remove(key), 3);
        }

        public int CmdGetDataBank(ushort bank, CRsiDataBank data)
        {
            return Run(r => { data.Data = r.DataBank(bank); return true; });
        }

        public int CmdEnrollUser(RSI_PROMPT prompt, RSI_STATUS status)
        {
            return Run(r =>
            {
                r.LastTemplate = null;
                r.Enrolling = true;
                status.cmd_bsy = 1;
                status.failed_cmd = 0;
                status.dlog_rdy = r.Punches.Count;
                return true;
            });
        }

        public int CmdAbort(RSI_STATUS status)
        {
            return Run(r => { r.Enrolling = false; status.cmd_bsy = 0; return true; });
        }

        public int CmdGetTemplate(RSI_LAST_TEMPLATE template)
        {
            return Run(r =>
            {
                if (r.LastTemplate == null) return false;
                template.pTemplateVector.Set(r.LastTemplate);
                return true;
            }, 5);
        }

        public int CmdBeep(int count, int length) { return Run(r => true); }
        public int CmdCalibrate() { return Run(r => true); }

        public int CmdGetCalibrationData(RSI_CALIBRATION_DATA data)
        {
            return Run(r => { data.row = r.Calibration.row; data.col = r.Calibration.col; return true; });
        }

        public int CmdGetCalibration2Data(RSI_CALIBRATION_DATA data)
        {
            return Run(r => { CopyFields(r.Calibration, data); return true; });
        }

        private static void FillDatalog(SimulatedReader.Punch punch, RSI_DATALOG log)
        {
            log.format = RSI_DATALOG_FORMAT.RSI_DATALOG_TEMPLATE_COMPRESSED;
            log.pOperand.SetID(punch.ID.ToString());
            log.taCode = punch.TaCode;
            FillTime(log.pTimestamp, punch.Time, punch.Time.Year % 100);
        }

        /// <summary>
        /// Gives the oldest punch and removes it from the reader.
        /// </summary>
        public int CmdGetDatalog(RSI_DATALOG log)
        {
            return Run(r =>
            {
                if (r.Punches.Count == 0) return false;
                r.LastPunch = r.Punches.Dequeue();
                if (r.LastPunch.Unreadable) return false;
                FillDatalog(r.LastPunch, log);
                return true;
            }, 6);
        }

        /// <summary>
        /// Gives the punch read last again.
        /// </summary>
        public int CmdGetPreviousDatalog(RSI_DATALOG log)
        {
            return Run(r =>
            {
                if (r.LastPunch == null || r.LastPunch.Unreadable) return false;
                FillDatalog(r.LastPunch, log);
                return true;
            }, 6);
        }

        public int CmdEnterIdleMode() { return Run(r => r.Idle = true); }
        public int CmdExitIdleMode() { return Run(r => { r.Idle = false; return true; }); }

        public int CmdPutDisplayMessage(RSI_DISPLAY_MESSAGE message)
        {
            return Run(r => { r.DisplayMessage = message.pMsg.Get(); return true; });
        }
    }
}
