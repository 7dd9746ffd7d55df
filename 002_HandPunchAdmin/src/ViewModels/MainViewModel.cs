/*
 * Drives the main window: it shows the version string, wires the menu commands, and keeps one busy
 * overlay shared by all screens. Busy requests arrive as Busy messages on the Busy token. They are
 * counted, so nested show and hide pairs from different screens keep the overlay up until the last
 * one is hidden. On construction it first checks for a newer release, then registers the commands
 * and the busy handler, and finally clears the busy state that the field starts with.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using HandPunchAdmin.DTO;
using HandPunchAdmin.Models;
using HandPunchAdmin.Services;
using HandPunchAdmin.ViewModels;
using Galderex.Common.Services;
using Galderex.Devices;
using Galderex.Devices.Common;
using Galderex.Devices.RSI.Devices;
using Microsoft.Win32;
using NLog;
using System;
using TimeClockAdmin.Common;
using Galderex.AppUpdater;
using System.Reflection;
using System.Windows;

namespace HandPunchAdmin.ViewModels
{
    public class MainViewModel : TimeClockAdminViewModelBase
    {
        #region << Properties >>

        public string Version
        {
            get
            {
                Assembly versionAssembly = Assembly.GetExecutingAssembly();
                AssemblyName assemblyName = versionAssembly.GetName();
                return "Version " + assemblyName.Version.Major.ToString() + "." + assemblyName.Version.Minor.ToString() + "." + assemblyName.Version.Build.ToString() + "." + assemblyName.Version.Revision;
            }
        }

        /// <summary>
        /// Starts true so the overlay shows until the constructor finishes; in design mode the
        /// constructor returns early and it stays true.
        /// </summary>
        private bool _IsBusy = true;

        public bool IsBusy
        {
            get { return _IsBusy; }
            private set
            {
                if (_IsBusy == value) return;
                _IsBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        private bool _ShowBusyCancelButton;

        public bool ShowBusyCancelButton
        {
            get { return _ShowBusyCancelButton; }
            set 
            {
                if (_ShowBusyCancelButton == value) return;
                _ShowBusyCancelButton = value;
                RaisePropertyChanged(()=>ShowBusyCancelButton);
            }
        }


        private string _BusyContent = "Please wait .....";

        public string BusyContent
        {
            get { return _BusyContent; }
            set { Set(() => BusyContent, ref _BusyContent, value); }
        }


        #endregion

        #region << Commands >>

        public RelayCommand MenuExitCommand { get; private set; }

        public RelayCommand MenuViewHelpCommand { get; private set; }

        public RelayCommand MenuContactUsCommand { get; private set; }

        public RelayCommand MenuFeatureRequestCommand { get; private set; }

        public RelayCommand MenuReportBugCommand { get; private set; }

        public RelayCommand MenuAboutCommand { get; private set; }

        public RelayCommand MenuGetRawUserData { get; private set; }

        private RelayCommand _BusyCancelCommand;

        /// <summary>
        /// Runs whatever action the most recent show-busy message supplied, so Cancel acts on the
        /// latest operation that asked for the overlay.
        /// </summary>
        public RelayCommand BusyCancelCommand
        {
            get
            {
                return _BusyCancelCommand ?? (_BusyCancelCommand = new RelayCommand(
                    () => { _BusyCancelAction(); }
                    ));
            }
        }

        #endregion

        #region << Fields >>

        private HandPunchAdmin.Services.IDeviceDataService _DataService;
        private NLog.ILogger _Logger;
        private Galderex.Common.Services.IDialogService _DialogService;
        private HandPunchAdmin.Services.INavigationService _NavigationService;
        private Action _BusyCancelAction;
        /// <summary>
        /// Counts open busy requests: two shows and one hide leave 1, and the overlay stays up.
        /// </summary>
        private int _BusyCounter;

        #endregion

        public MainViewModel(HandPunchAdmin.Services.IDeviceDataService dataService, NLog.ILogger logger, IDialogService dialogService, HandPunchAdmin.Services.INavigationService navigationService)
        {
            _DataService = dataService;
            _Logger = logger;
            _DialogService = dialogService;
            _NavigationService = navigationService;

            if (IsInDesignMode) return;


            // Runs during construction and may block on a message box before any command exists.
            CheckForUpdate();

            MenuExitCommand = new RelayCommand(() => { OnMenuExitCommand(); });

            MenuViewHelpCommand = new RelayCommand(() => { OnMenuOpenLinkCommand(Properties.Resources.HelpLink); });
            MenuContactUsCommand = new RelayCommand(() => { OnMenuOpenLinkCommand(Properties.Resources.ContactUsLink); });
            MenuFeatureRequestCommand = new RelayCommand(() => { OnMenuOpenLinkCommand(Properties.Resources.FeatureRequestLink); });
            MenuReportBugCommand = new RelayCommand(() => { OnMenuOpenLinkCommand(Properties.Resources.FeatureRequestLink); });
            MenuAboutCommand = new RelayCommand(() => { OnMenuOpenLinkCommand(Properties.Resources.AboutLink); });
            MenuGetRawUserData = new RelayCommand(() => { OnMenuGetRawUserData(); });

            Messenger.Default.Register<Busy>(this, Tokens.Busy, (busy) =>
            {
                if (busy.ShowBusy)
                {
                    _BusyCounter++;
                }
                else
                {
                    _BusyCounter--;
                }

                // Any message that leaves the counter above zero, including a hide, applies its
                // own content, cancel button and cancel action. A hide from 2 down to 1 therefore
                // replaces the text with whatever that hide message carried.
                if (_BusyCounter == 0)
                {
                    IsBusy = false;
                }
                else if (_BusyCounter > 0)
                {
                    BusyContent = busy.Content;
                    ShowBusyCancelButton = busy.ShowCancel;
                    _BusyCancelAction = busy.CommandAction;
                    IsBusy = true;
                }
                else
                {
                    // Reached when more hides than shows arrive; the exception is thrown inside
                    // the messenger callback, and the counter has already gone negative.
                    throw new Exception("Busy Counter cannot be less than 0.");
                }
            });

            if (IsInDesignMode)
            {
                ShowBusyCancelButton = false;
                IsBusy = true;
            }
            else
            {
                ShowBusyCancelButton = false;
                // Clears the busy state set by the field default, now that construction is done.
                IsBusy = false;
            }
            BusyContent = "Please Wait ...";
        }

        private void OnMenuOpenLinkCommand(string link)
        {
            // Process.Start on a link string opens it with the shell's default handler, normally
            // the browser.
            System.Diagnostics.Process.Start(link);
        }

        private void OnMenuExitCommand()
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Saves the reader's raw user data to the file the user picks.
        /// </summary>
        private async void OnMenuGetRawUserData()
        {
            _DialogService.ShowBusy();
            try
            {
                // Data is read from the device before the save dialog opens, so a connection error
                // appears before the user is asked for a file.
                var data = await _DataService.GetRawUsersDataAsync();
                var file = _DialogService.ShowSaveFileDialog();
                // An empty path is taken to mean the dialog was cancelled, and nothing is written.
                if (file != "")
                {
                    using (var outputFile = new System.IO.StreamWriter(file))
                    {
                        await outputFile.WriteAsync(data);
                    }
                }
            }
            catch (Exception ex)
            {
                _DialogService.ShowError("Connection error", "Error occured while saving raw user data.\n\r" + ex.Message);
            }
            finally
            {
                _DialogService.HideBusy();
            }
        }

        /// <summary>
        /// Compares the running assembly version with the update source and offers to open the
        /// download link. Any error, such as no network, is swallowed so startup continues.
        /// </summary>
        private void CheckForUpdate()
        {
            try
            {
                Updater updater = new Updater(Properties.Resources.UpdateLink);
                Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                if (updater.isUpdateRequired(currentVersion))
                {
                    var message = MessageBox.Show("There is a newer version of HandPunch Admin.  Would you like to download it?", "New Update", MessageBoxButton.YesNo, MessageBoxImage.Information);
                    if (message == MessageBoxResult.Yes)
                        System.Diagnostics.Process.Start(updater.DownloadLink);
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
