using System.Windows.Controls;

namespace HandPunchAdmin.Views
{
    public partial class DeviceUsersView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; no logic lives in the code-behind.
        /// </summary>
        public DeviceUsersView()
        {
            InitializeComponent();
        }
    }
}
