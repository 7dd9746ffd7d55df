using Galderex.Common.Services;
using HandPunchAdmin.Services;
using HandPunchAdmin.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace HandPunchAdmin.Tests
{
    /// <summary>
    /// Answers the view models' dialogs as a user would, and tells when their work is done: the
    /// busy overlay hidden as often as it was shown.
    /// </summary>
    class TestDialogService : IDialogService
    {
        private readonly ManualResetEventSlim _Idle = new ManualResetEventSlim(true);
        private int _Busy;
        public readonly List<string> Messages = new List<string>();
        public bool Confirm = true;
        public string SaveFile = "";
        public Action BusyCancel;

        /// <summary>
        /// Runs a command with no synchronization context, so that its awaits go on off this thread.
        /// </summary>
        public void Start(Action execute)
        {
            _Idle.Reset();
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try { execute(); }
            finally { SynchronizationContext.SetSynchronizationContext(context); }
        }

        public void WaitIdle()
        {
            Assert.True(_Idle.Wait(30000), "the command did not end");
        }

        public void Run(Action execute)
        {
            Start(execute);
            WaitIdle();
        }

        public void ShowBusy() { ShowBusy("", null); }
        public void ShowBusy(string content, Action cancel) { BusyCancel = cancel; Interlocked.Increment(ref _Busy); }
        public void HideBusy() { if (Interlocked.Decrement(ref _Busy) == 0) _Idle.Set(); }
        public void ShowError(string title, string text) { lock (Messages) Messages.Add("Error: " + text); }
        public void ShowInfo(string title, string text) { lock (Messages) Messages.Add("Info: " + text); }
        public void ShowWarning(string title, string text) { lock (Messages) Messages.Add("Warning: " + text); }
        public bool ShowConfirmation(string title, string text) { return Confirm; }
        public string ShowSaveFileDialog() { return SaveFile; }
    }

    /// <summary>
    /// Creates the windows' view models where the windows would.
    /// </summary>
    class TestNavigationService : INavigationService
    {
        public Func<AddUserViewModel> NewAddUser;
        public Func<HandTemplateComparisonViewModel> NewComparison;
        public AddUserViewModel AddUser;
        public HandTemplateComparisonViewModel Comparison;

        public void InitiateAddNewUserForm() { AddUser = NewAddUser(); }
        public void OpenAddNewUserForm() { }
        public void CloseAddNewUserForm() { }
        public void InitiateHandTemplateComparisonForm() { Comparison = NewComparison(); }
        public void OpenHandTemplateComparisonForm() { }
        public void CloseHandTemplateComparisonForm() { }
    }
}
