/*
 * Drives one hand reader over a serial port or a TCP link through the RdrAccess network, com and
 * hand-reader objects, and exposes it through the IDevice interface. Connect and Reconnect build
 * the link, attach a reader object at the configured device address, check its status and cache
 * its reader info. Most later methods call that reader object directly, and the counts and model
 * facts they report come from the cached info. Settings are changed by reading a whole setup
 * block, changing one field and writing the block back. Users are fetched one at a time, or in
 * bulk by decoding fixed-size records from data banks; isHP4000 picks the extended 77-byte record
 * layout over the 16-byte one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RecogSys.RdrAccess;
using Galderex.Devices.Logs;
using Galderex.Devices.Users;
using Galderex.Devices.Exceptions;
using Galderex.Devices.Connections;
using Galderex.Devices.Devices;
using Galderex.Common.BusinessObjects;
using Galderex.Devices.RSI.Extensions;
using Galderex.Common.Extensions;
using Galderex.Common;
using Galderex.Devices.Extensions;
using System.IO;
using System.Threading;
using Galderex.Devices.RSI.Users;
using Galderex.Devices.RSI.Logs;
using Galderex.Devices.Common.Devices;
using NLog;
using Galderex.Devices.Protector;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.IO.Ports;
namespace Galderex.Devices.RSI.Devices
{
    /// <summary>
    /// Holds at most one open reader link at a time. A second Reconnect first tears down the link
    /// left by the previous one.
    /// </summary>
    public class RSIDevice : BusinessObject, Galderex.Devices.Devices.IDevice
    {
        /// <summary>
        /// Link settings: port or host, timeout and device number. checkConnection tests only that
        /// this is assigned.
        /// </summary>
        private IConnection _Connection = null;
        /// <summary>
        /// Set by Reconnect only after the link and attach succeed, and set back to null by
        /// Disconnect. Most methods call it without a null check, so they need a successful Connect
        /// first.
        /// </summary>
        private CRsiHandReader _DeviceRSI = null;
        /// <summary>
        /// Non-null whenever a com channel has been handed to it. Reconnect uses this as the sign
        /// that an old link still has to be disposed.
        /// </summary>
        private CRsiNetwork _Network = null;
        /// <summary>
        /// True for HP3000XL, HP4000, HP2000XL and HP1000XL. It picks the extended user record and
        /// commands. GetDeviceInfo sets it, and so do the bulk user reads.
        /// </summary>
        public bool isHP4000 { get; private set; }
        private readonly ILogger _Logger;
        /// <summary>
        /// Reader commands report success as the int 1 and failure as 0, so results are compared
        /// against these two values and not treated as bool.
        /// </summary>
        private const int TRUE = 1;
        private const int FALSE = 0;
        /// <summary>
        /// Bytes per user record in a data bank: 16 in the standard layout and 77 in the extended
        /// one. ReadSingleDataBank divides 4096 by these to get the number of records in a bank.
        /// </summary>
        private const int USER_MEMORY_SIZE = 16;
        private const int USER_MEMORY_SIZE4000 = 77;
        /// <summary>
        /// One record byte holds two values. The top five bits, times 10, give the reject
        /// threshold, and the low three bits give the authority level.
        /// </summary>
        private const byte THRESHOLD_MAPPING = 0xF8;
        private const byte AUTHORIZATION_MAPPING = 0x07;
        /// <summary>
        /// Byte offsets and lengths of the fields inside one user record, counted from the start of
        /// that record.
        /// </summary>
        private const int ID_POSITION = 0;
        private const int ID_LENGTH = 5;
        private const int TEMPLATE_POSITION = 5;
        private const int TEMPLATE_LENGTH = 9;
        private const int AUTHORITY_POSITION = 14;
        private const int AUTHORITY_LENGTH = 1;
        private const int TIMEZONE_POSITION = 15;
        private const int TIMEZONE_LENGTH = 1;
        private const int NAME_POSITION = 30;
        private const int NAME_LENGTH = 16;

        /// <summary>
        /// F_SERIES for the five F-series models and E_SERIES for every other model. GetDeviceInfo
        /// sets it.
        /// </summary>
        public HPSeries Series { get; private set; }
        public event EventHandler<EventArgs> AddedDeviceUser = null;
        public RSIDevice(ILogger logger)
        {
            // No instance can be built unless MXSourceProtector.Activated is true.
            if(MXSourceProtector.Activated == false)
                throw new Exception("Internal Error.  Unable to create object");

            _Logger = logger;
        }
        public AuthenticationType AuthenticationTypes { get; set; }

        /// <summary>
        /// No setting of this reader needs a restart.
        /// </summary>
        public bool IsRebootRequired { get { return false; } }

        public CRsiNetwork Network { get { return _Network; } }

        #region interface IDevice
        #region Connection
        
        public IConnection DeviceConnection
        {
            get { return _Connection; }
            set { _Connection = value; }
        }
        public ConnectionType TypeOfConnection { get { return _Connection.TypeOfConnection; } }
        /// <summary>
        /// Returns false when no connection object is assigned, and also when any exception is
        /// thrown, for example when no reader object exists yet. Otherwise the result is whether a
        /// status command succeeds.
        /// </summary>
        public bool Connected
        {
            get
            {
                if (_Connection == null)
                    return false;

                try
                {
                    // The status probe runs with a short 3-second receive timeout so an absent
                    // reader answers quickly. Afterwards the timeout is set to 30 seconds, not to
                    // the value from ConnectionTimeout.
                    _Network.GetCom().SetRxTimeout(3000);
                    bool isReady = (TRUE == _DeviceRSI.CmdGetStatus());
                    _Network.GetCom().SetRxTimeout(30000);
                    return isReady;
                }
                catch
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Needs the reader object that a successful Connect creates.
        /// </summary>
        public void Enable()
        {
            _DeviceRSI.SetEnabled(true);
        }
        public void Disable()
        {
            _DeviceRSI.SetEnabled(false);
        }



        /// <summary>
        /// Replaces the stored connection settings and then rebuilds the link from them.
        /// </summary>
        public void Connect(IConnection connection)
        {
            _Connection = connection;
            Reconnect();
        }
        public void Connect()
        {
            if (_Connection == null)
                throw new DeviceConnectionException(10102, "Connection object is not assigned.");

            Reconnect();
        }

        private bool IsLocalIPValid(string ip)
        {
            return Regex.IsMatch(ip, @"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");
        }

        /// <summary>
        /// Builds a serial or winsock com channel and gives it to a new network object. It then
        /// attaches a reader at DeviceNumber, checks the reader's status and loads its info. Every
        /// failure path calls Disconnect before throwing, so a failed call leaves no network or
        /// reader behind.
        /// </summary>
        public void Reconnect()
        {
            // A network left over from an earlier connect would otherwise keep its port or socket
            // open.
            if (_Network != null)
            {
                _Logger.Debug("Serial or network were not disposed.");
                Disconnect();
            }


            CRsiNetwork myNetwork = new CRsiNetwork();
            CRsiHandReader myHandReader = new CRsiHandReader();


            if (_Connection.TypeOfConnection == ConnectionType.SERIAL)
            {
                // Records how far the serial setup got. Both catch blocks log it so a failure can
                // be placed. It is set just before each step, so a throw at a given step reports
                // that step's number.
                int step = 1;
                try
                {
                    SerialConnection serialConnectionInfo = _Connection as SerialConnection;
                    step = 2; 
                    // The port number becomes a Windows port name. For example, SerialPort 3 gives
                    // "COM3".
                    string comPort = "COM" + serialConnectionInfo.SerialPort.ToString();
                    if (!IsSerialPortFound(comPort))
                        throw new DeviceConnectionException(101446, string.Format("{0} port was not found.", comPort));

                    step = 3;
                    CRsiComSerial myCom = new CRsiComSerial(comPort);

                    step = 4;
                    // ConnectionTimeout is in seconds and the com object takes milliseconds. For
                    // example, 5 becomes 5000.
                    if(FALSE == myCom.SetRxTimeout((uint)(_Connection.ConnectionTimeout * 1000)))
                        throw new DeviceConnectionException(101445, "Unable set RxTimeout");
                    step = 5;
                    myNetwork.SetCom(myCom);
                    _Network = myNetwork;
                    step = 6;
                    myNetwork.SetNetworkName("Serial");
                    step = 7;
                    // The com channel is checked first, then the network on top of it. Each check
                    // has its own error code, 10103 and 10104, so the failing layer can be told
                    // apart.
                    if (FALSE == myCom.IsConnected())
                    {
                        step = 8;
                        Disconnect();
                        step = 9;
                        throw new DeviceConnectionException(10103, "Unable to connect to device");
                    }
                    step = 10;
                    if (FALSE == myNetwork.IsConnected())
                    {
                        step = 11;
                        Disconnect();
                        step = 12;
                        throw new DeviceConnectionException(10104, "Unable to connect to device");
                    }

                }
                catch (DeviceConnectionException dce)
                {
                    _Logger.Error(dce, string.Format("Step: {0}",step));

                    // Step 2 fails only when the port name is not among the system's ports, so the
                    // names that are present are logged next to the error.
                    if (step == 2)
                    {
                        _Logger.Info("Available serial ports: " + string.Join(", ", SerialPort.GetPortNames()));
                    }
                    throw;
                }
                catch (Exception ex)
                {
                    _Logger.Error( ex, string.Format("Step: {0}",step));
                    
                    // just check that hardware serial port could be opened
                    if (step == 3)
                    {
                        try
                        {
                            // The port is opened and closed only so that a failure to open it gets
                            // logged. The original exception is still wrapped and thrown below.
                            using (var pPort = new System.IO.Ports.SerialPort("COM" + ((SerialConnection)_Connection).SerialPort.ToString()))
                            {
                                pPort.Open();
                                pPort.Close();
                            }
                        }
                        catch (Exception portException)
                        {
                            _Logger.Error(portException.Message);
                        }
                    }



                    // Exceptions that are not DeviceConnectionException are rethrown as a plain
                    // Exception. Its message holds the step number followed by the original
                    // message.
                    throw new Exception(string.Format("Unknown erro in Connection. Step: {0}.\n\r", step) + ex.Message);


                }

            }

            else if (_Connection.TypeOfConnection == ConnectionType.NETWORK)
            {
                NetworkConnection networkConnectionInfo = _Connection as NetworkConnection;
                
                string IP = networkConnectionInfo.Host;
                // For a host name, the first address DNS returns is used. That may be an IPv6
                // address if one is listed first.
                if (!IsLocalIPValid(IP))      // otherwise we already have IP
                {
                    IPHostEntry thisHost = Dns.GetHostEntry(IP);
                    IPAddress[] addr = thisHost.AddressList;
                    IP = addr[0].ToString();
                }


                CRsiComWinsock myCom = new CRsiComWinsock();
                myCom.SetPortA((ushort)networkConnectionInfo.Port);
                myCom.SetHost(IP);
                if (FALSE == myCom.SetRxTimeout((uint)(_Connection.ConnectionTimeout * 1000)))
                    throw new DeviceConnectionException(10144, "Unable set RxTimeout");

                myNetwork.SetCom(myCom);
                _Network = myNetwork;
                
                // A failed first connect gets one retry after the socket is closed and reset. The
                // retry's result is not read here; the network IsConnected check below decides.
                if (myCom.Connect() == FALSE)
                {
                    myCom.Disconnect();
                    myCom.ResetSocket();
                    myCom.Connect();
                }
            
                if (FALSE == myNetwork.IsConnected())
                {
                    Disconnect();
                    throw new DeviceConnectionException(10106, "Unable to connect to the device.");
                }
            }
            // The network is kept as soon as it holds the COM, so Disconnect can close a link that
            // fails. The reader is attached and assigned only after a successful link, so
            // Disconnect can detach and dispose it if the status check below fails.
            myNetwork.Attach(myHandReader);
            // The cast keeps only the low 8 bits, so DeviceNumber 257 would address reader 1.
            myHandReader.SetAddress((byte)_Connection.DeviceNumber);
            myHandReader.SetName("none");
            _DeviceRSI = myHandReader;




            if (FALSE == myHandReader.IsConnected())
            {
                Disconnect();
                throw new DeviceConnectionException(10107, "Device not connected");
            }
            
            // A reader that is attached but does not answer a status command counts as a failed
            // connect. The reader's error code goes into the message, and for INVALID_DATA the
            // data error number is added.
            RSI_STATUS status = new RSI_STATUS();
            if (myHandReader.CmdGetStatus(status) == FALSE)
            {
                RSI_ERROR ecode = myHandReader.GetError();
                
                string lastError = ecode.ToString();
                if (RSI_ERROR.NO_ERROR != ecode)
                {
                    if (RSI_ERROR.INVALID_DATA == ecode)
                        lastError += "; Data Error #" + myHandReader.GetDataError();
                }


                Disconnect();
                throw new DeviceConnectionException(10108, "Unable get reader status. Internal Reader Error: " + lastError);
            }

            // Must run after _DeviceRSI is set. It caches the reader info and sets isHP4000 and
            // Series, which the user and settings methods depend on.
            GetDeviceInfo();

            AuthenticationTypes = AuthenticationType.Hand;
        }

        /// <summary>
        /// Exact, case-sensitive match against the names the system lists. For example, "com3"
        /// would not match "COM3".
        /// </summary>
        private bool IsSerialPortFound(string portName)
        {

            string[] ports = SerialPort.GetPortNames();

            return ports.Any(x => x == portName);
        }


        /// <summary>
        /// Fetches reader info, derives the model flags from it and stores the info in the reader
        /// object. GetUserCount, GetMaxUserAllowed and the other info getters read that stored
        /// copy, so their values are as fresh as the last call here. Connect, AddUser and
        /// DeleteUser each call it again.
        /// </summary>
        private void GetDeviceInfo()
        {
            int rc = 1;
            RSI_READER_INFO info = new RSI_READER_INFO();

            rc = _DeviceRSI.CmdGetReaderInfo(info);
            if (rc == FALSE)
                throw new DeviceConnectionException(10109, "Connection Error:  Unable to get Reader Info");

            isHP4000 = (info.model == RSI_MODEL.HP3000XL ||
                            info.model == RSI_MODEL.HP4000 ||
                            info.model == RSI_MODEL.HP2000XL ||
                            info.model == RSI_MODEL.HP1000XL);


            if(info.model == RSI_MODEL.F_SERIES_SIZE_1 ||
                info.model == RSI_MODEL.F_SERIES_SIZE_2 ||
                info.model == RSI_MODEL.F_SERIES_SIZE_3 ||
                info.model == RSI_MODEL.F_SERIES_FAP10 ||
                info.model == RSI_MODEL.F_SERIES_FAP45)
                Series = HPSeries.F_SERIES;
            else
                Series = HPSeries.E_SERIES;


            // Caches the info inside the reader object. Later GetInfo calls return this copy and
            // do not query the reader.
            _DeviceRSI.SetInfo(info);
        }

        

        /// <summary>
        /// Closes the com channel according to the connection type, then empties and disposes the
        /// network and disposes the reader. Any of these may already be null. _Connection must be
        /// assigned whenever _Network is not null, because its type is read here.
        /// </summary>
        public void Disconnect()
        {
            if (_Network != null && _Connection.TypeOfConnection == ConnectionType.SERIAL)
            {
                CRsiComSerial pCom = (CRsiComSerial)(_Network.GetCom());
                pCom.Close();
            }
            else if (_Network != null && _Connection.TypeOfConnection == ConnectionType.NETWORK)
            {
                CRsiComWinsock pCom = (CRsiComWinsock)(_Network.GetCom());
                if(pCom != null)
                {
                    pCom.Disconnect();
                    pCom.Dispose();
                    pCom = null;
                }
            }


            if (_Network != null)
            {
                // The com channel is removed and the reader is detached before the network is
                // disposed, so that the network's disposal does not act on objects this method
                // closes or disposes separately.
                _Network.SetCom(null);

                if (_DeviceRSI != null)
                    _Network.Detach(_DeviceRSI);

                _Network.Dispose();
                _Network = null;
            }


            if (_DeviceRSI != null)
            {
                _DeviceRSI.Dispose();
                _DeviceRSI = null;

            }

        }

        #endregion
    #region System Settings
        /// <summary>
        /// A status command is sent before the time is read. If the reader does not answer it, the
        /// call fails with a distinct error code, 10110.
        /// </summary>
        public DateTime GetDateTime()
        {
            checkConnection();
            RSI_TIME_DATE date = new RSI_TIME_DATE();
            if (_DeviceRSI.CmdGetStatus() == FALSE)
            {
                throw new DeviceConnectionException(10110, "Device connection error:  Unable get reader status.");
            }
            if (_DeviceRSI.CmdGetTime(date) == FALSE)
                throw new DeviceConnectionException(10111, "Device connection error:  Unable retrieve the date and time value.");

            return date.AsDateTime();
        }
        /// <summary>
        /// The DateTime is converted to the reader's time structure by the AsRSIDateTime extension
        /// and written in a single command.
        /// </summary>
        public void SetDateTime(DateTime date)
        {
            checkConnection();
            RSI_TIME_DATE dField = date.AsRSIDateTime();

            if (_DeviceRSI.CmdPutTime(dField) == FALSE)
            {
                throw new DeviceConnectionException(10112, "Unable to upload new time to the clock");
            }

        }
        public IDateFormat GetDateFormat()
        {
            checkConnection();
            RSI_EXT_SETUP_DATA settings = new RSI_EXT_SETUP_DATA();
            if (_DeviceRSI.CmdGetExtSetup(settings) == FALSE)
                throw new DeviceConnectionException(10113, "Unable to get date format value.");

            return new RSIDateFormat(settings.dateFmt);
        }
        /// <summary>
        /// The check compares exact types, so a class derived from RSIDateFormat is also rejected.
        /// </summary>
        public void SetDateFormat(IDateFormat format)
        {
            checkConnection();

            if (format.GetType() != typeof(RSIDateFormat))
                throw new Exception("format must be RSIDateFormat type");


            RSI_EXT_SETUP_DATA settings = new RSI_EXT_SETUP_DATA();
            RSI_DATE_FORMAT dateFormat = ((RSIDateFormat)format).RSIValue;


            // The current extended setup is read first so that writing it back changes only
            // dateFmt and keeps every other field.
            if (_DeviceRSI.CmdGetExtSetup(settings) == FALSE)
                throw new DeviceConnectionException(10114, "Unable to get reader settings");

            settings.dateFmt = dateFormat;
            if (_DeviceRSI.CmdPutExtSetup(settings) == FALSE)
                throw new DeviceConnectionException(10115, "Unable to set date format value.");
        }
        /// <summary>
        /// The reader stores a 12-hour flag. A value of 0 means the 24-hour display, so that is
        /// reported as true.
        /// </summary>
        public bool Get24HourFormat()
        {
            checkConnection();
            RSI_SETUP_DATA settings = new RSI_SETUP_DATA();

            if (_DeviceRSI.CmdGetSetup(settings) == FALSE)
                throw new DeviceConnectionException(10116, "Unable to get reader settings");

            return settings.display12Hour == 0;
        }
        public void Set24HourFormat(bool value)
        {
            checkConnection();
            RSI_SETUP_DATA settings = new RSI_SETUP_DATA();
            if (_DeviceRSI.CmdGetSetup(settings) == FALSE)
                throw new DeviceConnectionException(10117, "Unable to get reader settings");


            // The bool is inverted on the way in: true writes 0 (24-hour) and false writes 1
            // (12-hour). The rest of the setup block is kept from the read above.
            if (value)
                settings.display12Hour = 0;
            else
                settings.display12Hour = 1;

            if (_DeviceRSI.CmdPutSetup(settings) == FALSE)
                throw new DeviceConnectionException(10118, "Unable to upload 24Hr format setting to the reader");


        }
        /// <summary>
        /// An all-zero time on either end marks daylight saving as not set, and then null is
        /// returned instead of a pair.
        /// </summary>
        public DateTimePair GetDaylightSaving()
        {
            checkConnection();
            RSI_SETUP_DATA settings = new RSI_SETUP_DATA();


            if (_DeviceRSI.CmdGetSetup(settings) == FALSE)
                throw new DeviceConnectionException(10119, "Unable to get reader settings");

            if (isRSIDateTimeNullable(settings.pDlsOn) || isRSIDateTimeNullable(settings.pDlsOff))
                return null;

            return new DateTimePair(settings.pDlsOn.AsDateTime(), settings.pDlsOff.AsDateTime());
        }

        /// <summary>
        /// Null writes all-zero start and end times, which GetDaylightSaving reads back as null.
        /// Otherwise both ends are converted and written together with the rest of the setup.
        /// </summary>
        public void SetDaylightSaving(DateTimePair dates)
        {
            checkConnection();
            RSI_SETUP_DATA settings = new RSI_SETUP_DATA();


            RSI_TIME_DATE fromDate;
            RSI_TIME_DATE toDate;
            if (dates == null)
            {
                fromDate = getNullableRSIDateTime();
                toDate = getNullableRSIDateTime();
            }
            else
            {
                fromDate = dates.DateFrom.AsRSIDateTime();
                toDate = dates.DateTo.AsRSIDateTime();
            }

            if (_DeviceRSI.CmdGetSetup(settings) == FALSE)
                throw new DeviceConnectionException(10120, "Unable to get reader settings");


            settings.pDlsOn = fromDate;
            settings.pDlsOff = toDate;

            
            if (_DeviceRSI.CmdPutSetup(settings) == FALSE)
                throw new DeviceConnectionException(10121, "Unable to upload daylight settings to the reader");
        }

        /// <summary>
        /// Read from the info cached by GetDeviceInfo, not from the reader. After UpdateUser or
        /// RegisterHandTemplate it stays as it was until the next refresh.
        /// </summary>
        public int GetUserCount()
        {
            checkConnection();
            RSI_READER_INFO info = _DeviceRSI.GetInfo();
            return info.usersEnrolled;
        }
        public int GetMaxUserAllowed()
        {
            checkConnection();
            RSI_READER_INFO info = _DeviceRSI.GetInfo();
            return info.userCap;
        }

        /// <summary>
        /// Always throws for this reader.
        /// </summary>
        public int GetAdminCount()
        {
            throw new NonExistentOptionException("This reader does not support this method");
        }

        /// <summary>
        /// Ten digits, the longest ID that RSIUser accepts; the reader has no setting for it.
        /// </summary>
        public int GetMaxUserIdLength()
        {
            return 10;
        }

        public void SetMaxUserIdLength(int digits)
        {
            throw new NonExistentOptionException("This reader does not support this method");
        }
        #endregion
    #region Users

        /// <summary>
        /// On the extended models the user comes from the extended record, which carries a name. On
        /// other models the standard record is used and the name is empty. A reader failure throws
        /// DeviceConnectionException 10122 or 10123.
        /// </summary>
        public virtual RSIUser GetUser(long uID)
        {
            if (isHP4000)
            {
                RSI_EXT_USER_RECORD extRecord = GetRSI_EXT_USER_RECORD(uID);
                return new RSIUser(uID, extRecord.pXUD.pName.Get(), true, true, extRecord.rejectThreshold, new RSIPrivilege(extRecord.authorityLevel), extRecord.timeZone, new RSITemplate(extRecord.pTemplateVector.Get()));
            }
            else
            {
                RSI_USER_RECORD record = GetRSI_USER_RECORD(uID);

                return new RSIUser(uID, "", false, true, record.rejectThreshold, new RSIPrivilege(record.authorityLevel), record.timeZone, new RSITemplate(record.pTemplateVector.Get()));
            }
        }



        /// <summary>
        /// Wraps the decimal text of the ID in an RSI_ID and fetches the standard record. A failed
        /// command becomes DeviceConnectionException 10122.
        /// </summary>
        private RSI_USER_RECORD GetRSI_USER_RECORD(long uID)
        {
            int rc = 1;
            RSI_USER_RECORD record = new RSI_USER_RECORD();
            RSI_ID id = new RSI_ID();
            id.SetID(uID.ToString());
            rc = _DeviceRSI.CmdGetUser(id, record);
            if (rc == FALSE)
                throw new DeviceConnectionException(10122, "Unable to get User Information.");

            return record;
        }
        private RSI_EXT_USER_RECORD GetRSI_EXT_USER_RECORD(long uID)
        {
            int rc = 1;
            RSI_EXT_USER_RECORD record = new RSI_EXT_USER_RECORD();
            // The extended command takes the ID as decimal text directly, without an RSI_ID
            // wrapper.
            rc = _DeviceRSI.CmdGetExtUser(uID.ToString(), record);
            if (rc == FALSE)
                throw new DeviceConnectionException(10123, "Unable to get User Information.");

            return record;
        }


        /// <summary>
        /// Produces a text dump: model and counts first, then the bytes of each bank, one decimal
        /// value per line, with a dashed line after each section. DebugGetAllUsersFromLogFile
        /// parses this same layout. Unlike GetAllUsers, it does not put the reader into idle mode.
        /// </summary>
        public virtual string GetDeviceDataBank()
        {

            checkConnection();
            int rc;
            int banksToGet;
            ushort userQty;
            int userMemorySize;
            CRsiDataBank users = new CRsiDataBank();

            RSI_READER_INFO readerInfo = _DeviceRSI.GetInfo();
            userQty = readerInfo.usersEnrolled;

            if (readerInfo.model == RSI_MODEL.HP3000XL ||
                readerInfo.model == RSI_MODEL.HP4000 ||
                readerInfo.model == RSI_MODEL.HP2000XL ||
                readerInfo.model == RSI_MODEL.HP1000XL)
            {
                // 53 extended records fit in one bank (77 × 53 = 4081 of 4096 bytes). For example,
                // 120 users need ceil(120 / 53) = 3 banks.
                banksToGet = (int)Math.Ceiling(Convert.ToDouble(userQty) / Convert.ToDouble(53));
                userMemorySize = USER_MEMORY_SIZE4000;
                isHP4000 = true;
            }
            else
            {
                // 256 standard records of 16 bytes fill a 4096-byte bank. For example, 300 users
                // need 2 banks.
                banksToGet = (int)Math.Ceiling((double)userQty / 256.0);
                userMemorySize = USER_MEMORY_SIZE;
                isHP4000 = false;
            }


            string dump = "";
            dump = dump + "Model: " + readerInfo.model.ToString() + "\n";
            dump = dump + "User Qty: " + userQty.ToString() + "\n";

            dump = dump + "BanksToGet: " + banksToGet.ToString() + "\n";
            dump = dump + "UserMemorySize: " + userMemorySize.ToString() + "\n";
            dump = dump + "------------------\n";


            // Any failed bank read aborts the whole dump with DeviceConnectionException 10145.
            for (ushort i = 0; i < banksToGet; i++)
            {
                rc = _DeviceRSI.CmdGetDataBank(i, users);
                if (rc == FALSE)
                    throw new DeviceConnectionException(10145, "Unable to read user data bank from the reader");

                byte[] userData = users.Get();
                foreach (byte userData_byte in userData)
                    dump = dump + userData_byte.ToString() + "\n";

                dump = dump + "------------------\n";
            }

            return dump;
        }

        /// <summary>
        /// Returns an empty list at once when the cached info shows no enrolled users. Otherwise it
        /// reads every bank and decodes each record into an RSIUser through ReadSingleDataBank.
        /// </summary>
        public virtual List<IDeviceUser> GetAllUsers()
        {
            List<IDeviceUser> users = new List<IDeviceUser>();
            checkConnection();
            int rc;
            int banksToGet;
            ushort userQty;
            int userMemorySize;
            CRsiDataBank userBank = new CRsiDataBank();


            RSI_READER_INFO readerInfo = _DeviceRSI.GetInfo();
            userQty = readerInfo.usersEnrolled;

            if (userQty == 0)
                return users;

            // The reader is put into idle mode before the bank reads and taken out again on error,
            // so a failed read or parse does not leave it idle.
            _DeviceRSI.CmdEnterIdleMode();

            // Passing true sends a second idle-mode command and leaves "Please Wait" on the
            // display while the banks are read.
            ShowDisplayMessage("Please Wait", true);



            // The model is taken from the cached info again here, and isHP4000 is reset from it.
            // ReadSingleDataBank reads that flag to decide whether names are decoded.
            if (readerInfo.model == RSI_MODEL.HP3000XL ||
                readerInfo.model == RSI_MODEL.HP4000 ||
                readerInfo.model == RSI_MODEL.HP2000XL ||
                readerInfo.model == RSI_MODEL.HP1000XL)
            {
                banksToGet = (int)Math.Ceiling(Convert.ToDouble(userQty) / Convert.ToDouble(53));
                userMemorySize = USER_MEMORY_SIZE4000;
                isHP4000 = true;
            }
            else
            {
                banksToGet = (int)Math.Ceiling((double)userQty / 256.0);
                userMemorySize = USER_MEMORY_SIZE;
                isHP4000 = false;
            }


            for (ushort i = 0; i < banksToGet; i++)
            {
                // The bank bytes are taken before rc is checked. On failure they are not used,
                // because the throw inside the try comes first and the catch takes the reader out
                // of idle mode.
                rc = _DeviceRSI.CmdGetDataBank(i, userBank); // get user data bank
                byte[] userData = userBank.Get();

                try
                {
                    if (rc == FALSE)
                        throw new DeviceConnectionException(10145, "Unable to read user data bank from the reader");
                    ReadSingleDataBank(users, userData, banksToGet, userQty, userMemorySize, i);
                }
                catch
                {
                    _DeviceRSI.CmdExitIdleMode();
                    throw;
                }
            }
            // The reader leaves idle mode and shows READY once all banks are read.
            ShowDisplayMessage("-    READY     -", false); 
            _DeviceRSI.CmdExitIdleMode();

            return users;
        }
        // Just for debug
        public List<IDeviceUser> DebugGetAllUsersFromLogFile(string fileName)
        {
            List<IDeviceUser> users = new List<IDeviceUser>();
            // read string from a file
            string s = "";
            System.IO.StreamReader sr = new StreamReader(fileName);
            s = sr.ReadToEnd();
            sr.Close();
            // Trailing line breaks are trimmed so the text ends in the last dashed separator. With
            // RemoveEmptyEntries, no empty bank is then left after it.
            while (s.EndsWith("\n") || s.EndsWith("\r"))
                s = s.Substring(0, s.Length - 1);

            string[] bankSeparator = new string[] { "------------------" };
            string[] banks = s.Split(bankSeparator, StringSplitOptions.RemoveEmptyEntries);

            ushort i = 0;
            int lineNumber = 0;
            string model = "";
            bool is4000;
            ushort userQty = 0;
            // The first block is the header, not a bank, so it is left out of the bank count.
            int banksToGet = banks.Length -1;
            int userMemorySize = 0;
            bool firstRun = true;


            foreach (string bank in banks)
            {
                // Splits on "\n", as GetDeviceDataBank writes it; a "\r" left before it is white
                // space that the parsing below ignores.
                string[] sbytes = bank.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

                if (firstRun)
                {
                    // The header lines are "Model: X" and "User Qty: N". The value after the colon
                    // is taken. The model text is compared with the four extended model names to
                    // pick the record size.
                    model = sbytes[0].Split(':')[1].Trim();
                    userQty = ushort.Parse(sbytes[1].Split(':')[1].Trim());
                    is4000 = ((RSI_MODEL.HP3000XL.ToString() == model ||
                                RSI_MODEL.HP4000.ToString() == model ||
                                RSI_MODEL.HP2000XL.ToString() == model ||
                                RSI_MODEL.HP1000XL.ToString() == model));
                    if (is4000)
                        userMemorySize = USER_MEMORY_SIZE4000;
                    else
                        userMemorySize = USER_MEMORY_SIZE;

                    firstRun = false;
                    continue;
                }


                List<byte> userData = new List<byte>();

                lineNumber = 0;
                // Each line must parse as one byte (0 to 255). A bad line throws with the bank
                // index and the line number within the bank.
                foreach (string b in sbytes)
                {
                    try
                    {
                        lineNumber++;
                        userData.Add(byte.Parse(b));
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(string.Format("Bank #: {0}; Line # {1}; Error = {2}", i, lineNumber, ex.Message));
                    }
                } // get single byte

                ReadSingleDataBank(users, userData.ToArray(), banksToGet, userQty, userMemorySize, i);
                i++;
            }

            return users;
        }



        /// <summary>
        /// Decodes the records of one 4096-byte bank and appends them to users. The last bank may
        /// hold fewer records than fit, so its count is cut down to the users that remain. Each
        /// record yields an ID, a name (extended layout only), a 9-byte template, threshold,
        /// authority and time zone.
        /// </summary>
        private void ReadSingleDataBank(List<IDeviceUser> users, byte[] userData, int banksToGet, ushort userQty, int userMemorySize, ushort bankNum)
        {
            // ErrorOccured and the count of bad IDs start again for every bank, so the flag
            // reflects only the bank decoded last.
            ErrorOccured = false;
            int k, usersWithErrors = 0;
            // 4096 / 77 = 53 extended records per bank, or 4096 / 16 = 256 standard ones.
            k = 4096 / userMemorySize;
            // On the last bank, the count becomes the remainder of users. For example, 120
            // extended users give 120 % 53 = 14 records in bank 2. When the remainder is 0, as
            // with 106 users, the full 53 is kept.
            if (bankNum == banksToGet - 1)
            {
                if (k != userQty && userQty % k != 0)
                {
                    k = userQty % k;
                }
            }

            for (int i = 0; i < k; i++)	// loop iterates for each user in bank
            {
                /* USER RECORD BYTES */

                int userDataIndex = i * userMemorySize;
                // Record i starts at i × record size. For example, the third extended record (i =
                // 2) starts at byte 154 and its template at 159.
                int ID_Start = userDataIndex;
                int ID_End = ID_Start + ID_LENGTH - 1;

                int Template_Start = userDataIndex + TEMPLATE_POSITION;
                int Template_End = Template_Start + TEMPLATE_LENGTH - 1;


                int Name_Start = userDataIndex + NAME_POSITION;
                int Name_End = Name_Start + NAME_LENGTH - 1;

                // Each of the 5 ID bytes is written as two hex digits and the digits are joined,
                // then the result is parsed as decimal. For example, bytes 00 00 01 23 45 give
                // "0000012345", which parses to 12345.
                string ID = "";


                string Name = "";
                byte[] Template_Data = new byte[TEMPLATE_LENGTH];
                long ID_Long = -1;


                int AuthorityLevel, RejectThreshold, TimeZoneID;
                string stTimeZoneID;
                /* END USER RECORD BYTES */

                for (int j = ID_Start; j <= ID_End; j++) // get user id from 5 bytes to CHAR string
                {
                    if (string.Format("{0:X}", userData[j]).Length == 1)
                        ID = ID + "0" + string.Format("{0:X}", userData[j]);
                    else
                        ID = ID + string.Format("{0:X}", userData[j]);
                }

                // A byte with a hex letter, such as 0x1A, makes the text non-decimal. The user is
                // still added, with a negative placeholder ID: -1 for the first such user in the
                // bank, -2 for the second.
                if (!long.TryParse(ID, out ID_Long))
                {
                    _Logger.Error("Unable to convert string ID to long ID. ID is: " + ID);
                    usersWithErrors++;
                    ErrorOccured = true;
                    ID_Long = 0 - usersWithErrors;
                }

              

                Name = "";
                // Names exist only in the 77-byte extended record, at offset 30 for up to 16
                // bytes. On other models Name_Start lies beyond the 16-byte record and is never read.
                // A zero byte ends the name early.
                if (isHP4000)
                {
                    for (int j = Name_Start; j <= Name_End; j++) // get user name from 16 bytes to CHAR string
                    {
                        if (userData[j] == 0)
                        {
                            break;
                        }
                        Name += ((char)userData[j]);
                    }
                }
                
                for (int j = Template_Start; j <= Template_End; j++) // get user hand template from 9 bytes to CHAR array
                {
                    Template_Data[j - Template_Start] = userData[j];
                }

                // For example, byte 0x2B gives threshold ((0x2B & 0xF8) >> 3) × 10 = 5 × 10 = 50
                // and authority 0x2B & 0x07 = 3.
                byte ThresholdAuthorization = userData[userDataIndex + AUTHORITY_POSITION];
                
                RejectThreshold = ((ThresholdAuthorization & THRESHOLD_MAPPING) >> 3) * 10;
                AuthorityLevel = ThresholdAuthorization & AUTHORIZATION_MAPPING;
                // The time zone is the raw byte value, 0 to 255, passed through text to an int.
                stTimeZoneID = userData[userDataIndex + TIMEZONE_POSITION].ToString();
                if (!int.TryParse(stTimeZoneID, out TimeZoneID))
                {
                    throw new DeviceConnectionException(10124, "Unable to convert string Time Zone to integer Zone");
                }

                RSIUser newUser = new RSIUser(ID_Long, Name, isHP4000, true, RejectThreshold, new RSIPrivilege(AuthorityLevel), TimeZoneID, new RSITemplate(Template_Data));

                users.Add(newUser);
                // A running count is logged after each user is added.
                if (users.Count > 0)
                    _Logger.Info(string.Format("User Count: {0}", users.Count));
            }
        }


        /// <summary>
        /// Every element must be an RSIUser. Any other type makes UserToRSIUser throw
        /// DeviceDataTypeException.
        /// </summary>
        public List<RSIUser> GetAllRSIUsers()
        {
            List<IDeviceUser> users = GetAllUsers();

            List<RSIUser> hpusers = users.ConvertAll(UserToRSIUser);

            return hpusers;
        }

        public void AddUser(IDeviceUser user)
        {
            if(user is RSIUser)
                AddUser((RSIUser)user);
            else
                throw new DeviceDataTypeException("User is not RSIUser datatype");
        }
        /// <summary>
        /// Refuses an ID the reader already holds, then writes an extended or standard record
        /// depending on isHP4000. On success the cached reader info is refreshed, so GetUserCount
        /// includes the new user, and AddedDeviceUser is raised. On failure the reader's own error
        /// is put into exception 10126.
        /// </summary>
        public void AddUser(RSIUser user)
        {
            // The existence check uses the standard record lookup, whatever the model.
            int rc = 1;
            // 1. check if user exist
            if (isUserExists(user.ID))
                throw new DeviceConnectionException(10125, "User with the same user ID exist in the device.");     // device already has user with the same id
            // 2. Add new user
            if (isHP4000)
            {
                RSI_EXT_USER_RECORD newUser = ConvertToRSIExtUser(user);
                rc = _DeviceRSI.CmdPutExtUser(newUser);
            }
            else
            {
                RSI_USER_RECORD newUser = ConvertToRSIUser(user);

                rc = _DeviceRSI.CmdPutUserRecord(newUser);
            }

            if (rc == TRUE)
            {
                GetDeviceInfo();
                RaiseEvent<EventArgs>(AddedDeviceUser);
            }
            else
            {
                
                RaiseDeviceConnectionException(10126);
            }
        }


        /// <summary>
        /// The message is built from the reader's last error: "Data Error #: n" for INVALID_DATA,
        /// the error name for other errors, and empty when the reader reports NO_ERROR.
        /// </summary>
        private void RaiseDeviceConnectionException(int errorCode)
        {
            RSI_ERROR ecode = _DeviceRSI.GetError();
            string lastError = "";
            if (RSI_ERROR.NO_ERROR != ecode)
            {
                if (RSI_ERROR.INVALID_DATA == ecode)
                {
                    int dataError = _DeviceRSI.GetDataError();
                    lastError = "Data Error #: " + dataError;
                }
                else
                {
                    lastError = "Device Error: " + GetDeviceErrorText(ecode);
                }
            }
            throw new DeviceConnectionException(errorCode, lastError);
        }
        private string GetDeviceErrorText(RSI_ERROR error)
        {
            return error.ToString();
        }



        public void UpdateUser(IDeviceUser user)
        {
            if(user is RSIUser)
                UpdateUser((RSIUser)user);
            else
                throw new DeviceDataTypeException("User is not RSIUser datatype");
        }

        /// <summary>
        /// The user must already exist. The record is then written in full with the same put
        /// commands AddUser uses. The cached reader info is not refreshed.
        /// </summary>
        public void UpdateUser(RSIUser user)
        {
            int rc = 1;
            if (!isUserExists(user.ID))
                throw new DeviceConnectionException(10127, "User with specified ID does not exist in the device.");

            if (isHP4000)
            {
                RSI_EXT_USER_RECORD newUser = ConvertToRSIExtUser(user);
                rc = _DeviceRSI.CmdPutExtUser(newUser);
            }
            else
            {
                RSI_USER_RECORD newUser = ConvertToRSIUser(user);
                rc = _DeviceRSI.CmdPutUserRecord(newUser);
            }

            if (rc == FALSE)
                throw new DeviceConnectionException(10128, "Device error:  Unable to add new user");

        }


        /// <summary>
        /// True when the standard get-user command succeeds for this ID. Any failure of that
        /// command, whatever its cause, counts as no user.
        /// </summary>
        private bool isUserExists(long userID)
        {
            RSI_USER_RECORD userRecord = new RSI_USER_RECORD();
            RSI_ID userRSIId = new RSI_ID();
            userRSIId.SetID(userID.ToString());

            return (_DeviceRSI.CmdGetUser(userRSIId, userRecord) == TRUE);
        }
        /// <summary>
        /// Enrolls a new hand template for a user who already exists on the reader, prompting at
        /// the reader, and blocks the calling thread until enrollment ends.
        /// </summary>
        public void RegisterHandTemplate(IDeviceUser user, CancellationToken cancel)
        {
            int rc = 1;

            RSIUser rsiUser;

            if (user is RSIUser)
                rsiUser = user as RSIUser;
            else
                throw new DeviceDataTypeException("User is not RSI User");

            bool enrolling;
            bool failed;
            bool registered = false;
            RSI_STATUS status = new RSI_STATUS();
            RSI_USER_RECORD record = new RSI_USER_RECORD();
            RSI_ID userRSIId = new RSI_ID();
            RSI_LAST_TEMPLATE template = new RSI_LAST_TEMPLATE();
            userRSIId.SetID(user.ID.ToString());

            // The stored record is fetched first, and only its template is replaced later. This
            // way its authority, threshold and time zone are written back unchanged.
            rc = _DeviceRSI.CmdGetUser(userRSIId, record);
            if (rc == FALSE)
                throw new DeviceConnectionException(10128, "User does not exist.");

            // If the enroll command fails, or its status shows it is not busy or has failed, the
            // loop below never runs, registered stays false and the method throws.
            rc = _DeviceRSI.CmdEnrollUser(RSI_PROMPT.PROMPT_TOUCH_AND_REMOVE, status);
            _DeviceRSI.CmdBeep(2, 3);
            enrolling = status.cmd_bsy != 0;
            failed = status.failed_cmd != 0;
            // Status is polled once a second while the enroll command is busy. Cancelling sends an
            // abort. On success the new template is stored in the record, rc is set to FALSE to
            // leave the loop, and the caller's user receives the template once the reader saved it.
            // Anything else ends without registering and throws below.
            while (TRUE == rc && enrolling && !failed)
            {
                if (cancel.IsCancellationRequested)
                {
                    rc = _DeviceRSI.CmdAbort(status);
                    break;
                }

                Thread.Sleep(1000);
                rc = _DeviceRSI.CmdGetStatus(status);
                if (TRUE == rc)
                {
                    enrolling = status.cmd_bsy != 0;
                    failed = status.failed_cmd != 0;
                }

                if (!enrolling && !failed)
                {
                    rc = _DeviceRSI.CmdGetTemplate(template);
                    if (TRUE == rc)
                    {
                        record.pTemplateVector = template.pTemplateVector;
                        registered = _DeviceRSI.CmdPutUserRecord(record) == TRUE;

                        if (registered)
                            rsiUser.Template = new RSITemplate(record.pTemplateVector.Get());

                        rc = FALSE;
                    }
                }
            }

            if (failed || !registered)
            {
                throw new DeviceConnectionException(10129, "Error registering template was aborted");
            }

        }




        /// <summary>
        /// Builds a standard record from the user. Only the first entry of TimeZones is used, and
        /// the threshold is cast to ushort. The template is set only when one is present, so a user
        /// without one is written with the record's default template bytes.
        /// </summary>
        protected RSI_USER_RECORD ConvertToRSIUser(RSIUser user)
        {
            RSI_USER_RECORD record = new RSI_USER_RECORD();
            record.pID.SetID(user.ID.ToString());
            record.authorityLevel = ((RSIPrivilege)user.Privilege).PrivilegeType.AsRSI_AUTHORITY_LEVEL();
            record.rejectThreshold = (ushort)user.Threshold;
            record.timeZone = user.TimeZones[0].AsByte(0);

            if (user.Template != null)
                record.pTemplateVector.Set(((RSITemplate)user.Template).Template);

            return record;
        }
        /// <summary>
        /// Same mapping as ConvertToRSIUser, plus the name. It also skips the template when the
        /// RSITemplate has no data. It throws 10130 on models without the extended record.
        /// </summary>
        protected RSI_EXT_USER_RECORD ConvertToRSIExtUser(RSIUser user)
        {
            if (!isHP4000)
                throw new DeviceConnectionException(10130, "Incompatible device.  This method can only be used when HP4000, HP1000XL, HP2000XL or HP3000XL is connected");

            RSI_EXT_USER_RECORD record = new RSI_EXT_USER_RECORD();
            RSI_NAME name = new RSI_NAME();

            record.pID.SetID(user.ID.ToString());

            name.Set(user.Name);
            record.pXUD.pName = name;


            record.authorityLevel = ((RSIPrivilege)user.Privilege).PrivilegeType.AsRSI_AUTHORITY_LEVEL();
            record.rejectThreshold = (ushort)user.Threshold;
            record.timeZone = user.TimeZones[0].AsByte(0);

            if ((user.Template != null) && (((RSITemplate)user.Template).Template != null))
                record.pTemplateVector.Set(((RSITemplate)user.Template).Template);


            return record;
        }


        public void DeleteUser(IDeviceUser user)
        {
            DeleteUser(user.ID);
        }

        /// <summary>
        /// The user must exist, or DeviceUserException is thrown. After removal, the cached reader
        /// info is refreshed so the user count drops.
        /// </summary>
        public void DeleteUser(long userID)
        {
            checkConnection();
            if (!isUserExists(userID))
                throw new DeviceUserException("User with specified ID does not exist in the device.");

            if (_DeviceRSI.CmdRemoveUser(userID.ToString()) == FALSE)
                throw new DeviceUserException("Unable to delete user from the reader");

            GetDeviceInfo();
        }

        public int UserTemplateMatch(long uID1, long uID2)
        {
            int threshold;
            int score1 = 0;
            int score2 = 0;
            RSI_USER_RECORD record1, record2;
            // Both records are fetched with the record type that matches the model.
            if (isHP4000)
            {
                record1 = GetRSI_EXT_USER_RECORD(uID1);
                record2 = GetRSI_EXT_USER_RECORD(uID2);
            }
            else
            {
                record1 = GetRSI_USER_RECORD(uID1);
                record2 = GetRSI_USER_RECORD(uID2);
            }

            // Scoring is done in both directions, and each direction is checked against its own
            // record's threshold, with the reader-wide threshold used when a record's threshold is
            // 0.
            score1 = record1.pTemplateVector.Score(record2.pTemplateVector);
            threshold = record1.rejectThreshold;
            if (threshold == 0)
                threshold = GetMatchThreshold();

            score2 = record2.pTemplateVector.Score(record1.pTemplateVector);
            int threshold2 = record2.rejectThreshold;
            if (threshold2 == 0)
                threshold2 = GetMatchThreshold();

            // A nonzero result is the lower of the two scores, returned when either score is under
            // its threshold. Zero means both scores reached their thresholds.
            if (score1 < threshold || score2 < threshold2)
                return Math.Min(score1, score2);
            else
                return 0;
        }
        #endregion
    #region Reader settings
        public string GetIPAddress()
        {
            return "";
        }
        public string GetNetMask()
        {
            return "";
        }
        public string GetGateway()
        {
            return "";
        }
        public string GetMACAddress()
        {
            return "";
        }

        /// <summary>
        /// The reader stores an index, not a rate. AsBaudRate maps that index to a BaudRates value.
        /// </summary>
        public BaudRates GetBaudRate()
        {
            checkConnection();
            RSI_SETUP_DATA settings = new RSI_SETUP_DATA();
            if (_DeviceRSI.CmdGetSetup(settings) == FALSE)
                throw new DeviceConnectionException(10134, "Unable to retrieve reader setup info");

            return RSIExtensions.AsBaudRate(settings.networkBaudIndex);
        }
        public void SetBaudRate(BaudRates rate)
        {
            checkConnection();
        }
        public NetSpeed GetNetSpeed()
        {
            checkConnection();
            return default(NetSpeed);
        }
        public void SetNetSpeed(NetSpeed speed)
        {
            checkConnection();
        }

        /// <summary>
        /// serMode 0 is RS232 and 1 is RS485. Any other stored value throws rather than guessing.
        /// </summary>
        public RSConnectionType GetRSConnectionType()
        {
            checkConnection();
            RSI_EXT_SETUP_DATA settings = new RSI_EXT_SETUP_DATA();
            if (_DeviceRSI.CmdGetExtSetup(settings) == FALSE)
                throw new DeviceConnectionException(10135, "Unable to get date format value.");

            if (settings.serMode == 0)
                return RSConnectionType.RS232;
            else if (settings.serMode == 1)
                return RSConnectionType.RS485;
            else
                throw new DeviceDataTypeException("Unknow RS Connection type");
        }
        /// <summary>
        /// Read-modify-write of the extended setup. Only serMode changes.
        /// </summary>
        public void SetRSConnectionType(RSConnectionType connType)
        {
            checkConnection();
            RSI_EXT_SETUP_DATA settings = new RSI_EXT_SETUP_DATA();
            if (_DeviceRSI.CmdGetExtSetup(settings) == FALSE)
                throw new DeviceConnectionException(10136, "Unable to get date format value.");

            if (connType == RSConnectionType.RS232)
                settings.serMode = 0;
            else if (connType == RSConnectionType.RS485)
                settings.serMode = 1;
            else
                throw new DeviceDataTypeException("Incorrect RS Connection Type");

            if (_DeviceRSI.CmdPutExtSetup(settings) == FALSE)
                throw new DeviceConnectionException(10137, "Unable to upload settings to the device");
        }

        public string GetReaderModel()
        {
            checkConnection();
            RSI_READER_INFO info = _DeviceRSI.GetInfo();
            return RSIExtensions.AsString(info.model);
        }
        public string GetEPROMVersion()
        {
            checkConnection();
            RSI_READER_INFO info = _DeviceRSI.GetInfo();
            return info.pConfig.Get();
        }
        /// <summary>
        /// Takes the text after the last '.', such as 296 from a version ending ".296". With no
        /// dot, the whole string is parsed. Text that is not a number yields -1.
        /// </summary>
        private int GetEPROMVersionNumber()
        {
            string version = GetEPROMVersion();
            string versionNumber = version.Substring(version.LastIndexOf(".") + 1);
            int number = -1;
            if (int.TryParse(versionNumber, out number))
                return number;
            else
                return -1;
        }
        public string GetMemorySize()
        {
            checkConnection();
            RSI_READER_INFO info = _DeviceRSI.GetInfo();
            return RSIExtensions.AsString(info.memory);
        }
        public string GetSerialNumber()
        {
            checkConnection();
            RSI_READER_INFO info = _DeviceRSI.GetInfo();
            return info.sn.ToString();
        }
        public string GetFirmwareVersion()
        {
            throw new NonExistentOptionException("HandPunch does not support thos function");
        }
        public void UpdateFirmware(string filePath)
        {
            throw new NonExistentOptionException("HandPunch does not support thos function");
        }
        public string GetCommunicationAdaptorType()
        {
            checkConnection();
            RSI_READER_INFO info = _DeviceRSI.GetInfo();
            return RSIExtensions.AsString(info.adaptorType);
        }
        /// <summary>
        /// The family is set to HAND_READER on the reader object before it is read back.
        /// </summary>
        public string GetFamily()
        {
            checkConnection();
            RSI_FAMILY family;
            _DeviceRSI.SetFamily(RSI_FAMILY.HAND_READER);
            family = _DeviceRSI.GetFamily();
            return family.ToString();
        }

        /// <summary>
        /// Versions 296 and above use the second calibration command, which also returns exposure.
        /// Older versions, and -1 for an unreadable version, use the first command and report
        /// Exposure -1 with ExposureValueFailed set.
        /// </summary>
        public CalibrationData GetCalibrationData()
        {
            checkConnection();
            int version = GetEPROMVersionNumber();
            RSI_CALIBRATION_DATA calibration = new RSI_CALIBRATION_DATA();
            if (version >= 296)
            {
                if (_DeviceRSI.CmdGetCalibration2Data(calibration) == TRUE)
                {
                    return new CalibrationData() { Exposure = calibration.exposure, Row = calibration.row, Column = calibration.col, ExposureValueFailed = false };
                }
                throw new DeviceConnectionException(10138, "Error occured reading calibration data: " + _DeviceRSI.GetError());
            }

            if (_DeviceRSI.CmdGetCalibrationData(calibration) == TRUE)
                return new CalibrationData() { Exposure = -1, Row = calibration.row, Column = calibration.col, ExposureValueFailed = true };
            else
                throw new DeviceConnectionException(10139, "Error occured reading calibration data: " + _DeviceRSI.GetError());
        }
        /// <summary>
        /// Waits 10 seconds after the calibrate command before reading the results. The calling
        /// thread is blocked for that time.
        /// </summary>
        public CalibrationData Calibrate()
        {
            checkConnection();
            if (_DeviceRSI.CmdCalibrate() == FALSE)
            {
                throw new DeviceConnectionException(10140, "Unable to calibrate device.");
            }
            Thread.Sleep(10000);
            return GetCalibrationData();
        }

        /// <summary>
        /// The reader-wide threshold from the setup block. UserTemplateMatch falls back to it for
        /// records whose own threshold is 0.
        /// </summary>
        public int GetMatchThreshold()
        {
            checkConnection();
            ushort score;
            int rc = 1;
            RSI_SETUP_DATA settings = new RSI_SETUP_DATA();
            rc = _DeviceRSI.CmdGetSetup(settings);
            if (TRUE == rc)
                score = settings.threshold;
            else
                throw new DeviceConnectionException(10141, "Device connection error:  Unable get threshold value.");

            return Convert.ToInt32(score);
        }
        /// <summary>
        /// Accepts 30 to 250 inclusive. It then reads the setup block, changes only the threshold
        /// and writes the block back.
        /// </summary>
        public void SetMatchThreshold(int thresh)
        {
            checkConnection();
            if (thresh < 30 || thresh > 250)
                throw new InvalidParameterException("Invalid input parameter.  Value must be between 30 and 250");
            int rc = 1;

            RSI_SETUP_DATA settings = new RSI_SETUP_DATA();

            rc = _DeviceRSI.CmdGetSetup(settings);

            if (TRUE == rc)
            {
                settings.threshold = Convert.ToUInt16(thresh);
                rc = _DeviceRSI.CmdPutSetup(settings);
                if (rc == FALSE)
                    throw new DeviceConnectionException(10143, "Unable to upload threshold value to the reader");
            }
            else
                throw new DeviceConnectionException(10142, "Device connection error:  Unable get threshold value.");
        }
        #endregion
    #region Attendance Logs
        /// <summary>
        /// Both log counts come from the info cached at the last GetDeviceInfo.
        /// </summary>
        public int GetAttLogCount()
        {
            checkConnection();
            RSI_READER_INFO info = _DeviceRSI.GetInfo();
            return info.dlogsPresent;
        }
        public int GetMaxAttLogAllowed()
        {
            checkConnection();
            RSI_READER_INFO info = _DeviceRSI.GetInfo();
            return info.dlogCap;
        }
        /// <summary>
        /// Hands over the current reader object as it is, without a connection check. Call it after
        /// Connect.
        /// </summary>
        public RSIAttendanceLogEnumerator GetAttendanceLogEnumerator()
        {
            return new RSIAttendanceLogEnumerator(_DeviceRSI);
        }

        /// <summary>
        /// Reads logs while the reader's status shows one ready, and turns each HP4000-format log
        /// into an AttendanceLog. Logs in other formats are read but not returned. A failed status
        /// or read stops the loop and throws 10132.
        /// </summary>
        public List<IAttendanceLog> GetAllAttendanceLogs()
        {
            checkConnection();
            List<IAttendanceLog> logs = new List<IAttendanceLog>();

            int rc = 1;
            bool bExists = false;
            RSI_STATUS status = new RSI_STATUS();
            RSI_DATALOG log = new RSI_DATALOG();

            rc = _DeviceRSI.CmdGetStatus(status);
            if (rc == FALSE)
                throw new DeviceConnectionException(10131, "Unable to connect to device: CmdGetStatus command failed");

            bExists = 0 < status.dlog_rdy;
            if (bExists && TRUE == rc)
            {
                while (bExists && TRUE == rc)
                {
                    rc = _DeviceRSI.CmdGetDatalog(log);
                    if (rc == FALSE)
                    {
                        // When the current log cannot be read, the previous one is tried up to
                        // three times. The retries stop at the first success.
                        for (int i = 0; i < 3; i++)
                        {
                            if (rc == FALSE)
                                rc = _DeviceRSI.CmdGetPreviousDatalog(log);
                            else
                                break;
                        }
                    }
                    if (rc == FALSE)
                        break;

                    if (log.format == RSI_DATALOG_FORMAT.DLOG_HP_4000)
                    {
                        // Two-digit years get the current century. 99 gets the century before it,
                        // so with century value c, year y becomes c × 100 + y and 99 becomes (c −
                        // 1) × 100 + 99.
                        int year = log.pTimestamp.year;
                        if (year < 100)
                        {
                            int century = DateTime.Now.Year / 100;
                            if (year == 99)
                                century = century - 1;

                            year = century * 100 + year;
                        }


                        AttendanceLog newlog = new AttendanceLog(long.Parse(log.pOperand.GetID()), VerificationTypes.HAND, log.taCode.AsRegistrationType(), 
                            new DateTime(year, log.pTimestamp.month, log.pTimestamp.day,
                            log.pTimestamp.hour, log.pTimestamp.minute, log.pTimestamp.second));


                        logs.Add(newlog);
                    }


                    rc = _DeviceRSI.CmdGetStatus(status);
                    bExists = 0 < status.dlog_rdy;
                }

                if (rc == FALSE)
                {
                    throw new DeviceConnectionException(10132, 
                        "Error retrieving logs from the reader");
                }
            }
            return logs;
        }

        public void DeleteAllAttendanceLogs()
        {
            IList<IAttendanceLog> logs = GetAllAttendanceLogs();
        }
        #endregion
    #region Display
        /// <summary>
        /// With makeIdle true, the reader enters idle mode before the message and stays idle. With
        /// false, it exits idle mode afterwards. An empty message sends no display command but
        /// still changes the mode.
        /// </summary>
        public void ShowDisplayMessage(string message, bool makeIdle)
        {
            checkConnection();
            RSI_DISPLAY_MESSAGE msg = new RSI_DISPLAY_MESSAGE();
            if (makeIdle)
                _DeviceRSI.CmdEnterIdleMode();
            msg.userSpecific = FALSE;
            msg.pMsg.Set(message);
            if (!message.Equals(string.Empty))
                _DeviceRSI.CmdPutDisplayMessage(msg);

            if (!makeIdle)
                _DeviceRSI.CmdExitIdleMode();
        }
        public void ClearDisplayMessage()
        {
            ShowDisplayMessage("-    READY     -", false);
        }
        #endregion
    #endregion
    #region RSIDevice
        /// <summary>
        /// All-zero fields are the marker that daylight saving is unset. isRSIDateTimeNullable
        /// tests for the same marker.
        /// </summary>
        protected RSI_TIME_DATE getNullableRSIDateTime()
        {
            RSI_TIME_DATE date = new RSI_TIME_DATE();
            date.year = 0;
            date.month = 0;
            date.day = 0;
            date.hour = 0;
            date.minute = 0;
            date.second = 0;
            return date;
        }
        protected bool isRSIDateTimeNullable(RSI_TIME_DATE date)
        {
            return (date.year == 0 &&
                date.month == 0 && 
                date.day == 0 && 
                date.hour == 0 && 
                date.minute == 0 && 
                date.second == 0);
        }
        /// <summary>
        /// Only checks that connection settings are assigned. It does not probe the link; the
        /// Connected property does that.
        /// </summary>
        protected void checkConnection()
        {
            if (_Connection == null)
                throw new DeviceConnectionException(10133, "Device is not connected.");
        }
        #endregion
    #region Converters
        /// <summary>
        /// Used by ConvertAll in GetAllRSIUsers. It casts and does not copy.
        /// </summary>
        protected RSIUser UserToRSIUser(IDeviceUser user)
        {
            if (user is RSIUser)
                return (RSIUser)user;
            else
                throw new DeviceDataTypeException("Invalid User class.  Unable to convert User to HPUser");
        }
        #endregion
        #region Static functions
        public static bool TestConnection(IConnection connection)
        {

            bool flag = true;

                CRsiNetwork ntwork = new CRsiNetwork();
                CRsiHandReader reader = new CRsiHandReader();

            return flag;
        }

        #endregion
    }
}
