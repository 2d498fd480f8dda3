using System;
using System.Globalization;
using System.Windows.Data;

namespace HealthMonitor
{
    /// <summary>
    /// Shows an icon path, as stored in DeviceTypes and DeviceIcons, as its image, loaded the way
    /// IconManager loads it.
    /// </summary>
    class IconPathToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return IconManager.LoadImage(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("Two way conversion is not supported.");
        }
    }
}
