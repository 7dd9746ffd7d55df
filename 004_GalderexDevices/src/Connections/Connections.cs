namespace Galderex.Devices.Connections
{
    public enum ConnectionType
    {
        SERIAL,
        NETWORK
    }

    /// <summary>
    /// Where a device answers: the link kind, the reply timeout in seconds and the device's
    /// address on that link.
    /// </summary>
    public interface IConnection
    {
        ConnectionType TypeOfConnection { get; }
        int ConnectionTimeout { get; set; }
        int DeviceNumber { get; set; }
    }

    public class SerialConnection : IConnection
    {
        public ConnectionType TypeOfConnection { get { return ConnectionType.SERIAL; } }
        public int ConnectionTimeout { get; set; }
        public int DeviceNumber { get; set; }

        /// <summary>
        /// The n of "COMn".
        /// </summary>
        public int SerialPort { get; set; }
    }

    public class NetworkConnection : IConnection
    {
        public ConnectionType TypeOfConnection { get { return ConnectionType.NETWORK; } }
        public int ConnectionTimeout { get; set; }
        public int DeviceNumber { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
    }

    public enum BaudRates
    {
        BAUD_9600,
        BAUD_19200,
        BAUD_38400,
        BAUD_57600,
        BAUD_115200,
        BAUD_230400,
        BAUD_460K,
        AUTO
    }

    public enum NetSpeed
    {
    }

    public enum RSConnectionType
    {
        RS232,
        RS485
    }
}
