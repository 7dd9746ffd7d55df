using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Galderex.Common.Services;
using HandPunchAdmin.DTO;
using HandPunchAdmin.Services;
using System.Collections.ObjectModel;
using System.Threading;
using TimeClockAdmin.Common;

namespace HandPunchAdmin.ViewModels
{
    /// <summary>
    /// The hand-comparison window: collects the results that the data service hands on, and can
    /// cancel the comparison with the token source the users screen sends.
    /// </summary>
    public class HandTemplateComparisonViewModel : TimeClockAdminViewModelBase
    {
        private readonly IDeviceDataService _DataService;
        private readonly NLog.ILogger _Logger;
        private readonly IDialogService _DialogService;
        private readonly INavigationService _NavigationService;
        /// <summary>
        /// Null until the users screen sends a source. Cancel does nothing before then.
        /// </summary>
        private CancellationTokenSource _Cancellation;

        public ObservableCollection<HandComparison> Results { get; private set; }

        private string _Status = "Comparing hand templates ...";
        public string Status
        {
            get { return _Status; }
            set { Set(() => Status, ref _Status, value); }
        }

        public RelayCommand CancelCommand { get; private set; }
        public RelayCommand CloseCommand { get; private set; }

        public HandTemplateComparisonViewModel(IDeviceDataService dataService, NLog.ILogger logger, IDialogService dialogService, INavigationService navigationService)
        {
            _DataService = dataService;
            _Logger = logger;
            _DialogService = dialogService;
            _NavigationService = navigationService;
            Results = new ObservableCollection<HandComparison>();

            // Registered in the constructor, so the window must exist before the messages are
            // sent.
            Messenger.Default.Register<CancellationTokenSource>(this, Tokens.HandComparisonToken, source => _Cancellation = source);
            // Each result is appended. Nothing here clears Results.
            Messenger.Default.Register<HandComparison>(this, Tokens.HandComparisonResultAdded, result => Results.Add(result));
            Messenger.Default.Register<string>(this, Tokens.HandComparisonResult, status => Status = status);

            CancelCommand = new RelayCommand(() => { if (_Cancellation != null) _Cancellation.Cancel(); });
            CloseCommand = new RelayCommand(() =>
            {
                // Cancels first so the comparison stops before Cleanup runs and the window closes.
                CancelCommand.Execute(null);
                Cleanup();
                _NavigationService.CloseHandTemplateComparisonForm();
            });
        }
    }
}
