/*
 * Passes a bound value through unchanged, except that null becomes DependencyProperty.UnsetValue,
 * so the target falls back to its FallbackValue or default instead of receiving null; converting
 * back is skipped with Binding.DoNothing.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.ServiceModel.Discovery;
using System.ServiceModel;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace HealthMonitor
{
    class NullImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return DependencyProperty.UnsetValue;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
