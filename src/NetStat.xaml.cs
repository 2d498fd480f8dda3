/*
 * Code-behind for the network statistics page; each mouse handler passes the clicked element to
 * the matching delete method of the NetStatViewModel in DataContext, one for the combined list and
 * one each for SNMP, TCP, UDP and syslog.
 */
using System.Windows;

namespace HealthMonitor
{
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class NetStat : Page
    {
        public NetStat()
        {
            this.InitializeComponent();
        }

        public void RemoveFromAllSingle(object sender, MouseButtonEventArgs e)
        {
            // The as cast gives null when DataContext holds another type, and the call below would
            // then throw, so the page must be bound to a NetStatViewModel.
            NetStatViewModel model = this.DataContext as NetStatViewModel;
            model.DeleteFromAllList(e.Source);
        }

        private void RemoveFromSNMPSingle(object sender, MouseButtonEventArgs e)
        {
            NetStatViewModel model = this.DataContext as NetStatViewModel;
            model.DeleteFromSNMPList(e.Source);
        }

        private void RemoveFromTCPSingle(object sender, MouseButtonEventArgs e)
        {
            NetStatViewModel model = this.DataContext as NetStatViewModel;
            model.DeleteFromTCPList(e.Source);
        }

        private void RemoveFromUDPSingle(object sender, MouseButtonEventArgs e)
        {
            NetStatViewModel model = this.DataContext as NetStatViewModel;
            model.DeleteFromUDPList(e.Source);
        }

        private void RemoveFromSyslogSingle(object sender, MouseButtonEventArgs e)
        {
            NetStatViewModel model = this.DataContext as NetStatViewModel;
            model.DeleteFromSyslogList(e.Source);
        }
    }
}
