using GalaSoft.MvvmLight;
using Galderex.Devices.RSI.Devices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace HandPunchAdmin.Models
{
    /// <summary>
    /// Keeps users sorted by ID, using the ID order in the constructors and the user comparer in
    /// Add, and forwards each user's property changes to subscribers.
    /// </summary>
    public class DeviceUserModelList : ObservableCollection<DeviceUserModel>
    {
        /// <summary>
        /// Raised with this list as sender, so handlers learn the property name but not which user
        /// changed.
        /// </summary>
        public event EventHandler<System.ComponentModel.PropertyChangedEventArgs> DeviceUserPropertyChanged;
        int _UserLimit;

        public bool IsAnyUserSelected
        {
            get
            {
                foreach (var user in this)
                {
                    if (user.Selected)
                        return true;
                }
                return false;
            }
        }

        public bool IsAllUserSelected
        {
            get
            {
                foreach (var user in this)
                {
                    if (!user.Selected)
                        return false;
                }
                return true;
            }
        }

        public int UserLimit
        {
            get { return _UserLimit; }
            set { _UserLimit = value; }
        }

        public bool UserLimitExceeded
        {
            // Strictly greater, so a list holding exactly UserLimit users is not over the limit.
            get { return Count > UserLimit; }
        }

        /// <summary>
        /// Handlers are attached to the same instances that are placed in the list, so changes to
        /// them are reported here.
        /// </summary>
        public DeviceUserModelList(IEnumerable<DeviceUserModel> list, int maxUsers)
            : base(list.OrderBy(u=>u.ID))
        {
            foreach (var i in list)
                i.PropertyChanged += model_PropertyChanged;
            _UserLimit = maxUsers;
        }

        public DeviceUserModelList(DeviceUserModelList list)
            : base(list.OrderBy(u=>u.ID))
        {
            foreach (var i in list)
                i.PropertyChanged += model_PropertyChanged;
            _UserLimit = list._UserLimit;
        }

        /// <summary>
        /// Leaves UserLimit at zero, so any user added makes UserLimitExceeded true.
        /// </summary>
        public DeviceUserModelList() { }

        void model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var args = new System.ComponentModel.PropertyChangedEventArgs(e.PropertyName);
            if (DeviceUserPropertyChanged != null)
                DeviceUserPropertyChanged(this, args);
        }

        public DeviceUserModel FindByID(long id)
        {
            foreach (var user in this)
            {
                if (user.ID == id) return user;
            }

            return null;
        }

        /// <summary>
        /// Hides the base Add, so a call through a Collection or IList reference appends without
        /// sorting.
        /// </summary>
        public new void Add(DeviceUserModel user)
        {
            base.Add(user);
            MoveItemIntoSortedList(user);
        }

        /// <summary>
        /// Will remove <paramref name="user"/> and then insert it back
        /// in the correct position based on the user model comparer
        /// </summary>
        void MoveItemIntoSortedList(DeviceUserModel user)
        {
            // The new item is last; the search covers only the items before it, which are assumed
            // already sorted.
            this.MoveItem(this.Count - 1, GetBinarySearchIndex(user, 0, this.Count - 1));
        }

        /// <summary>
        /// Binary search for the sorted position of <paramref name="item"/>
        /// </summary>
        int GetBinarySearchIndex(DeviceUserModel item, int low, int high)
        { 
            // With high below low the range is empty and low is the insertion point; for an empty
            // prefix that is 0.
            if (high < low) return low; // item is not found
            // Written this way rather than (low + high) / 2 so the sum cannot overflow.
            var mid = low + (high - low)/2; // divide the range at around the middle

            if (this[mid].CompareTo(item) > 0)
                return GetBinarySearchIndex(item, low, mid - 1);
            else if (this[mid].CompareTo(item) < 0)
                return GetBinarySearchIndex(item, mid + 1, high);
            else  // item==items[mid]
                return mid;
        }

        /// <summary>
        /// This method merges the new users List with the current one. It addresses 
        /// both the updated list issue after the device import operation finished and
        /// the new user operation. It compares the new list items ID with existing ID's.
        /// If the ID exists it will update the values, if it doesn't exists it will just
        /// add it to the list.
        /// </summary>
        /// <param name="newUsers"></param>
        public void Merge(DeviceUserModelList newUsers)
        {
            // Items are added in ID order so each Add lands next to its neighbours.
            foreach (var i in newUsers.OrderBy(u=>u.ID))
            {
                var old = FindByID(i.ID);
                if (old != null)
                {
                    // Existing instances are updated in place so their subscriptions and bindings
                    // stay valid.
                    old.Name = i.Name;
                    old.Privilege = i.Privilege;
                    old.Template = i.Template;
                    old.Threshold = i.Threshold;
                    old.TimeZone = i.TimeZone;
                }
                else
                { 
                    // Only newly added users get a handler; existing ones already have one.
                    i.PropertyChanged += model_PropertyChanged;
                    Add(i);
                }
            }
        }

        public DeviceUserModelList Clone()
        {
            // Both the list and the clone hold the same user instances, which now carry two
            // handlers each.
            return new DeviceUserModelList(this, _UserLimit);
        }
    }
}
