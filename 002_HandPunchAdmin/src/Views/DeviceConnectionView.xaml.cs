using System.Windows.Controls;

namespace HandPunchAdmin.Views
{
    public partial class DeviceConnectionView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; no logic lives in the code-behind.
        /// </summary>
        public DeviceConnectionView()
        {
            InitializeComponent();
        }
    }
}
