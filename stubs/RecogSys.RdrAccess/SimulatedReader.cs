// Stand-in for a hand reader on the line, which the vendor's SDK talks to: a reader held in
// memory. Its setup calls (PlaceAt, AddPunch, AddUnreadablePunch, PlaceHand) do what an installer,
// a person at the reader or a worn log memory would; the SDK classes in Communication.cs read and
// change its state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RecogSys.RdrAccess
{
    public class SimulatedReader
    {
        private static readonly Dictionary<string, SimulatedReader> _Readers = new Dictionary<string, SimulatedReader>();

        /// <summary>
        /// Puts a new reader at this host and port with this reader address, in place of any
        /// reader there before.
        /// </summary>
        public static SimulatedReader PlaceAt(string host, int port, byte address)
        {
            return Place(host + ":" + port, address);
        }

        /// <summary>
        /// Puts a new reader on this serial port ("COMn") with this reader address.
        /// </summary>
        public static SimulatedReader PlaceAtSerial(string portName, byte address)
        {
            return Place(portName, address);
        }

        private static SimulatedReader Place(string where, byte address)
        {
            lock (_Readers)
                return _Readers[where] = new SimulatedReader { Address = address };
        }

        internal static SimulatedReader Find(string where)
        {
            lock (_Readers)
                return _Readers.TryGetValue(where, out var reader) ? reader : null;
        }

        internal class User
        {
            public byte[] Template = new byte[9];
            public int Authority;
            public ushort Threshold;
            public byte TimeZone;
            public string Name = "";
        }

        internal class Punch
        {
            public long ID;
            public int TaCode;
            public DateTime Time;
            public bool Unreadable;
        }

        private TimeSpan _ClockOffset;
        internal readonly SortedDictionary<long, User> Users = new SortedDictionary<long, User>();
        internal readonly Queue<Punch> Punches = new Queue<Punch>();
        internal Punch LastPunch;
        internal byte[] LastTemplate;

        public byte Address { get; private set; }
        public RSI_MODEL Model = RSI_MODEL.HP4000;
        public string EPROMVersion = "1.0.296";
        public RSI_MEMORY_OPTIONS Memory = RSI_MEMORY_OPTIONS.RSI_MEMORY_640;
        public uint SerialNumber = 1;
        public RSI_ADAPTOR_TYPE AdaptorType = RSI_ADAPTOR_TYPE.RSI_ADAPTOR_TYPE_ENET;
        public ushort UserCapacity = 3000;
        public ushort DatalogCapacity = 5000;
        public RSI_SETUP_DATA Setup = new RSI_SETUP_DATA { threshold = 100, display12Hour = 1 };
        public RSI_EXT_SETUP_DATA ExtSetup = new RSI_EXT_SETUP_DATA { dateFmt = RSI_DATE_FORMAT.RSI_MM_DD_YY_1 };
        public RSI_CALIBRATION_DATA Calibration = new RSI_CALIBRATION_DATA { exposure = 110 };
        public string DisplayMessage = "";
        public bool Idle;
        public bool Enrolling { get; internal set; }

        public DateTime Clock
        {
            get { return DateTime.Now + _ClockOffset; }
            set { _ClockOffset = value - DateTime.Now; }
        }

        /// <summary>
        /// The HP4000 family keeps 77-byte user records with a name.
        /// </summary>
        public bool IsExtended
        {
            get { return Model == RSI_MODEL.HP4000 || Model == RSI_MODEL.HP3000XL || Model == RSI_MODEL.HP2000XL || Model == RSI_MODEL.HP1000XL; }
        }

        public int UserCount { get { return Users.Count; } }
        public int PunchCount { get { return Punches.Count; } }

        /// <summary>
        /// Someone punches at the reader; the punch waits until it is read.
        /// </summary>
        public void AddPunch(long userID, int taCode, DateTime time)
        {
            Punches.Enqueue(new Punch { ID = userID, TaCode = taCode, Time = time });
        }

        /// <summary>
        /// A punch whose record the reader can no longer read: reading it fails.
        /// </summary>
        public void AddUnreadablePunch()
        {
            Punches.Enqueue(new Punch { Unreadable = true });
        }

        /// <summary>
        /// A hand is placed while the reader enrols: enrolment ends with this hand's template.
        /// </summary>
        public void PlaceHand(byte[] template)
        {
            if (!Enrolling)
                throw new InvalidOperationException("The reader is not enrolling.");
            LastTemplate = template;
            Enrolling = false;
        }

        /// <summary>
        /// The users in one 4096-byte bank, in ID order: the ID in packed decimal digits, the
        /// template, threshold and authority, time zone and, on extended records, the name.
        /// </summary>
        internal byte[] DataBank(int bank)
        {
            var data = new byte[4096];
            int size = IsExtended ? 77 : 16;
            int offset = 0;
            foreach (var pair in Users.Skip(bank * (4096 / size)).Take(4096 / size))
            {
                string id = pair.Key.ToString("D10");
                for (int i = 0; i < 5; i++)
                    data[offset + i] = (byte)(((id[2 * i] - '0') << 4) | (id[2 * i + 1] - '0'));
                Array.Copy(pair.Value.Template, 0, data, offset + 5, 9);
                data[offset + 14] = (byte)(((pair.Value.Threshold / 10) << 3) | (pair.Value.Authority & 0x07));
                data[offset + 15] = pair.Value.TimeZone;
                if (IsExtended)
                    for (int i = 0; i < pair.Value.Name.Length && i < 16; i++)
                        data[offset + 30 + i] = (byte)pair.Value.Name[i];
                offset += size;
            }
            return data;
        }
    }
}
