/*
 * Displays a reader's identity, capacity and calibration details, and lets the user recalibrate it
 * and change its threshold. DownloadInfoData copies every field from one device query into
 * bindable properties and records the threshold as a baseline. SaveDeviceThresholdCommand is
 * enabled only while the edited threshold is non-null and differs from that baseline. Calibration
 * and threshold changes each ask for confirmation first. Every device call shows a busy indicator,
 * reports any exception through the dialog service and hides the indicator in a finally block.
 */
using HandPunchAdmin.Services;
using Galderex.Common.Services;
using Galderex.Devices.RSI;
using Galderex.Devices.RSI.Devices;
using System;
using System.Linq;
using System.Windows;
using TimeClockAdmin.Common;

namespace HandPunchAdmin.ViewModels
{
	public class DeviceInfoViewModel : TimeClockAdminViewModelBase
	{
		private IDeviceDataService _DataService;
		private NLog.ILogger _Logger;
		private IDialogService _DialogService;
		private INavigationService _NavigationService;

		private string _DeviceModel;
		public string DeviceModel
		{
			get { return _DeviceModel; }
			set { Set(() => DeviceModel, ref _DeviceModel, value); }
		}

		private string _SerialNumber;
		public string SerialNumber
		{
			get { return _SerialNumber; }
			set { Set(() => SerialNumber, ref _SerialNumber, value); }
		}

		private string _EPROMVersion;
		public string EPROMVersion
		{
			get { return _EPROMVersion; }
			set { Set(() => EPROMVersion, ref _EPROMVersion, value); }
		}

		private string _MemorySize;
		public string MemorySize
		{
			get { return _MemorySize; }
			set { Set(() => MemorySize, ref _MemorySize, value); }
		}

		private string _AdapterType;
		public string AdapterType
		{
			get { return _AdapterType; }
			set { Set(() => AdapterType, ref _AdapterType, value); }
		}

		private string _BaudRate;
		public string BaudRate
		{
			get { return _BaudRate; }
			set { Set(() => BaudRate, ref _BaudRate, value); }
		}

		/// <summary>
		/// The four count fields start as empty strings so the view shows blanks before the first
		/// download; the other text fields start as null.
		/// </summary>
		private string _TotalUsers = "";
		public string TotalUsers
		{
			get { return _TotalUsers; }
			set { Set(() => TotalUsers, ref _TotalUsers, value); }
		}

		private string _MaximumUsers = "";
		public string MaximumUsers
		{
			get { return _MaximumUsers; }
			set { Set(() => MaximumUsers, ref _MaximumUsers, value); }
		}

		private string _TotalLogs = "";
		public string TotalLogs
		{
			get { return _TotalLogs; }
			set { Set(() => TotalLogs, ref _TotalLogs, value); }
		}

		private string _MaximumLogs = "";
		public string MaximumLogs
		{
			get { return _MaximumLogs; }
			set { Set(() => MaximumLogs, ref _MaximumLogs, value); }
		}

		private string _CalibrationData;
		public string CalibrationData
		{
			get { return _CalibrationData; }
			set { Set(() => CalibrationData, ref _CalibrationData, value); }
		}

		private bool _IsCalibrationRequired;
		public bool IsCalibrationRequired
		{
			get { return _IsCalibrationRequired; }
			set { Set(() => IsCalibrationRequired, ref _IsCalibrationRequired, value); }
		}

		/// <summary>
		/// Threshold as last read from or written to the device; the save command compares
		/// DeviceThreshold against it.
		/// </summary>
		private int? _DeviceThresholdOrigional;

		private int? _DeviceThreshold;
		public int? DeviceThreshold
		{
			get { return _DeviceThreshold; }
			set
			{
				// Equal nullable values, including two nulls, end the setter without a
				// notification.
				if (_DeviceThreshold == value)
					return;
				_DeviceThreshold = value;
				RaisePropertyChanged(() => DeviceThreshold);
			}
		}

		#region Commands

		/// <summary>
		/// Executes: Performs all actions necessary to calibrate the reader; Notifies user of success/warnings/errors
		/// CanExecute: Always true
		/// </summary>
		private GalaSoft.MvvmLight.CommandWpf.RelayCommand _CalibrateDeviceCommand;
		public GalaSoft.MvvmLight.CommandWpf.RelayCommand CalibrateDeviceCommand
		{
			get
			{
				return _CalibrateDeviceCommand
				?? (_CalibrateDeviceCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(
					async () =>
					{
						// Declining returns before the busy indicator is shown, so nothing is sent
						// to the device.
						bool isCalibrate = _DialogService.ShowConfirmation("Calibration", "Are you sure you want to calibrate your device?");
						if (!isCalibrate)
							return;

						_DialogService.ShowBusy();
						try
						{
							// The returned result both fills the calibration text and decides,
							// through isAcceptable, whether the out-of-range warning is needed.
							var cal = await _DataService.CalibrateAsync();
							CalibrationData = cal.ToString();
							// An acceptable result clears the flag, so a good calibration also
							// removes the warning state left by an earlier one.
							IsCalibrationRequired = !cal.isAcceptable();
						}
						catch (Exception ex)
						{
							// A failed calibration gave no exposure, so no out-of-range warning.
							IsCalibrationRequired = false;
							_DialogService.ShowError("Device Error", "Some error occured while retrieving device information.\n " + ex.Message);
						}
						finally
						{
							_DialogService.HideBusy();
						}

						// Checked after the finally block, so the warning appears only once the
						// busy indicator is gone; a failed calibration leaves the flag false.
						if (IsCalibrationRequired)
						{
							_DialogService.ShowWarning("Calibration", "Calibration exposure value is out of range.  It should be between 90 and 130.  Someone might have placed hand in the HandPunch during calibration process.  Try to calibrate again.  If result is the same, it is an indication that something might be wrong with the reader's camera.");
						}
					},
					() => true));
			}
		}

		/// <summary>
		/// Executes: Saves the DeviceThreshold displayed in the ViewModel; Notifies user of errors
		/// CanExecute: Returns true when Threshold != OriginalThreshold
		/// </summary>
		private GalaSoft.MvvmLight.CommandWpf.RelayCommand _SaveDeviceThresholdCommand;
		public GalaSoft.MvvmLight.CommandWpf.RelayCommand SaveDeviceThresholdCommand
		{
			get
			{
				return _SaveDeviceThresholdCommand
				?? (_SaveDeviceThresholdCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(
					async () =>
					{
						// The confirmation comes before the busy indicator, and declining leaves
						// both the edited value and the baseline unchanged.
						bool proceed = _DialogService.ShowConfirmation("WARNING: Changing Threshold", "WARNING: Changing threshold value may affect identification of all users in your HandPunch.  Are you sure you want to continue?");
						if (!proceed)
							return;
						_DialogService.ShowBusy();
						try
						{
							// CanExecute guarantees DeviceThreshold is non-null here. The saved
							// value becomes the baseline, so the command is disabled until it changes.
							await _DataService.SetThreshold(DeviceThreshold.Value);
							_DeviceThresholdOrigional = DeviceThreshold;
						}
						catch (Exception ex)
						{
							_DialogService.ShowError("Device Error", "Some error occured while retrieving device information.\n " + ex.Message);
						}
						finally
						{
							_DialogService.HideBusy();
						}
					},
					() => DeviceThreshold != null && DeviceThreshold != _DeviceThresholdOrigional));
			}
		}


		/// <summary>
		/// Executes: Loads information from the hand punch device; Notifies user of any errors
		/// CanExecute: Always true
		/// </summary>
		private GalaSoft.MvvmLight.CommandWpf.RelayCommand _DownloadInfoData;
		/// <summary>
		/// Built without a CanExecute delegate, so the command is always enabled.
		/// </summary>
		public GalaSoft.MvvmLight.CommandWpf.RelayCommand DownloadInfoData
		{
			get
			{
				return _DownloadInfoData
				?? (_DownloadInfoData = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(
					async () =>
					{
						_DialogService.ShowBusy();
						try
						{
							// Fields are assigned only after the query returns, so a failed
							// download leaves the previous values on screen.
							var result = await _DataService.GetDeviceInfoAsync();

							DeviceModel = result.Model;
							SerialNumber = result.SerialNumber;
							EPROMVersion = result.EPROMVersion;
							MemorySize = result.MemorySize;
							AdapterType = result.AdapterType;
							BaudRate = result.BaudRate;
							TotalUsers = result.TotalUsers;
							MaximumUsers = result.MaximimUsers;
							TotalLogs = result.TotalLogs;
							MaximumLogs = result.MaximumLogs;
							DeviceThreshold = result.Treshold;
							CalibrationData = result.CalibrationData;
							// The threshold is assigned before the baseline, so after a download
							// the two match and the save command stays disabled until the user
							// edits the value.
							_DeviceThresholdOrigional = DeviceThreshold;
						}
						catch (Exception ex)
						{
							_DialogService.ShowError("Device Error", "Some error occured while retrieving device information.\n " + ex.Message);
						}
						finally
						{
							_DialogService.HideBusy();
						}
					}));
			}
		}
		#endregion

		//Constructor for MVVMLight
		public DeviceInfoViewModel(IDeviceDataService dataService, NLog.ILogger logger, IDialogService dialogService, INavigationService navigationService)
		{
			_DataService = dataService;
			_Logger = logger;
			_DialogService = dialogService;
			_NavigationService = navigationService;

			// The designer shows the calibration-required state; at run time the flag starts false
			// until a calibration returns an unacceptable result.
			if (IsInDesignMode)
			{
				IsCalibrationRequired = true;
			}
			else
			{
				IsCalibrationRequired = false;
			}
		}
	}
}
