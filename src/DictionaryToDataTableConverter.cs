/*
 * Binding converter that turns a collection of DiscoveredDevice into a DataTable with one row per
 * device, for views that bind to tables. The table is rebuilt from scratch on every conversion and
 * holds copies of the values. Edits made to it are never written back, since ConvertBack throws.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace HealthMonitor
{
    class DictionaryToDataTableConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // A non-null value of another type becomes null here, and the foreach then throws
            // NullReferenceException.
            ObservableCollection<DiscoveredDevice> devices = value as ObservableCollection<DiscoveredDevice>;

            DataTable myDataTable = new DataTable();
            // These column names are what bindings must use; the device's Name property lands in
            // the DeviceName column.
            myDataTable.Columns.Add("Device", typeof(String));
            myDataTable.Columns.Add("IPAddress", typeof(String));
            myDataTable.Columns.Add("InLibrary", typeof(bool));
            myDataTable.Columns.Add("DeviceName", typeof(String));

            foreach (DiscoveredDevice device in devices)
            {
                DataRow newRow = myDataTable.NewRow();
                newRow["Device"] = device.Device;
                newRow["IPAddress"] = device.IPAddress;
                newRow["InLibrary"] = device.InLibrary;
                newRow["DeviceName"] = device.Name;
                myDataTable.Rows.Add(newRow);
            }

            // An empty collection gives a table with all four columns and no rows.
            return myDataTable;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("Two way conversion is not supported.");
        }

        #endregion
    }
}
