using System;

namespace Galderex.Common.Services
{
    /// <summary>
    /// What view models ask of the user interface: the busy overlay, messages and file choice.
    /// </summary>
    public interface IDialogService
    {
        void ShowBusy();
        /// <summary>
        /// The overlay gets a cancel button that runs the given action.
        /// </summary>
        void ShowBusy(string content, Action cancel);
        void HideBusy();
        void ShowError(string title, string text);
        void ShowInfo(string title, string text);
        void ShowWarning(string title, string text);
        bool ShowConfirmation(string title, string text);
        /// <summary>
        /// The chosen path, or "" when cancelled.
        /// </summary>
        string ShowSaveFileDialog();
    }
}
