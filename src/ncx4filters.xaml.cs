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
            
        }
        private void saveFilterPreset(object sender, RoutedEventArgs e)
        {
            if (mixerPresets.SelectedItem == null)
            {
                return;
            }
            string value = ((ComboBoxItem)mixerPresets.SelectedItem).Tag.ToString();
            string cmd = "SPIF" + value;
            _r._m.cmdQ.add2Q(_r, cmd, 8);
        }
        private void updateFilters(object s,EventArgs e)
        {

            Dispatcher.BeginInvoke(new Action(() => {
                f1.updateSelector(this._r._inFilters[0]);
                f2.updateSelector(this._r._inFilters[1]);
                f3.updateSelector(this._r._inFilters[2]);
                f4.updateSelector(this._r._inFilters[3]);
            }));
        }
    }
    public partial class ncx4filterControl : UserControl
    {
        public int _Channel;
        public RemoteUnit _r;
        public bool fireEvent = true;
        MainWindow _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
        public ncx4filterControl(RemoteUnit r, int Channel, bool input, int value)
        {
            this.InitializeComponent();
            this._r = r;
            this._Channel = Channel;
            this.filterSelect.SelectedIndex = value;
            this.filterSelect.SelectionChanged += SendCommand;

            
        }
        public void updateSelector(int val)
        {
            this.fireEvent = false;
            
            foreach (ComboBoxItem ci in this.filterSelect.Items)
            {
                if (ci.Tag.ToString() == val.ToString("D2"))
                {
                    ci.IsSelected = true;
                }
            }
            
            this.fireEvent = true;
        }
        private void SendCommand(object sender, RoutedEventArgs e)
        {
            if (this.fireEvent)
            {
                string value = ((ComboBoxItem)filterSelect.SelectedItem).Tag.ToString();
                string cmd = "SIF" + this._Channel.ToString() + value;
                _m.cmdQ.add2Q(_r, cmd, 8);
            }                
        }
    }
    public partial class DanteRoutingUnit : UserControl
    {
        infoLabel t;
        public RemoteUnit _r;
        public DanteRoutingUnit(RemoteUnit r)
        {
            this.InitializeComponent();
            this._r = r;
            for (int z = 0; z < this._r.inChans; z++)
            {
                if (string.IsNullOrEmpty(_r.outNames[z]) == false)
                {
                    t = new infoLabel("rxnames" + z.ToString(), _r.outNames[z], _r.receiverMaps[z], "");
                    Canvas.SetTop(t, 35 * z);
                    canvass.Children.Add(t);
                    exception.Visibility = Visibility.Collapsed;
                }

            }
        }
    }
}
