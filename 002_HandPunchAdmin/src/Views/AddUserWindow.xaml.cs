using System.Windows;

namespace HandPunchAdmin.Views
{
    public partial class AddUserWindow : Window
    {
        /// <summary>
        /// Only loads the XAML; no logic lives in the code-behind.
        /// </summary>
        public AddUserWindow()
        {
            InitializeComponent();
        }
    }
}
