/*
 * Lays out a text box and a Save button in a row; save_var queues a SetVar command that pairs the
 * box's Tag with its text.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    public class txtSaveWidget : UserControl
    {
        public RemoteUnit _r;
        public TextBox txt;
        public Button saveMe;

        public txtSaveWidget(RemoteUnit r)
        {
            this._r = r;
            this.txt = new TextBox();
            this.txt.Width = 160;
            this.saveMe = new Button();
            this.saveMe.Content = "Save";
            this.saveMe.Margin = new Thickness(2);
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;
            sp.Children.Add(this.txt);
            sp.Children.Add(this.saveMe);
            this.Content = sp;
        }

        public void save_var(object sender, RoutedEventArgs e)
        {
            // A Tag of "gain" with text "7" gives "SetVar(gain=7)", and a null Tag adds nothing
            // before "=".
            this._r._m.cmdQ.add2Q(this._r, "SetVar(" + this.txt.Tag + "=" + this.txt.Text + ")", 8, 80);
        }
    }
}
