/*
 * Sets the device date-time picker to show abbreviated-month dates and 12-hour times with seconds.
 */
using System.Globalization;
using System.Windows.Controls;


namespace HandPunchAdmin.Views
{
    /// <summary>
    /// Interaction logic for DeviceDateTimeView.xaml
    /// </summary>
    public partial class DeviceDateTime : UserControl
    {
        public DeviceDateTime()
        {
            InitializeComponent();

            ndtpDeviceDateTime.Culture = new CultureInfo("en-US");
            // The patterns can be changed because a CultureInfo created with new is not read-only.
            ndtpDeviceDateTime.Culture.DateTimeFormat.ShortDatePattern = "MMM dd, yyyy";
            ndtpDeviceDateTime.Culture.DateTimeFormat.ShortTimePattern = "hh:mm:ss tt";
        }
    }
}
