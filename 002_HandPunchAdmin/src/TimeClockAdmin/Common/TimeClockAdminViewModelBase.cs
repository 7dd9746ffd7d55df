/*
 * Runs caller-supplied work on BackgroundWorker threads, with an optional completion handler and
 * argument. DoWork_Completed can serve as that handler to hide the busy overlay by sending false
 * under the "Busy" token once the work ends.
 */
using System.ComponentModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;


namespace TimeClockAdmin.Common
{
    /// <summary>
    /// Responsible for running Background workers, as well as for sending Busy overlay message to MainWIndow
    /// </summary>
    public class TimeClockAdminViewModelBase : ViewModelBase
    {
        public void RunInSepparateThread(DoWorkEventHandler doWork)
        {
            BackgroundWorker work = new BackgroundWorker();
            work.DoWork += doWork;
            work.RunWorkerAsync();
        }

        /// <summary>
        /// A call that passes only doWork and workComplete binds to the overload below, not this
        /// one, because C# prefers the candidate that needs no default values for optional
        /// parameters.
        /// </summary>
        public void RunInSepparateThread(DoWorkEventHandler doWork, RunWorkerCompletedEventHandler workComplete,
            object argument = null)
        {
            BackgroundWorker work = new BackgroundWorker {WorkerSupportsCancellation = true};
            work.DoWork += doWork;
            // When RunWorkerAsync is called from the UI thread, RunWorkerCompleted is raised back
            // on that thread, so the handler can update bound state.
            work.RunWorkerCompleted += workComplete;
            work.RunWorkerAsync(argument);
        }

        public void RunInSepparateThread(DoWorkEventHandler doWork, RunWorkerCompletedEventHandler workComplete)
        {
            BackgroundWorker work = new BackgroundWorker();
            work.DoWork += doWork;
            work.RunWorkerCompleted += workComplete;
            work.RunWorkerAsync();
        }

        protected void DoWork_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only recipients registered for bool messages with the "Busy" token receive this.
            Messenger.Default.Send(false, "Busy"); // hide busy overlay
        }

        protected delegate void DoWork();
    }
}
