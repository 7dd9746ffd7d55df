using GalaSoft.MvvmLight.CommandWpf;
using Galderex.Common.Services;
using Galderex.Devices.Connections;
using HandPunchAdmin.Services;
using System;
using TimeClockAdmin.Common;

namespace HandPunchAdmin.ViewModels
{
    /// <summary>
    /// The connection screen: a serial port or a network host and port, the reader's address and
    /// the timeout; connecting hands the connection to the data service and tests it.
    /// </summary>
    public class DeviceConnectionViewModel : TimeClockAdminViewModelBase
    {
        private readonly IDeviceDataService _DataService;
        private readonly NLog.ILogger _Logger;
        private readonly IDialogService _DialogService;
        private readonly INavigationService _NavigationService;

        /// <summary>
        /// The screen starts on network, port 3001, COM1, address 0 and a 30-second timeout.
        /// </summary>
        private bool _IsNetwork = true;
        public bool IsNetwork
        {
            get { return _IsNetwork; }
            set { Set(() => IsNetwork, ref _IsNetwork, value); }
        }

        private int _SerialPort = 1;
        public int SerialPort
        {
            get { return _SerialPort; }
            set { Set(() => SerialPort, ref _SerialPort, value); }
        }

        private string _Host = "";
        public string Host
        {
            get { return _Host; }
            set { Set(() => Host, ref _Host, value); }
        }

        private int _Port = 3001;
        public int Port
        {
            get { return _Port; }
            set { Set(() => Port, ref _Port, value); }
        }

        private int _DeviceNumber;
        public int DeviceNumber
        {
            get { return _DeviceNumber; }
            set { Set(() => DeviceNumber, ref _DeviceNumber, value); }
        }

        /// <summary>
        /// Seconds to wait for the reader's reply.
        /// </summary>
        private int _ConnectionTimeout = 30;
        public int ConnectionTimeout
        {
            get { return _ConnectionTimeout; }
            set { Set(() => ConnectionTimeout, ref _ConnectionTimeout, value); }
        }

        private RelayCommand _ConnectCommand;
        public RelayCommand ConnectCommand
        {
            get
            {
                // Built on first read. The async lambda runs as async void, so the catch below is
                // what keeps a failure from escaping the command.
                return _ConnectCommand ?? (_ConnectCommand = new RelayCommand(async () =>
                {
                    // A new connection is built from the current fields on every connect. Edits
                    // made after connecting apply only on the next connect.
                    IConnection connection;
                    if (IsNetwork)
                        connection = new NetworkConnection { Host = Host, Port = Port, DeviceNumber = DeviceNumber, ConnectionTimeout = ConnectionTimeout };
                    else
                        connection = new SerialConnection { SerialPort = SerialPort, DeviceNumber = DeviceNumber, ConnectionTimeout = ConnectionTimeout };
                    // Set before the test so the service uses it. It stays set even when the test
                    // fails.
                    _DataService.Connection = connection;
                    _DialogService.ShowBusy();
                    try
                    {
                        await _DataService.TestConnectionAsync();
                        _DialogService.ShowInfo("Connection", "Connected to the reader.");
                    }
                    catch (Exception ex)
                    {
                        _Logger.Error(ex);
                        _DialogService.ShowError("Connection Failed", "Unable to connect to the reader.  " + ex.Message);
                    }
                    finally
                    {
                        // Runs only after the message box closes, because ShowInfo and ShowError
                        // block until then.
                        _DialogService.HideBusy();
                    }
                }));
            }
        }

        public DeviceConnectionViewModel(IDeviceDataService dataService, NLog.ILogger logger, IDialogService dialogService, INavigationService navigationService)
        {
            _DataService = dataService;
            _Logger = logger;
            _DialogService = dialogService;
            _NavigationService = navigationService;
        }
    }
}
