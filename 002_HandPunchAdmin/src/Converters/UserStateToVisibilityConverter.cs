/*
 * Maps a DeviceUserState to a WPF Visibility so a view can show or hide items by user state. The
 * converter parameter picks the filter rule, and the binding works one way only.
 */
using HandPunchAdmin.Models;
using System;
using System.Windows;
using System.Windows.Data;

namespace HandPunchAdmin.Converters
{
    public class UserStateToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null parameter selects the default rule. Any other parameter must be a boxed int,
            // or the cast throws.
            var parameterValue = parameter == null ? 0 : (int)parameter;
            var userState = (DeviceUserState)value;

            switch (parameterValue)
            {
                case 1: // Modified users only
                    if (userState == DeviceUserState.Modified)
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                case 2: // Unchanged users only
                    if (userState == DeviceUserState.Unchanged)
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                // NewExceedsLimit does not match here, so it stays collapsed under parameter 3.
                case 3: // New users, Modified
                    if (userState == DeviceUserState.New || userState == DeviceUserState.Modified)
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                // Parameter 0, or any value other than 1 to 3, lands here. For example, parameter
                // 0 shows New, Modified and NewExceedsLimit but hides Unchanged.
                default: // All but unchanged users
                    if (userState == DeviceUserState.Unchanged)
                        return Visibility.Collapsed;
                    else
                        return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A Visibility cannot be turned back into a state, so two-way bindings throw here.
            throw new NotSupportedException();
        }
    }
}
