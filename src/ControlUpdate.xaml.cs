/*
 * Lets the user pick a firmware file and start an update of one remote unit. The main window's pic
 * object holds the chosen file name and runs the flash command sequence. This control checks that
 * a file is chosen, arms pic, and queues the unit's BOOTLOAD command. _r must be assigned before
 * an update starts.
 */
using Microsoft.Web.WebView2.Core;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;


namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for ControlUpdate.xaml
    /// </summary>
    public partial class ControlUpdate : System.Windows.Controls.UserControl
    {
        MainWindow _m;
        /// <summary>
        /// Unit to update. doUpdate reads its mac and queues the BOOTLOAD command for it.
        /// </summary>
        public RemoteUnit _r;

        public bool updateinprogress;
        public ControlUpdate()
        {
            InitializeComponent();
            // The main window is looked up on the UI thread. The label assignment below
            // dereferences _m, so a MainWindow must already exist.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                _m = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            });

            
            currentFile.Content = _m.pic.strFileName;
        }

        private void SelectFile(object sender, RoutedEventArgs e)
        {
            _m.pic.strFileName = _m.pic.openFile();
            currentFile.Content = _m.pic.strFileName;
          
        }

        private void doUpdate(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_m.pic.strFileName))
            {
                MessageBox.Show("Please Select A Firmware File");
                return;
            }
            flashTrace.Text = "";
            updateinprogress = true;

            // The target MAC and this control are handed to the main window and pic before the
            // BOOTLOAD command is queued, so both are in place when it goes out.
            _m.wait4upgradeMAC = _r.mac;
            _m.pic._me = this;
            _m.pic.updateFlashThingy("Waiting for Boot Loader...", true);


            _m.cmdQ.add2Q(_r, "BOOTLOAD", 8, 0, null);
        }

        private void restart(object sender, RoutedEventArgs e)
        {
            if(updateinprogress)
            {
                // Rewinds pic's command sequence to its first entry and sends it again. Nothing
                // happens unless doUpdate has started an update.
                _m.pic.commandIndex = 0;
                _m.pic.sendCommand(_m.pic.commandSequence[_m.pic.commandIndex]);
            }
        }
    }



}
