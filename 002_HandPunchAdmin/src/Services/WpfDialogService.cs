using GalaSoft.MvvmLight.Messaging;
using Galderex.Common.Services;
using HandPunchAdmin.DTO;
using Microsoft.Win32;
using System;
using System.Windows;

namespace HandPunchAdmin.Services
{
    /// <summary>
    /// The busy overlay goes through the messenger to the main window's view model; the rest are
    /// message boxes and the save-file dialog.
    /// </summary>
    public class WpfDialogService : IDialogService
    {
        public void ShowBusy()
        {
            // The default text, with no cancel action.
            ShowBusy("Please Wait ...", null);
        }

        public void ShowBusy(string content, Action cancel)
        {
            // Shown by whatever registers for Tokens.Busy. The cancel action travels with the
            // message.
            Messenger.Default.Send(new Busy { ShowBusy = true, Content = content, CommandAction = cancel }, Tokens.Busy);
        }

        public void HideBusy()
        {
            // Only the flag is set. Content and action stay at their defaults.
            Messenger.Default.Send(new Busy { ShowBusy = false }, Tokens.Busy);
        }

        public void ShowError(string title, string text)
        {
            MessageBox.Show(text, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ShowInfo(string title, string text)
        {
            MessageBox.Show(text, title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public void ShowWarning(string title, string text)
        {
            MessageBox.Show(text, title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public bool ShowConfirmation(string title, string text)
        {
            // Any answer other than Yes gives false.
            return MessageBox.Show(text, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public string ShowSaveFileDialog()
        {
            var dialog = new SaveFileDialog { Filter = "Text Files (*.txt)|*.txt|All files (*.*)|*.*" };
            // ShowDialog returns a nullable bool. Both false and null give "".
            return dialog.ShowDialog() == true ? dialog.FileName : "";
        }
    }
}
