/*
 * Holds device details for display. Counts, sizes and versions arrive as ready-made strings that
 * nothing here parses or checks. Treshold is the only numeric field.
 */
namespace HandPunchAdmin.DTO
{
    public class DeviceInfoModel
    {
        public string Model { get; set; }

        public string SerialNumber { get; set; }

        public string EPROMVersion { get; set; }

        public string MemorySize { get; set; }

        public string AdapterType { get; set; }

        public string BaudRate { get; set; }

        public string TotalUsers { get; set; }

        public string MaximimUsers { get; set; }

        public string TotalLogs { get; set; }

        public string MaximumLogs { get; set; }

        public int Treshold { get; set; }

        public string CalibrationData { get; set; }
    }
}
