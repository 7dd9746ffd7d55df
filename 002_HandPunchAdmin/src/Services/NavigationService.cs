using HandPunchAdmin.Views;
using System.Windows;

namespace HandPunchAdmin.Services
{
    /// <summary>
    /// Opens the add-user and hand-comparison windows. Initiate creates the window, and with it
    /// its view model, so that the view model hears the messages sent before Open.
    /// </summary>
    public class NavigationService : INavigationService
    {
        private Window _AddNewUserForm;
        private Window _HandTemplateComparisonForm;

        public void InitiateAddNewUserForm()
        {
            _AddNewUserForm = new AddUserWindow { Owner = Application.Current.MainWindow };
        }

        public void OpenAddNewUserForm()
        {
            _AddNewUserForm.ShowDialog();
        }

        public void CloseAddNewUserForm()
        {
            _AddNewUserForm.Close();
        }

        public void InitiateHandTemplateComparisonForm()
        {
            _HandTemplateComparisonForm = new HandTemplateComparisonWindow { Owner = Application.Current.MainWindow };
        }

        public void OpenHandTemplateComparisonForm()
        {
            _HandTemplateComparisonForm.Show();
        }

        public void CloseHandTemplateComparisonForm()
        {
            _HandTemplateComparisonForm.Close();
        }
    }
}
