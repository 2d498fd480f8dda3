/*
 * Bundles three PasswordBox values into a dictionary keyed OldPassword, NewPassword and
 * ConfirmNewPassword, so a binding can pass all three as one object; converting back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows;

namespace HealthMonitor
{
    class PasswordBoxConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var dict = new Dictionary<string, PasswordBox>();
                dict.Add("OldPassword", (PasswordBox)values[0]);
                dict.Add("NewPassword", (PasswordBox)values[1]);
                dict.Add("ConfirmNewPassword", (PasswordBox)values[2]);
                return dict;
            }
            catch
            {
                // Fewer than three values, or any value that is not a PasswordBox, gives null
                // instead of a partial dictionary.
                return null;
            }
        }
        //not needed
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
    }
}
