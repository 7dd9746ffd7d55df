/*
 * Backs the add-user form: it wraps a new device user record, exposes its fields for binding with
 * range and uniqueness adjustments, and writes the record to the device on confirm. The
 * constructor sets defaults and subscribes to a list of IDs already in use, sent through the MVVM
 * Light messenger on the UsedIds token. Each list it receives moves the ID upward past any taken
 * value. AddCommand awaits the device write, then broadcasts the record on the AddNewUser token,
 * drops the subscription and closes the form; CancelCommand closes and unsubscribes without
 * writing.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using HandPunchAdmin.DTO;
using HandPunchAdmin.Models;
using HandPunchAdmin.Services;
using Galderex.Common.Services;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using TimeClockAdmin.Common;

namespace HandPunchAdmin.ViewModels
{
    public class AddUserViewModel : TimeClockAdminViewModelBase
    {
        private HandPunchAdmin.Services.IDeviceDataService _DataService;
        private NLog.ILogger _Logger;
        private Galderex.Common.Services.IDialogService _DialogService;
        private HandPunchAdmin.Services.INavigationService _NavigationService;

        /// <summary>
        /// IDs already taken, as last received on the UsedIds token; null until the first message
        /// arrives, and while it stays null the UserID setter accepts any value.
        /// </summary>
        private IEnumerable<long> _UsedIds;

        #region << Commands >>

        private RelayCommand _AddCommand;

        public RelayCommand AddCommand
        {
            get
            {
                // Created once on first read and then reused; the can-execute delegate always
                // returns true, so the button is never disabled.
                return _AddCommand ?? (_AddCommand = new RelayCommand(
                        async () =>
                        {
                            _DialogService.ShowBusy();
                            try
                            {
                                // If the device write throws, the steps after it are skipped, so
                                // the form stays open and no AddNewUser message is sent.
                                await _DataService.AddDeviceUserAsync(DeviceUser);
                                DeviceUser.MakeBackup();
                                // Sent only after the device accepted the user, so listeners never
                                // receive a user that failed to save.
                                Messenger.Default.Send<DeviceUserModel>(DeviceUser, Tokens.AddNewUser);
                                // The subscription is dropped before closing so a later UsedIds
                                // message cannot reach this form after it is gone; CancelCommand
                                // does the same.
                                Messenger.Default.Unregister<IEnumerable<long>>(this, Tokens.UsedIds);
                                _NavigationService.CloseAddNewUserForm();
                            }
                            catch (Exception ex)
                            {
                                // The exception text is appended to the dialog message; HideBusy
                                // in finally runs on both success and failure.
                                _DialogService.ShowError("Device Error", "Error occured while adding user to device. " + ex.Message);
                            }
                            finally
                            {
                                _DialogService.HideBusy();
                            }
                        },() =>{return true;}));                
            }
        }

        private RelayCommand _CancelCommand;

        public RelayCommand CancelCommand
        {
            get
            {
                return _CancelCommand ?? (_CancelCommand = new RelayCommand(
                    () => 
                    {
                        _NavigationService.CloseAddNewUserForm();
                        Messenger.Default.Unregister<IEnumerable<long>>(this, Tokens.UsedIds);
                    }));
            }
        }
        #endregion

        #region << Properties >>

        private bool _isBusy;

        public bool isBusy
        {
            get { return _isBusy; }
            private set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                RaisePropertyChanged("isBusy");
            }
        }

        public DeviceUserModel DeviceUser { get; private set; }

        public long UserID
        {
            get
            {
                return DeviceUser.ID;
            }
            set
            {
                // Resolves a clash by stepping one at a time in the direction of the edit: with ID
                // 5 and used {6,7}, typing 6 tries 6, then 7, then stops at 8. With ID 5 and used
                // {4}, typing 4 tries 4 and settles on 3. A value equal to the current ID counts
                // as downward.
                long newID = value;
                long oldID = DeviceUser.ID;

                long usedId = 0;
                while (true)
                {
                    usedId = 0;
                    if (_UsedIds != null && _UsedIds.Count() > 0)
                    {
                        // FirstOrDefault returns 0 when nothing matches, so only a positive match
                        // counts as taken; 0 and negative values are never treated as used.
                        usedId = _UsedIds.FirstOrDefault((u) => { return u == newID; });
                    }

                    if (usedId > 0)
                    {
                        if (newID > oldID)
                        {
                            newID++;
                        }
                        else
                        {
                            newID--;
                        }
                    }
                    else
                    {
                        break;
                    }
                }


                // Stepping down can reach 0, for example ID 2 with used {1} and the user typing 1;
                // the edit is then dropped and the old ID kept.
                if (newID == 0) newID = oldID;
                DeviceUser.ID = newID;
                RaisePropertyChanged(() => UserID);
            }
        }

        public string UserName
        {
            get {return DeviceUser.Name;}
            set { DeviceUser.Name = value; }
        }
        /// <summary>
        /// Set from outside; nothing in this class reads it.
        /// </summary>
        public bool UserNameModifiable { get; set; }

        public int AccessLevel
        {
            get { return DeviceUser.Privilege; }
            set { DeviceUser.Privilege = value; }
        }

        public int Threshold
        {
            get { return DeviceUser.Threshold; }
            set
            {
                // Values under 30 snap to a boundary according to the direction of the change.
                // From 30, typing 29 gives 0. From 0, typing 5 gives 30. Values of 30 or more are
                // kept as typed. A value under 30 that equals the current one also falls through
                // and is stored unchanged.
                if (value < 30 && value < DeviceUser.Threshold) DeviceUser.Threshold = 0;
                else if (value < 30 && value > DeviceUser.Threshold) DeviceUser.Threshold = 30;
                else
                    DeviceUser.Threshold = value;

                RaisePropertyChanged(() => Threshold);
            }
        }

        public int TimeZone
        {
            get { return DeviceUser.TimeZone; }
            set
            {
                DeviceUser.TimeZone = value;
            }
        }

        public List<DeviceUserPrivilege> AccessLevelList { get; set; }

        #endregion

        public AddUserViewModel(HandPunchAdmin.Services.IDeviceDataService dataService, NLog.ILogger logger, IDialogService dialogService, HandPunchAdmin.Services.INavigationService navigationService)
        {
            _DataService = dataService;
            _Logger = logger;
            _DialogService = dialogService;
            _NavigationService = navigationService;

            // Taken from the data service so the form offers the same access-level choices as the
            // rest of the program.
            AccessLevelList = _DataService.AccessLevelList;

            if (IsInDesignMode)
            {
                //Code runs in Blend
                DeviceUser = new DeviceUserModel(new Galderex.Devices.RSI.Users.RSIUser(1, "Name 1", true, true, 0, new Galderex.Devices.RSI.Users.RSIPrivilege(Galderex.Devices.Users.RSIPrivilegeTypes.None), 0, new Galderex.Devices.RSI.Users.RSITemplate("1-2-3-4-5-6-7-8-9")));
                return;
            }

            // Defaults go through the property setters, so the threshold rule and change
            // notifications apply to them too.
            DeviceUser = new DeviceUserModel(new Galderex.Devices.RSI.Users.RSIUser());
            AccessLevel = (int)Galderex.Devices.Users.RSIPrivilegeTypes.None;
            Threshold = 0;
            TimeZone = 0;

            // Runs before any used-ID list has arrived, so the setter accepts 1 without checking
            // it.
            UserID = 1;
            
            Messenger.Default.Register<IEnumerable<long>>(this, Tokens.UsedIds, (ids) => 
                { 
                    _UsedIds = ids;
                    // Each increment goes through the UserID setter, which steps further up past
                    // taken IDs. With used {1,2,3} and ID 1, this ends at 4.
                    while (_UsedIds.Contains(UserID))
                    {
                        UserID++;
                    }
                    
                });
            
        }

        #region << Destructors >>

        public override void Cleanup()
        {
            // Drops the user record on cleanup; any binding that reads UserID or the other wrapped
            // properties after this will fail.
            DeviceUser = null;
            base.Cleanup();
        }

        #endregion
    }
}
