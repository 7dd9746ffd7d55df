/*
 * Shows and edits a reader's clock and display formats while also showing the local clock. A
 * one-second timer advances both the local time and the last device time read, so the screen keeps
 * ticking without polling the device. A pull from the device stores the date format and 24-hour
 * flag twice: once as the edited value and once as a baseline. Each format upload command is
 * enabled only while its edited value differs from that baseline. Every device call shows a busy
 * indicator, reports any exception through the dialog service and hides the indicator in a finally
 * block.
 */
using HandPunchAdmin.DTO;
using HandPunchAdmin.Services;
using Galderex.Common.Services;
using Galderex.Devices.RSI.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using TimeClockAdmin.Common;

namespace HandPunchAdmin.ViewModels
{
	public class DeviceDateTimeViewModel : TimeClockAdminViewModelBase
	{
		/// <summary>
		/// Created and started only outside design mode; its Elapsed handler runs on a thread-pool
		/// thread, not the UI thread.
		/// </summary>
		private Timer _DeviceTimer;
		/// <summary>
		/// Guards DeviceDateAndTime between the timer thread and the command handlers; Monitor
		/// locks are reentrant, so the setter's lock taken inside the tick's lock does not
		/// deadlock.
		/// </summary>
		private readonly object _DeviceTimeLock = new object();
		private IDeviceDataService _DataService;
		private NLog.ILogger _Logger;
		private IDialogService _DialogService;
		private INavigationService _NavigationService;

		private List<RSIDateFormat> _DateFormatList;
		public List<RSIDateFormat> DateFormatList
		{
			get { return _DateFormatList; }
			private set
			{
				_DateFormatList = value;
				RaisePropertyChanged(() => DateFormatList);
			}
		}

		/// <summary>
		/// Null until a pull succeeds, and SetDeviceDateAndTimeCommand stays disabled while it is
		/// null.
		/// </summary>
		private DateTime? _DeviceDateAndTime;
		public DateTime? DeviceDateAndTime
		{
			get { return _DeviceDateAndTime; }
			set
			{ lock (_DeviceTimeLock) Set(() => DeviceDateAndTime, ref _DeviceDateAndTime, value); }
		}

		/// <summary>
		/// Baseline of the format last read from or written to the device;
		/// SetDeviceDateFormatCommand compares the edited DateFormat against it.
		/// </summary>
		private RSIDateFormat _DateFormatOriginal;
		private RSIDateFormat _DateFormat;
		public RSIDateFormat DateFormat
		{
			get { return _DateFormat; }
			set
			{
				// Skips the change notification when == reports the same value.
				if (_DateFormat == value)
					return;
				_DateFormat = value;
				RaisePropertyChanged(() => DateFormat);
			}
		}

		/// <summary>
		/// Baseline for the 24-hour flag, kept the same way as _DateFormatOriginal and used by
		/// SetDeviceTimeFormatCommand.
		/// </summary>
		private bool? _TimeFormat24HoursOriginal;
		private bool? _TimeFormat24Hours;
		public bool? TimeFormat24Hours
		{
			get { return _TimeFormat24Hours; }
			set
			{ Set(() => TimeFormat24Hours, ref _TimeFormat24Hours, value); }
		}

		private DateTime _CurrentDateTime;
		public DateTime CurrentDateTime
		{
			get { return _CurrentDateTime; }
			set
			{
				Set(() => CurrentDateTime, ref _CurrentDateTime, value);
				// CurrentDateTimeString is computed, so bindings to it refresh only through this
				// extra notification.
				RaisePropertyChanged(() => CurrentDateTimeString);
			}
		}
		public string CurrentDateTimeString
		{
			// Twelve-hour display regardless of TimeFormat24Hours, e.g. 14:07:09 shows as 02:07:09
			// PM.
			get { return CurrentDateTime.ToString("MMM dd, yyyy hh:mm:ss tt"); }
		}

		#region Commands

		/// <summary>
		/// Executes: Loads date and time information from the hand punch device
		/// CanExecute: Always true
		/// </summary>
		private GalaSoft.MvvmLight.CommandWpf.RelayCommand _PullDeviceDateAndTimeCommand;
		public GalaSoft.MvvmLight.CommandWpf.RelayCommand PullDeviceDateAndTimeCommand
		{
			get
			{
				// Created on first access and cached, so every binding receives the same command
				// instance.
				return _PullDeviceDateAndTimeCommand
				?? (_PullDeviceDateAndTimeCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(
					async () =>
					{
						_DialogService.ShowBusy();
						try
						{
							var dateAndTime = await _DataService.GetDateAndTimeInfoAsync();
							// Both baselines are taken from the values just read, which disables
							// the two format upload commands until the user edits a field.
							DeviceDateAndTime = dateAndTime.DateAndTime;
							DateFormat = dateAndTime.DateFormat;
							_DateFormatOriginal = DateFormat;
							TimeFormat24Hours = dateAndTime.TimeFormat24;
							_TimeFormat24HoursOriginal = TimeFormat24Hours;
						}
						catch (Exception ex)
						{
							// Values are assigned only after the await returns, so a failed pull
							// leaves the previously shown values and baselines unchanged.
							_DialogService.ShowError("Connection Failed", "Error occurred during connection.  Unable to retrieve Date and Time information from the reader.  " + ex.Message);
						}
						finally
						{
							_DialogService.HideBusy();
						}
					},
					() => true));	//always enabled
			}
		}

		/// <summary>
		/// Executes: Saves the current DateAndTime information displayed in the ViewModel; Notifies user of errors
		/// CanExecute: Always true
		/// </summary>
		private GalaSoft.MvvmLight.CommandWpf.RelayCommand _SetCurrentDeviceDateAndTimeCommand;
		public GalaSoft.MvvmLight.CommandWpf.RelayCommand SetCurrentDeviceDateAndTimeCommand
		{
			get
			{
				return _SetCurrentDeviceDateAndTimeCommand
				?? (_SetCurrentDeviceDateAndTimeCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(
					() =>
					{
						// SetDateAndTimeAsync returns void, so this call returns at its first
						// await and any error is reported inside it rather than here.
						SetDateAndTimeAsync(CurrentDateTime);
					},
					() => true));	//always enabled
			}
		}

		/// <summary>
		/// Executes: Saves the DeviceDateAndTime information displayed in the ViewModel; Notifies user of errors
		/// CanExecute: Returns true when DeviceDateAndTime != null
		/// </summary>
		private GalaSoft.MvvmLight.CommandWpf.RelayCommand _SetDeviceDateAndTimeCommand;
		public GalaSoft.MvvmLight.CommandWpf.RelayCommand SetDeviceDateAndTimeCommand
		{
			get
			{
				return _SetDeviceDateAndTimeCommand
				?? (_SetDeviceDateAndTimeCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(
					() =>
					{
						SetDateAndTimeAsync(DeviceDateAndTime);
					},
					() => DeviceDateAndTime != null));
			}
		}
		/// <summary>
		/// Used by both set commands; on success the time returned by the device replaces
		/// DeviceDateAndTime, and the timer keeps advancing it from there.
		/// </summary>
		private async void SetDateAndTimeAsync(DateTime? dateTime)
		{
			_DialogService.ShowBusy();
			try
			{
				// A null goes through the same catch as a device failure, so it ends in an error
				// dialog rather than an unhandled exception.
				if (dateTime == null)
					throw new Exception("DeviceDateAndTime should not be null");

				// Rebuilding from components drops fractions of a second and the Kind, e.g.
				// 10:15:30.750 becomes 10:15:30.000 with Kind Unspecified.
				DateTime newDateTime =
					new DateTime(
						dateTime.Value.Year,
						dateTime.Value.Month,
						dateTime.Value.Day,
						dateTime.Value.Hour,
						dateTime.Value.Minute,
						dateTime.Value.Second);
				var dateAndTime = await _DataService.SetDateAndTimeAsync(newDateTime);
				DeviceDateAndTime = dateAndTime;
			}
			catch (Exception ex)
			{
				_DialogService.ShowError("Connection Failed", "Error occurred during connection.  Unable to retrieve Date and Time information from the reader.  " + ex.Message);
			}
			finally
			{
				_DialogService.HideBusy();
			}
		}


		/// <summary>
		/// Executes: Uploads the DateFormat to the device
		/// CanExecute: Returns true when DateFormat != null and it differs from the loaded value
		/// </summary>
		private GalaSoft.MvvmLight.CommandWpf.RelayCommand _SetDeviceDateFormatCommand;
		public GalaSoft.MvvmLight.CommandWpf.RelayCommand SetDeviceDateFormatCommand
		{
			get
			{
				// Enabled only when DateFormat is set and differs from the baseline; before any
				// pull the baseline is null, so choosing any format enables it.
				return _SetDeviceDateFormatCommand
				?? (_SetDeviceDateFormatCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(
					async () =>
					{
						_DialogService.ShowBusy();
						try
						{
							if (DateFormat == null)
								throw new Exception("DateFormat cannot be null");
							await _DataService.SetDateFormat(DateFormat);
							// The baseline moves only after the upload succeeds, so a failed
							// upload leaves the command enabled for another attempt.
							_DateFormatOriginal = DateFormat;
						}
						catch (Exception ex)
						{
							_DialogService.ShowError("Connection Failed", "Error occurred during connection.  Unable to retrieve Date and Time information from the reader.  " + ex.Message);
						}
						finally
						{
							_DialogService.HideBusy();
						}
					},
					() => DateFormat != null && _DateFormatOriginal != DateFormat));
			}
		}

		/// <summary>
		/// Executes: Uploads the TimeFormat24Hrs to the device
		/// CanExecute: Returns true when TimeFormat24Hrs != null and it differs from the loaded value
		/// </summary>
		private GalaSoft.MvvmLight.CommandWpf.RelayCommand _SetDeviceTimeFormatCommand;
		public GalaSoft.MvvmLight.CommandWpf.RelayCommand SetDeviceTimeFormatCommand
		{
			get
			{
				return _SetDeviceTimeFormatCommand
				?? (_SetDeviceTimeFormatCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(
					async () =>
					{
						_DialogService.ShowBusy();
						try
						{
							if (TimeFormat24Hours == null)
								throw new Exception("TimeFormat24Hours cannot be null");
							// Null was rejected just above, so Value cannot throw here; the
							// baseline then moves only on success, as for the date format.
							await _DataService.Set24HrFormat(TimeFormat24Hours.Value);
							_TimeFormat24HoursOriginal = TimeFormat24Hours;
						}
						catch (Exception ex)
						{
							_DialogService.ShowError("Connection Failed", "Error occurred during connection.  Unable to retrieve Date and Time information from the reader.  " + ex.Message);
						}
						finally
						{
							_DialogService.HideBusy();
						}
					},
					() => TimeFormat24Hours != null && _TimeFormat24HoursOriginal != TimeFormat24Hours));
			}
		}
		#endregion

		//Constructor for MVVMLight
		public DeviceDateTimeViewModel(IDeviceDataService dataService, NLog.ILogger logger, IDialogService dialogService, INavigationService navigationService)
		{
			_DataService = dataService;
			_Logger = logger;
			_DialogService = dialogService;
			_NavigationService = navigationService;
			// The format choices are read from the data service once, at construction.
			DateFormatList = _DataService.DateFormatList;

			// In the designer a fixed placeholder time is shown and no timer runs.
			if (IsInDesignMode)
			{
				DeviceDateAndTime = DateTime.MinValue;
			}
			else
			{
				CurrentDateTime = DateTime.Now;
				// The interval is in milliseconds, so the handler fires about once a second.
				_DeviceTimer = new System.Timers.Timer(interval: 1000);
				_DeviceTimer.Elapsed += _DeviceTimer_Elapsed;
				_DeviceTimer.Start();
			}
		}

		/// <summary>
		/// Runs once per tick on a thread-pool thread and updates both clocks.
		/// </summary>
		private void _DeviceTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// The local clock reads the system clock on each tick, so a delayed tick adds no drift.
			CurrentDateTime = DateTime.Now;

			//label is displayed based on DeviceDateAndTime so it needs to be updated as well; the
			//lock keeps a device time loaded meanwhile from being overwritten by the old one
			lock (_DeviceTimeLock)
				if (DeviceDateAndTime.HasValue)
					DeviceDateAndTime = DeviceDateAndTime.Value.AddSeconds(1);
		}
	}
}
