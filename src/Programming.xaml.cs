/*
 * Builds a settings pane: a product picker with two fixed entries, and one labeled row for each
 * unicast address of every network interface on the machine. The constructor fills both panels
 * after the XAML loads, then looks up the main window. A menu handler acts as a tab switcher,
 * showing only the panel whose Name matches the clicked button's Tag.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Renci.SshNet;
using System.Net;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using MahApps.Metro.Controls;
using System.Net.NetworkInformation;
using static System.Net.WebRequestMethods;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for Programming.xaml
    /// </summary>
    public partial class Programming : UserControl
    {
        /// <summary>
        /// First open MainWindow at construction time, or null if none is open yet.
        /// </summary>
        MainWindow _m;
        private ComboBox FirmwareSets = new ComboBox();

        public Programming() {
            // Must run first, because the later steps add children to SettingsOpts and
            // SettingsNetwork, which come from the XAML.
            this.InitializeComponent();
            // Each insert goes at index 0, so the list ends up as "D-NMC1R-NLC1R" followed by
            // "DD-BTN44 Gen2".
            this.FirmwareSets.Items.Insert(0, "DD-BTN44 Gen2");
            this.FirmwareSets.Items.Insert(0, "D-NMC1R-NLC1R");

            var productSelect = new infoLabel("sel", "Select A Product", this.FirmwareSets, "xx");
            productSelect.rData.Background = Brushes.White;
            this.SettingsOpts.Children.Add(productSelect);

            this.ListNetworkAdapters();

            this._m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
        }

        private void LaunchHelp(object sender, RoutedEventArgs e) {
        }

        private void ListNetworkAdapters() {
            foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces()) {
                IPInterfaceProperties adapterProperties = netInterface.GetIPProperties();
                Console.WriteLine(netInterface.Name + "-" + netInterface.OperationalStatus + "-" + netInterface.NetworkInterfaceType + "-");

                foreach (UnicastIPAddressInformation uniCast in netInterface.GetIPProperties().UnicastAddresses) {
                    // Strips every non-alphanumeric run, so "Wi-Fi 2" gives the row name
                    // "nic_WiFi2". An adapter with several addresses yields several rows with that
                    // same name.
                    string nic = Regex.Replace(netInterface.Name, "[^0-9a-zA-Z]+","");
                    var IPAddress = new infoLabel("nic_" + nic, netInterface.Name,  netInterface.OperationalStatus + "-" + netInterface.NetworkInterfaceType + "-" + uniCast.Address.ToString(), "xx");
                    IPAddress.rData.Background = Brushes.White;
                    this.SettingsNetwork.Children.Add(IPAddress);

                    // Rows are added for every address family, but only IPv4 addresses are echoed
                    // to the console.
                    if (uniCast.Address.AddressFamily == AddressFamily.InterNetwork) {
                        Console.WriteLine("   " + uniCast.Address.ToString());
                    }
                }
            }
        }

        private void menu(object sender, RoutedEventArgs e) {
            var button = sender as Button;
            // The clicked button must carry a Tag naming a panel.
            var tab = button.Tag.ToString();

            // Every child of tabPanels must be a StackPanel, or the cast throws. If no Name
            // matches the Tag, all panels collapse.
            foreach (StackPanel s in this.tabPanels.Children) {
                if (s.Name == tab) {
                    s.Visibility = Visibility.Visible;
                } else {
                    s.Visibility = Visibility.Collapsed;
                }
            }

        }

        private void Seek(object sender, RoutedEventArgs e) {
        }

        private void Fancy(object sender, RoutedEventArgs e) {
        }
    }
}
