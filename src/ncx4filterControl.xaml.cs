/*
 * Shows one channel's input filter as a combo box. A pick by the user queues SIF plus the channel
 * and the item's tag, with 8 tries; updateSelector shows a value from the unit without sending it
 * back.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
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
            // The handler is attached after the initial index is set, so construction sends
            // nothing.
            this.filterSelect.SelectedIndex = value;
            this.filterSelect.SelectionChanged += SendCommand;

            
        }
        public void updateSelector(int val)
        {
            this.fireEvent = false;
            
            foreach (ComboBoxItem ci in this.filterSelect.Items)
            {
                // Tags are compared as two digits: a val of 3 matches "03".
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
                // Example: channel 2 with tag "03" gives "SIF203".
                string cmd = "SIF" + this._Channel.ToString() + value;
                _m.cmdQ.add2Q(_r, cmd, 8);
            }                
        }
    }
}
