using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace HealthMonitor
{
    /// <summary>
    /// Maps one device type name to its icon in the application resources.
    /// </summary>
    class DeviceTypeToIconImageConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue makes the binding use its fallback value instead of the converter result.
            if (value == null)
            {
                return DependencyProperty.UnsetValue;
            }

            // Verify that the value is not null or empty
            else if (!String.IsNullOrEmpty(value.ToString()))
            {
                // Verify that the ResourceDictionary of the Application contains the value (the value being the device type)
                if (!Application.Current.Resources.Contains(value.ToString()))
                {
                    // if this doesn't contain a specific icon for the device type then return null so that the DataTemplate can fall back to the Generic Computer image
                    return null;
                }
                
                // otherwise, return the BitmapImage with the name of the device type from the Resources of the Application
                else return Application.Current.Resources[value.ToString()] as BitmapImage;
            }
            else
                return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("Two way conversion is not supported.");
        }

        #endregion
    }
}
