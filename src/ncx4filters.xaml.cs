/*
 * Shows one filter control for each of the four receive channels of a remote unit and keeps them
 * matched to the unit's input filters. Each control starts from its own _inFilters entry. When the
 * unit raises inputFiltersUpdated, all four controls re-read their entries, and the handler is
 * detached once the view unloads. Saving a preset queues a command for the unit.
 */
using MahApps.Metro.Controls;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Renci.SshNet;
using System;
using System.Data.SQLite;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using static WpfApp3.MainWindow;

namespace WpfApp3
{
    public partial class ncx4filters : UserControl
    {
        public RemoteUnit _r;
        ncx4filterControl f1, f2, f3, f4;
        public ncx4filters(RemoteUnit r)
        {
            this._r = r;
            this.InitializeComponent();
            
            // _inFilters must hold at least four entries, with index 0 to 3 matching the channel
            // index passed in.
            f1 = new ncx4filterControl(_r, 0, true, _r._inFilters[0]);
            f1.channel.Content = "RX 1";
            FilterList.Children.Add(f1);

            f2 = new ncx4filterControl(_r, 1, true, _r._inFilters[1]);
            f2.channel.Content = "RX 2";
            FilterList.Children.Add(f2);

            f3 = new ncx4filterControl(_r, 2, true, _r._inFilters[2]);
            f3.channel.Content = "RX 3";
            FilterList.Children.Add(f3);

            f4 = new ncx4filterControl(_r, 3, true, _r._inFilters[3]);
            f4.channel.Content = "RX 4";
            FilterList.Children.Add(f4);

            _r.inputFiltersUpdated += updateFilters;
            // Detaching here stops the unit from keeping this unloaded view alive and from
            // updating it.
            this.Unloaded += ((object s, RoutedEventArgs e) =>
            {
                _r.inputFiltersUpdated -= updateFilters;
            });
            
        }
        private void saveFilterPreset(object sender, RoutedEventArgs e)
        {
            // With no preset selected, no command is queued.
            if (mixerPresets.SelectedItem == null)
            {
                return;
            }
            string value = ((ComboBoxItem)mixerPresets.SelectedItem).Tag.ToString();
            // The selected item's tag is appended, so a tag of "3" queues "SPIF3".
            string cmd = "SPIF" + value;
            _r._m.cmdQ.add2Q(_r, cmd, 8);
        }
        private void updateFilters(object s,EventArgs e)
        {

            // BeginInvoke runs the updates on this control's UI thread without blocking whoever
            // raised the event.
            Dispatcher.BeginInvoke(new Action(() => {
                f1.updateSelector(this._r._inFilters[0]);
                f2.updateSelector(this._r._inFilters[1]);
                f3.updateSelector(this._r._inFilters[2]);
                f4.updateSelector(this._r._inFilters[3]);
            }));
        }
    }
}
