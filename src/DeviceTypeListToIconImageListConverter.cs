/*
 * Binding converter that maps a sequence of device-type values to the BitmapImages stored under
 * those names in the application's resources. Entries that are empty or have no matching resource
 * are skipped. Only one-way use is supported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace HealthMonitor
{
    class DeviceTypeListToIconImageListConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            // A non-enumerable value makes this null, and the loop below then throws
            // NullReferenceException.
            IEnumerable devicesList = value as IEnumerable;
            List<BitmapImage> deviceImagesList = new List<BitmapImage>();
            foreach(object deviceType in devicesList)
            {
                // A null element throws on ToString; empty strings are dropped.
                if(!String.IsNullOrEmpty(deviceType.ToString()))
                {
                    if (Application.Current.Resources.Contains(deviceType.ToString()))
                    {
                        // A resource under that key that is not a BitmapImage adds a null entry.
                        deviceImagesList.Add(Application.Current.Resources[deviceType.ToString()] as BitmapImage);
                    }
                }
            }

            // Empty input gives an empty list, not null.
            return deviceImagesList;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("Two way conversion is not supported.");
        }

        #endregion
    }
}
