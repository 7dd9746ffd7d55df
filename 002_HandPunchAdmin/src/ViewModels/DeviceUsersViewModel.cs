/*
 * View model for a screen that manages the users stored on a time clock device, reached through
 * IDeviceDataService. Users are downloaded into a DeviceUserModelList and can then be selected,
 * edited, added, imported, exported, deleted, uploaded, given a new hand template, or compared by
 * template. One handler is subscribed to PropertyChanged on each model that enters the list and
 * unsubscribed when it leaves. That handler re-raises the aggregate selection and modification
 * properties, whose getters also rewrite the button tooltips. Commands that talk to the device ask
 * for confirmation, show a busy indicator, await the service, report any exception through the
 * dialog service, and hide the busy indicator in a finally block.
 */
using System.Linq;
using HandPunchAdmin.Models;
using Galderex.Common.Services;
using Galderex.Devices.RSI;
using GalaSoft.MvvmLight.CommandWpf;
using System.IO;
using nlog = NLog;
using HandPunchAdmin.Services;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using HandPunchAdmin.DTO;
using System.Threading;
using Galderex.Devices.RSI.Users;
using TimeClockAdmin.Common;

namespace HandPunchAdmin.ViewModels
{
    /// <summary>
    /// Users that do not fit under the device's user limit are kept in the list in the
    /// NewExceedsLimit state and are cleared one by one as deletions free slots.
    /// </summary>
    public class DeviceUsersViewModel : TimeClockAdminViewModelBase
    {
        /// <summary>
        /// Every device call goes through this service: download, raw dump, update, delete, hand
        /// registration and template comparison.
        /// </summary>
        private readonly IDeviceDataService _DataService;
        private readonly nlog.ILogger _Logger;
        private readonly IDialogService _DialogService;
        private readonly INavigationService _NavigationService;
        /// <summary>
        /// Replaced as a whole on each download. Each model in it must carry
        /// DeviceUsers_DeviceUserPropertyChanged, or the aggregate properties stop following that
        /// user.
        /// </summary>
        private DeviceUserModelList _DeviceUsers;
        private DeviceUserModel _SelectedUser;
        /// <summary>
        /// Starts false and is set only after a successful download. It gates the add and import
        /// commands, and the export command together with a non-empty list.
        /// </summary>
        private bool _UsersDownloaded;
        /// <summary>
        /// Filled once in the constructor from the data service.
        /// </summary>
        private List<DeviceUserPrivilege> _AccessLevelList;
        /// <summary>
        /// The three tooltip fields are written only by the getters of IsAnyUserSelected,
        /// IsSingleUserSelected and IsAnyUserModified, so they change only when those getters are
        /// read.
        /// </summary>
        private string _DeleteUsersButtonTooltip;
        private string _UpdateUsersButtonTooltip;
        private string _RegisterHandTemplaceButtonTooltip;

        public DeviceUserModelList DeviceUsers
        {
            get { return _DeviceUsers; }
            set
            {
                Set(() => DeviceUsers, ref _DeviceUsers, value);
            }
        }

        public DeviceUserModel SelectedUser
        {
            get { return _SelectedUser; }
            set
            {
                Set(() => SelectedUser, ref _SelectedUser, value);
            }
        }

        public bool UsersDownloaded
        {
            get { return _UsersDownloaded; }
            set
            {
                if (_UsersDownloaded == value) return;
                _UsersDownloaded = value;
                RaisePropertyChanged(() => UsersDownloaded);
            }
        }

        /// <summary>
        /// True when at least one user has Selected set. A null list counts as no selection.
        /// Reading it also sets the delete button tooltip as a side effect.
        /// </summary>
        public bool IsAnyUserSelected
        {
            get
            {
                bool result = false;

                if (DeviceUsers == null)
                    result = false;
                else
                {
                    foreach (var user in DeviceUsers)
                    {
                        if (user.Selected)
                        {
                            result = true;
                            break;
                        }
                    }
                }

                // The getter updates the tooltip each time the binding re-reads it after
                // DeviceUsers_DeviceUserPropertyChanged raises this property.
                if (result)
                {
                    DeleteUsersButtonTooltip = "Delete selected users";
                }
                else
                {
                    DeleteUsersButtonTooltip = "Select user(s) to delete";
                }

                return result;
            }
        }

        /// <summary>
        /// True only when exactly one user is selected. For Selected flags [false, true, false] the
        /// second entry sets result true and the loop ends with true. For [true, true] the second
        /// selected entry resets result to false and breaks.
        /// </summary>
        public bool IsSingleUserSelected
        {
            get
            {
                bool result = false;

                if (DeviceUsers == null)
                    result = false;
                else
                {
                    // Marks that one selected user has already been seen, so a second selected
                    // user turns the result back to false.
                    bool notFirst = false;
                    foreach (var user in DeviceUsers)
                    {
                        if (user.Selected && notFirst)
                        {
                            result = false;
                            break;
                        }
                        if (user.Selected && !notFirst)
                        {
                            notFirst = true;
                            result = true;
                        }
                    }
                }

                if (result)
                {
                    RegisterHandTemplaceButtonTooltip = "Re-register hand template";
                }
                else
                {
                    RegisterHandTemplaceButtonTooltip = "Select ONLY one user to re-register hand template";
                }

                return result;
            }
        }

        /// <summary>
        /// Passes the list's own flag through without the null check the other aggregates make.
        /// </summary>
        public bool IsAllUsersSelected { get { return _DeviceUsers.IsAllUserSelected; } }

        /// <summary>
        /// True when any user's UserState is not Unchanged. It also serves as the can-execute of
        /// UpdateDeviceUsersCommand, so evaluating that command refreshes the update tooltip.
        /// </summary>
        public bool IsAnyUserModified
        {
            get
            {
                bool result = false;

                if (DeviceUsers == null)
                    result = false;
                else
                {
                    foreach (var user in DeviceUsers)
                    {
                        if (user.UserState != DeviceUserState.Unchanged)
                        {
                            result = true;
                            break;
                        }
                    }
                }

                if (result)
                {
                    UpdateUsersButtonTooltip = "Upload changes of all modified user(s)";
                }
                else
                {
                    UpdateUsersButtonTooltip = "None of the users were modified";
                }

                return result;
            }
        }

        /// <summary>
        /// Label for the context menu toggle, which is refreshed whenever a Selected change is
        /// re-raised.
        /// </summary>
        public string SelectAllContectMenuText
        {
            get
            {
                if (IsAllUsersSelected)
                    return "Unselect All";
                return "Select All";
            }
        }

        public List<DeviceUserPrivilege> AccessLevelList
        {
            get { return _AccessLevelList; }
            set
            {
                if (_AccessLevelList == value)
                    return;

                _AccessLevelList = value;
                RaisePropertyChanged(() => AccessLevelList);
            }
        }

        public string DeleteUsersButtonTooltip
        {
            get { return _DeleteUsersButtonTooltip; }
            set
            {
                // The equality check keeps the getters that assign the tooltips from raising a
                // notification on every read when the text has not changed.
                if (_DeleteUsersButtonTooltip == value)
                    return;

                _DeleteUsersButtonTooltip = value;
                RaisePropertyChanged(() => DeleteUsersButtonTooltip);
            }
        }

        public string UpdateUsersButtonTooltip
        {
            get { return _UpdateUsersButtonTooltip; }
            set
            {
                if (_UpdateUsersButtonTooltip == value)
                    return;

                _UpdateUsersButtonTooltip = value;
                RaisePropertyChanged(() => UpdateUsersButtonTooltip);
            }
        }

        public string RegisterHandTemplaceButtonTooltip
        {
            get { return _RegisterHandTemplaceButtonTooltip; }
            set
            {
                if (_RegisterHandTemplaceButtonTooltip == value)
                    return;

                _RegisterHandTemplaceButtonTooltip = value;
                RaisePropertyChanged(() => RegisterHandTemplaceButtonTooltip);
            }
        }

        // Create the public property to hide the button logic
        private RelayCommand _DownloadUsersCommand;
        /// <summary>
        /// Downloads the full user list and replaces the current one. On failure it offers to save
        /// the raw device data to a file instead.
        /// </summary>
        public RelayCommand DownloadUsersCommand
        {
            get { return _DownloadUsersCommand ?? (_DownloadUsersCommand = new RelayCommand(async () =>
            {_DialogService.ShowBusy();
            try
            {
                // Handlers are removed from the outgoing models so they no longer raise aggregate
                // updates on this view model once the list is replaced.
                if (DeviceUsers != null)
                    foreach (var user in DeviceUsers)
                        user.PropertyChanged -= DeviceUsers_DeviceUserPropertyChanged;
                // The list is replaced only if GetUsersAsync completes. On an exception the
                // previous list and its subscriptions were already detached but DeviceUsers still
                // refers to it.
                DeviceUsers = new DeviceUserModelList(await _DataService.GetUsersAsync());
                if (DeviceUsers != null)
                    foreach (var user in DeviceUsers)
                        user.PropertyChanged += DeviceUsers_DeviceUserPropertyChanged;
                // Set only on success, which enables the add and import commands and, when the
                // list has users, export.
                UsersDownloaded = true;
            }
            catch(System.Exception ex)
            {
                _DialogService.ShowError("Connection error", ("Error occured while downloading users from the device."+ "\n\r" + ex.Message));
                // The raw dump is offered only after a failed download, as a second device call.
                var generateLog = _DialogService.ShowConfirmation("Generate Log", "Would you like to save data to a log file?");

                if (generateLog)
                {
                    try
                    {
                        var data = await _DataService.GetRawUsersDataAsync();
                        if (data != null)
                        {
                            var result = _DialogService.ShowSaveFileDialog();
                            // An empty path is treated as a cancelled dialog. The early return
                            // still runs the outer finally, so the busy indicator is hidden.
                            if (result == "")
                                return;

                            using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(result))
                            {
                                await outputFile.WriteAsync(data);
                            }
                        }
                    }
                    catch (System.Exception exData)
                    {
                        _DialogService.ShowError("Connection error", "Error occured while saving raw user data.\n\r" + exData.Message);
                    }
                }
            }
            finally
            {
                _DialogService.HideBusy();
            }
            })); }
        }

        // Create the public property to hide the button logic
        private RelayCommand<DeviceUserModel> _DeleteSelectedUserCommand;
        public RelayCommand<DeviceUserModel> DeleteSelectedUserCommand
        {
            get
            {
                // Deletes a single user after confirmation and removes it from the local list.
                return _DeleteSelectedUserCommand ?? (_DeleteSelectedUserCommand = new RelayCommand<DeviceUserModel>(async (u) =>
                {
                    var conf = _DialogService.ShowConfirmation("Deleting user", $"Are you sure you want to delete user with ID {u.ID}");
                    if (!conf) return;
                    _DialogService.ShowBusy();
                    try
                    {
                        // Only users in the Modified or Unchanged state are sent to the device.
                        // Users in any other state, such as New or NewExceedsLimit, are only
                        // dropped from the local list.
                        if (u.UserState == DeviceUserState.Modified || u.UserState == DeviceUserState.Unchanged)
                            await _DataService.DeleteUserAsync(u.ID);

                        // Detached before removal so the removed model no longer drives the
                        // aggregate properties.
                        u.PropertyChanged -= DeviceUsers_DeviceUserPropertyChanged;
                        DeviceUsers.Remove(u);
                        // Removing one user that held a slot frees it, so at most one user flagged
                        // as over the limit is cleared and becomes eligible for upload.
                        var limitExceedingUser = _DeviceUsers.FirstOrDefault(u2 => u2.UserState == DeviceUserState.NewExceedsLimit);
                        if (limitExceedingUser != null && u.UserState != DeviceUserState.NewExceedsLimit)
                            limitExceedingUser.ExceedsLimit = false;
                    }
                    catch (System.Exception ex)
                    {
                        _DialogService.ShowError("Connection error", $"Error occured while deleting user from the device.\n" + ex.Message);
                    }
                    finally
                    {
                        _DialogService.HideBusy();
                    }
                }));
            }
        }

        private RelayCommand<DeviceUserModel> _UpdateSelectedUserChangesCommand;
        /// <summary>
        /// Uploads one user's changes. The can-execute always returns true.
        /// </summary>
        public RelayCommand<DeviceUserModel> UpdateSelectedUserChangesCommand
        {
            get
            {
                return _UpdateSelectedUserChangesCommand ?? (_UpdateSelectedUserChangesCommand = new RelayCommand<DeviceUserModel>(async (u) =>
                {
                    var conf = _DialogService.ShowConfirmation("Updatung user", $"Are you sure you want to update user with ID {u.ID}");
                    if (!conf) return;
                    _DialogService.ShowBusy();
                    try
                    {
                        await _DataService.UpdateUserAsync(u);
                        // Runs only when the upload succeeded, so a failed upload leaves the
                        // backup as it was.
                        u.MakeBackup();
                    }
                    catch (System.Exception ex)
                    {
                        _DialogService.ShowError("Connection error", $"Error occured while updating user in the device.\n" + ex.Message);
                    }
                    finally
                    {
                        _DialogService.HideBusy();
                    }
                }, user => true));
            }
        }

        private RelayCommand<DeviceUserModel> _CancelSelectedUserChangesCommand;
        public RelayCommand<DeviceUserModel> CancelSelectedUserChangesCommand
        {
            get
            {
                return _CancelSelectedUserChangesCommand ?? (_CancelSelectedUserChangesCommand = new RelayCommand<DeviceUserModel>(user =>
                {
                    // Purely local: the model is reverted with RollbackChanges and nothing is sent
                    // to the device.
                    user.RollbackChanges();
                }, user => true));
            }
        }

        private RelayCommand _DeleteDeviceUsersCommand;
        /// <summary>
        /// Bulk delete of all selected users. It then frees over-limit users, one for every removed
        /// user that was not itself over the limit.
        /// </summary>
        public RelayCommand DeleteDeviceUsersCommand
        {
            get
            {
                return _DeleteDeviceUsersCommand ?? (_DeleteDeviceUsersCommand = new RelayCommand(async () =>
                {
                    var conf = _DialogService.ShowConfirmation("Deleting users", "Are you sure you want to delete all selected users?");
                    if (!conf) return;
                    _DialogService.ShowBusy();
                    // Both queries are deferred and are evaluated only when enumerated below, so
                    // they reflect the list as it stands at that point. This one yields only the
                    // IDs of users known to the device.
                    var deletedUsers = from u in DeviceUsers
                                       where u.Selected && (u.UserState == DeviceUserState.Modified || u.UserState == DeviceUserState.Unchanged)
                                       select u.ID;

                    // Includes every selected user, including New and NewExceedsLimit ones that
                    // exist only locally.
                    var usersToDelete = from u in DeviceUsers
                                        where u.Selected
                                        select u;

                    try
                    {
                        await _DataService.DeleteUsersAsync(deletedUsers);

                        // Handlers are detached only after the device call, so users that remain
                        // in the list after a failure keep them.
                        if (usersToDelete != null)
                            foreach (var user in usersToDelete)
                                user.PropertyChanged -= DeviceUsers_DeviceUserPropertyChanged;

                        // Materialised before the loop because removing from DeviceUsers while
                        // enumerating the deferred query over it would invalidate the enumeration.
                        var allUsers = usersToDelete.ToList();

                        // Counts removed users that held a slot. Example: three selected users,
                        // one of them NewExceedsLimit, gives count 2, so up to two over-limit
                        // users are cleared below.
                        var count = 0;

                        foreach (var user in allUsers)
                        {
                            DeviceUsers.Remove(user);

                            if (user.UserState != DeviceUserState.NewExceedsLimit)
                            {
                                count++;
                            }
                        }

                        // Each pass clears the first remaining NewExceedsLimit user. The loop
                        // stops early when none are left.
                        for (var i = 0; i < count; i++)
                        {

                            var limitExceedingUser = _DeviceUsers.FirstOrDefault(u2 => u2.UserState == DeviceUserState.NewExceedsLimit);
                            if (limitExceedingUser == null) break;
                            limitExceedingUser.ExceedsLimit = false;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        _DialogService.ShowError("Connection error", $"Error occured while deleting user from the device.\n" + ex.Message);
                    }
                    finally
                    {
                        _DialogService.HideBusy();
                    }
                    // Raised after the finally so the delete button state and tooltip are
                    // re-evaluated. The removed users no longer raise Selected changes through the
                    // handler.
                    RaisePropertyChanged(() => IsAnyUserSelected);
                }));
            }
        }

        private RelayCommand _AddNewDeviceUserCommand;
        /// <summary>
        /// Opens the add-user form and passes it the IDs already in use. The new model comes back
        /// through the Tokens.AddNewUser registration in the constructor.
        /// </summary>
        public RelayCommand AddNewDeviceUserCommand
        {
            get { return _AddNewDeviceUserCommand ?? (_AddNewDeviceUserCommand = new RelayCommand(() =>
            {
                // A null list yields an empty ID list, so the form receives a collection in every
                // case.
                List<long> usedIds;
                if (DeviceUsers != null)
                    usedIds = (from u in DeviceUsers
                               select u.ID).ToList();
                else
                    usedIds = new List<long>();
                // The used IDs are sent through the messenger after the form is initiated and
                // before it is opened.
                _NavigationService.InitiateAddNewUserForm();
                Messenger.Default.Send<IEnumerable<long>>(usedIds, Tokens.UsedIds);

                _NavigationService.OpenAddNewUserForm();
            },
            () => UsersDownloaded && !DeviceUsers.UserLimitExceeded)); }
        }

        private RelayCommand _UpdateDeviceUsersCommand;
        /// <summary>
        /// Uploads every user whose state is not Unchanged and then records a backup for each. It
        /// can run only while IsAnyUserModified is true.
        /// </summary>
        public RelayCommand UpdateDeviceUsersCommand
        {
            get
            {
                return _UpdateDeviceUsersCommand ?? (_UpdateDeviceUsersCommand = new RelayCommand(async () =>
                {
                    var conf = _DialogService.ShowConfirmation("Updating users", "Are you sure you want to update all modified users?");
                    if (!conf) return;
                    _DialogService.ShowBusy();
                    // Deferred: the same filter is re-evaluated by the backup loop below.
                    var usersToUpdate = from u in DeviceUsers
                                        where u.UserState != DeviceUserState.Unchanged
                                        select u;

                    try
                    {
                        await _DataService.UpdateUsersAsync(usersToUpdate);

                        // Backups are taken only after UpdateUsersAsync returns without throwing,
                        // so on failure the users keep their pending changes.
                        foreach (var user in usersToUpdate)
                            user.MakeBackup();

                    }
                    catch (System.Exception ex)
                    {
                        _DialogService.ShowError("Connection error", $"Error occured while updating users in the device.\n" + ex.Message);
                    }
                    finally
                    {
                        _DialogService.HideBusy();
                    }
                    // Re-raised so the update button's enabled state and tooltip reflect the
                    // uploaded users.
                    RaisePropertyChanged(() => IsAnyUserModified);

                }, () => IsAnyUserModified));
            }
        }

        private RelayCommand<DeviceUserModel> _RegisterHandCommand;
        /// <summary>
        /// Registers a new hand template for one user on the device. The busy dialog can cancel the
        /// operation.
        /// </summary>
        public RelayCommand<DeviceUserModel> RegisterHandCommand
        {
            get
            {
                return _RegisterHandCommand ?? (_RegisterHandCommand = new RelayCommand<DeviceUserModel>(async u =>
                {
                    var conf = _DialogService.ShowConfirmation("Hand Registration", "Please ask user who will be registering to stand in front of the HandPunch.  User will be instructed to place hand and remove 3 times.  Press Yes to begin.");
                    if (!conf) return;
                    // The busy dialog's cancel action cancels this source, and its token is passed
                    // to RegisterHand to cut the registration short.
                    var cancelationSource = new CancellationTokenSource();
                    _DialogService.ShowBusy("Registerting Hand Template", () => cancelationSource.Cancel());
                    try
                    {
                        await _DataService.RegisterHand(u, cancelationSource.Token);
                        // Runs only on success, notifying bindings that the user's template
                        // changed.
                        u.RaisePropertyTemplateChanged();
                    }
                    catch (System.Exception ex)
                    {
                        _DialogService.ShowError("Device Error", "Error occured while adding user to device. " + ex.Message);
                    }
                    finally
                    {
                        _DialogService.HideBusy();
                    }
                }));
            }
        }

        private RelayCommand _ImportDeviceUsersCommand;
        /// <summary>
        /// Reads users from a CSV file, merges them into the current list and marks the imported
        /// users that exceed the device limit. Nothing is uploaded until UpdateDeviceUsersCommand
        /// runs.
        /// </summary>
        public RelayCommand ImportDeviceUsersCommand
        {
            get
            {
                return _ImportDeviceUsersCommand ?? (_ImportDeviceUsersCommand = new RelayCommand(() =>
            {
                try
                {
                    // An empty import returns before any handler is attached or the list is
                    // touched.
                    var importedUsers = CSVWorker.Import(true);
                    if (importedUsers.Count() == 0) return;

                    // Handlers are attached before the merge so merged models already report
                    // Selected and UserState changes.
                    foreach (var user in importedUsers)
                        user.PropertyChanged += DeviceUsers_DeviceUserPropertyChanged;
                    DeviceUsers.Merge(importedUsers);

                    // All over-limit flags are cleared first so the limit is recomputed from
                    // scratch over the merged list. ToArray snapshots the matches before the flags
                    // change.
                    foreach (var user in _DeviceUsers.Where(u => u.UserState == DeviceUserState.NewExceedsLimit).ToArray())
                        user.ExceedsLimit = false;

                    if (_DeviceUsers.UserLimitExceeded)
                    {

                        var lastUsers = _DeviceUsers.Where(u => u.UserState == DeviceUserState.New).ToArray();
                        // Number of users beyond the limit. Example: a limit of 100 and 103 users
                        // after the merge gives diff 3.
                        var diff = _DeviceUsers.Count - _DeviceUsers.UserLimit;
                        var total = lastUsers.Count();
                        for (var i = 0; i < diff; i++)
                        {
                            // Marks from the end of the New users backwards. With five New users
                            // and diff 3, the entries at indexes 4, 3 and 2 are flagged.
                            lastUsers[total - i - 1].ExceedsLimit = true;
                        }
                        _DialogService.ShowInfo("Importing Users", "You have imported more users than your device supports.  Users which exceed limit has been marked and will not be uploaded to the device.  You can delete other users to free up space.");
                    }
                    // Shown after every non-empty import, following the limit warning when there
                    // is one.
                    _DialogService.ShowInfo("Importing Users", "Users have not been uploaded to the device yet.  Review all changes and click on Update Users button.");
                }
                catch (System.Exception e)
                {
                    _DialogService.ShowError("Import User Error", $"Unable to import users: {e.Message}");
                }
            }, () => UsersDownloaded));
            }
        }

        private RelayCommand _ExportDeviceUsersCommand;
        /// <summary>
        /// Writes the current list to CSV. It is enabled only after a download and when the list
        /// has at least one user.
        /// </summary>
        public RelayCommand ExportDeviceUsersCommand
        {
            get { return _ExportDeviceUsersCommand ?? (_ExportDeviceUsersCommand = new RelayCommand(() =>
            {
                CSVWorker.Export(DeviceUsers);
            },
            () => UsersDownloaded && DeviceUsers != null && DeviceUsers.Count > 0)); }
        }

        private RelayCommand _CheckTemplateMatchCommand;
        /// <summary>
        /// Compares hand templates of the selected users on the device. The can-execute requires at
        /// least two selected users.
        /// </summary>
        public RelayCommand CheckTemplateMatchCommand
        {
            get
            {
                return _CheckTemplateMatchCommand ?? (_CheckTemplateMatchCommand = new RelayCommand(async () =>
                {
                    var selectedUsers = (from user in DeviceUsers
                                         where user.Selected
                                         select user).ToArray();

                    if (selectedUsers.Count() < 2)
                    {
                        _DialogService.ShowInfo("Compare Hand Templates", "You must select at least 2 users to compare.");
                    }
                    _DialogService.ShowBusy();
                    try
                    {
                        // The form is initiated first, then a cancellation source is handed to it
                        // through the messenger, so the form holds the means to cancel the
                        // comparison.
                        _NavigationService.InitiateHandTemplateComparisonForm();
                        CancellationTokenSource cancelationSource = new CancellationTokenSource();
                        Messenger.Default.Send(cancelationSource, Tokens.HandComparisonToken);

                        // The comparison task is started before the form is opened and awaited
                        // afterwards, so any exception it throws is reported by the catch below.
                        var taskCheckHandMatch = _DataService.CheckTemplateMatchAsync(selectedUsers, cancelationSource.Token);

                        _NavigationService.OpenHandTemplateComparisonForm();

                        await taskCheckHandMatch;
                    }
                    catch (System.Exception ex)
                    {
                        _DialogService.ShowError("Device Error", "Error while comparing templates for users:" + ex.Message);
                    }
                    finally
                    {
                        _DialogService.HideBusy();
                    }
                }, () => DeviceUsers != null && DeviceUsers.Count(u => u.Selected) >= 2));
            }
        }

        private RelayCommand _SelectAllUsersCommand;
        /// <summary>
        /// Toggles the selection. When every user is selected all are cleared, otherwise all are
        /// selected.
        /// </summary>
        public RelayCommand SelectAllUsersCommand
        {
            get
            { return _SelectAllUsersCommand ?? (_SelectAllUsersCommand = new RelayCommand(() =>
            {
                // Each assignment raises Selected on the model, so the handler refreshes the
                // aggregate properties and the menu text once per user.
                if (IsAllUsersSelected)
                    foreach (var user in _DeviceUsers)
                        user.Selected = false;
                else
                    foreach (var user in _DeviceUsers)
                        user.Selected = true;
            },
            () => true)); }
        }

        /// <summary>
        /// Stores the services, loads access levels and starts with an empty list, so commands and
        /// getters have a list before any download.
        /// </summary>
        public DeviceUsersViewModel(IDeviceDataService dataService, nlog.ILogger logger, IDialogService dialogService, INavigationService navigationService)
        {
            _DataService = dataService;
            _Logger = logger;
            _DialogService = dialogService;
            _NavigationService = navigationService;
            AccessLevelList = _DataService.AccessLevelList;
            DeviceUsers = new DeviceUserModelList();
            // In the designer, three sample users are built without the service or the messenger.
            if (IsInDesignMode)
            {
                DeviceUsers = new DeviceUserModelList();
                DeviceUsers.Add(new DeviceUserModel(new RSIUser(1, "Unchanged User", true, true, 0, new RSIPrivilege(0), 0, new RSITemplate("1-2-3-4-5-6-7-8-9"))));
                DeviceUsers[0].MakeBackup();
                DeviceUsers.Add(new DeviceUserModel(new RSIUser(2, "Modified User", true, true, 30, new RSIPrivilege(1), 0, new RSITemplate("1-2-3-4-5-6-7-8-9"))));
                DeviceUsers[1].MakeBackup();
                // Changed after MakeBackup so the current value differs from the backup for the
                // design-time "Modified User".
                DeviceUsers[1].Threshold = 150;
                DeviceUsers.Add(new DeviceUserModel(new RSIUser(3, "New User", true, true, 0, new RSIPrivilege(0), 0, new RSITemplate("0-0-0-0-0-0-0-0-0"))));
            }
            else
            {
                // At runtime, users created by the add-user form arrive on this token. Each is
                // appended and subscribed, as in the other paths that add models.
                Messenger.Default.Register<DeviceUserModel>(this, Tokens.AddNewUser, dum =>
                {
                    DeviceUsers.Add(dum);
                    dum.PropertyChanged += DeviceUsers_DeviceUserPropertyChanged;
                });
            }
        }

        /// <summary>
        /// Shared PropertyChanged handler for every model in the list. It translates per-user
        /// changes into the view model's aggregate notifications.
        /// </summary>
        void DeviceUsers_DeviceUserPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Selection changes affect the any-selected state, the all-selected state and the
            // context menu label. Raising them makes bindings re-read the getters, which also
            // update the delete tooltip.
            if (e.PropertyName == "Selected")
            {
                RaisePropertyChanged(() => IsAnyUserSelected);
                RaisePropertyChanged(() => IsAllUsersSelected);
                RaisePropertyChanged(() => SelectAllContectMenuText);
            }
            else if (e.PropertyName == "UserState")
            {
                // State changes affect only whether the bulk update command is available and its
                // tooltip.
                RaisePropertyChanged(() => IsAnyUserModified);
            }
        }
    }
}
