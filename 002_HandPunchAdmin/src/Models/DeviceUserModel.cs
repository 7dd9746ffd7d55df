using GalaSoft.MvvmLight;
using Galderex.Devices.RSI.Users;
using System;
using System.Linq;

namespace HandPunchAdmin.Models
{
    /// <summary>
    /// A reader user as the users screen edits it. The state follows from the backup, the values
    /// last read from or written to the reader: no backup is a new user.
    /// </summary>
    public class DeviceUserModel : ObservableObject, IComparable<DeviceUserModel>
    {
        private object[] _Backup;
        private bool _Selected;
        private bool _ExceedsLimit;

        public DeviceUserModel()
            : this(new RSIUser())
        {
        }

        public DeviceUserModel(RSIUser user)
        {
            User = user;
        }

        public RSIUser User { get; private set; }

        public long ID
        {
            get { return User.ID; }
            set { Change("ID", () => User.ID = value); }
        }

        public string Name
        {
            get { return User.Name; }
            set { Change("Name", () => User.Name = value); }
        }

        public int Privilege
        {
            get { return User.Privilege == null ? 0 : User.Privilege.AsInt; }
            set { Change("Privilege", () => User.Privilege = new RSIPrivilege(value)); }
        }

        /// <summary>
        /// The template's text form; a text that is no hand template throws.
        /// </summary>
        public string Template
        {
            get { return User.Template == null ? "" : User.Template.ToString(); }
            set { Change("Template", () => User.Template = new RSITemplate(value)); }
        }

        public int Threshold
        {
            get { return User.Threshold; }
            set { Change("Threshold", () => User.Threshold = value); }
        }

        public int TimeZone
        {
            get { return User.TimeZones == null ? 0 : User.TimeZones[0]; }
            set { Change("TimeZone", () => User.TimeZones = new[] { value }); }
        }

        public bool isUserNameSupported
        {
            get { return User.isUserNameSupported; }
            set { Change("isUserNameSupported", () => User.isUserNameSupported = value); }
        }

        public bool Selected
        {
            get { return _Selected; }
            set { Change("Selected", () => _Selected = value); }
        }

        /// <summary>
        /// A new user that the reader has no room for.
        /// </summary>
        public bool ExceedsLimit
        {
            get { return _ExceedsLimit; }
            set { Change("ExceedsLimit", () => _ExceedsLimit = value); }
        }

        public DeviceUserState UserState
        {
            get
            {
                if (_Backup == null)
                    return ExceedsLimit ? DeviceUserState.NewExceedsLimit : DeviceUserState.New;
                return _Backup.SequenceEqual(Values()) ? DeviceUserState.Unchanged : DeviceUserState.Modified;
            }
        }

        private object[] Values()
        {
            return new object[] { ID, Name, Privilege, Template, Threshold, TimeZone };
        }

        private void Change(string propertyName, Action change)
        {
            var state = UserState;
            change();
            RaisePropertyChanged(propertyName);
            if (state != UserState)
                RaisePropertyChanged("UserState");
        }

        /// <summary>
        /// The current values become the saved ones; a user over the limit has none.
        /// </summary>
        public void MakeBackup()
        {
            if (ExceedsLimit) return;
            _Backup = Values();
            RaisePropertyChanged("UserState");
        }

        /// <summary>
        /// Goes back to the saved values; a new user has none to go back to.
        /// </summary>
        public void RollbackChanges()
        {
            if (_Backup == null) return;
            User.Template = (string)_Backup[3] == "" ? null : new RSITemplate((string)_Backup[3]);
            ID = (long)_Backup[0];
            Name = (string)_Backup[1];
            Privilege = (int)_Backup[2];
            Threshold = (int)_Backup[4];
            TimeZone = (int)_Backup[5];
            RaisePropertyTemplateChanged();
        }

        public void RaisePropertyTemplateChanged()
        {
            RaisePropertyChanged("Template");
            RaisePropertyChanged("UserState");
        }

        public bool Validate()
        {
            return User.Validate();
        }

        public int CompareTo(DeviceUserModel other)
        {
            return ID.CompareTo(other.ID);
        }
    }
}
