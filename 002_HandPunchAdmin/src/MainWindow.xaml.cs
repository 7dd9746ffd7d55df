/*
 * Starts the promotion control when the main window is built, then stops it and cleans up view
 * models when the window closes.
 */
using System.Windows;
using HandPunchAdmin.ViewModels;


namespace HandPunchAdmin
{
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();

            Closing += (s, e) =>
            {
                wbPromotion.StopAsync();
                ViewModelLocator.Cleanup();
            };

            wbPromotion.DefaultPromo = Properties.Resources.promo;
            wbPromotion.StartAsync();
        }
    }
}
