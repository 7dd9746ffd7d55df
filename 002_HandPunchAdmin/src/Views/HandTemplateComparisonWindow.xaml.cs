using System.Windows;

namespace HandPunchAdmin.Views
{
    public partial class HandTemplateComparisonWindow : Window
    {
        /// <summary>
        /// Only loads the XAML; no logic lives in the code-behind.
        /// </summary>
        public HandTemplateComparisonWindow()
        {
            InitializeComponent();
        }
    }
}
