using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace HealthMonitor
{
    /// <summary>
    /// Turns the view models' IconData into the icons the map and the topology draw: one IconData
    /// into a TopologyIcon, a list of them into TopologyIcons or, for the map, MapIcons. Each
    /// conversion gives new icons and a new list, so a control redraws whenever its view model
    /// reports the property changed.
    /// </summary>
    class IconDataConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IconData icon = value as IconData;
            if (icon != null)
            {
                return new TopologyIcon(icon);
            }

            IEnumerable<IconData> icons = value as IEnumerable<IconData>;
            if (icons == null)
            {
                return null;
            }

            if (targetType == typeof(ObservableCollection<TopologyIcon>))
            {
                return new ObservableCollection<TopologyIcon>(icons.Select(i => new TopologyIcon(i)));
            }

            return new ObservableCollection<MapIcon>(icons.Select(i => new MapIcon(i)));
        }

        /// <summary>
        /// One-way only; edits from the view are ignored.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
