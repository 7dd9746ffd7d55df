using Galderex.Devices.Connections;
using Galderex.Devices.Protector;
using Galderex.Devices.RSI.Devices;
using RecogSys.RdrAccess;
using System.Threading;

namespace HandPunchAdmin.Tests
{
    /// <summary>
    /// Puts a simulated reader on this machine, each at a port of its own, and opens the driver
    /// behind the licence check, which the tests pass by their own reflection call.
    /// </summary>
    static class TestReader
    {
        private static int _Port = 41000;

        public static void PassProtector()
        {
            typeof(MXSourceProtector).GetProperty("Activated").SetValue(null, true);
        }

        /// <summary>
        /// A port of this machine at which no reader answers.
        /// </summary>
        public static int UnusedPort()
        {
            return Interlocked.Increment(ref _Port);
        }

        public static NetworkConnection Place(out SimulatedReader reader, RSI_MODEL model = RSI_MODEL.HP4000)
        {
            PassProtector();
            var connection = new NetworkConnection { Host = "127.0.0.1", Port = UnusedPort(), DeviceNumber = 3, ConnectionTimeout = 5 };
            reader = SimulatedReader.PlaceAt(connection.Host, connection.Port, 3);
            reader.Model = model;
            return connection;
        }

        public static RSIDevice Connect(out SimulatedReader reader, RSI_MODEL model = RSI_MODEL.HP4000)
        {
            var connection = Place(out reader, model);
            var device = new RSIDevice(NLog.LogManager.CreateNullLogger());
            device.Connect(connection);
            return device;
        }
    }
}
