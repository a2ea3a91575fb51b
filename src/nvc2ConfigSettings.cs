/*
 * Builds a tab that shows one editable byte and a read-only row of byte values, both filled from
 * V2 replies of the remote unit. The constructor lays out the controls and subscribes to the
 * unit's rnV2Received event, and Unloaded removes that subscription again. Incoming 0x8104 replies
 * are parsed on the control's Dispatcher. Save parses the text box as a byte and sends it back as
 * a one-byte property.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    // D-NVC2 config tab: selected config (0x0310, editable) and audio levels (0x0400, read-only)
    // from the unit's 0x8104 property list
    public class nvc2ConfigSettings : UserControl
    {
        public RemoteUnit _r;
        private TextBox selectedConfig = new TextBox();
        private Label audioLevels = new Label();

        public nvc2ConfigSettings(RemoteUnit r)
        {
            this._r = r;
            this.selectedConfig.Width = 80;
            Button save = new Button();
            save.Content = "Save";
            save.Margin = new Thickness(2);
            save.Click += this.saveConfig;
            StackPanel row = new StackPanel();
            row.Orientation = Orientation.Horizontal;
            row.Children.Add(this.selectedConfig);
            row.Children.Add(save);

            StackPanel sp = new StackPanel();
            sp.Children.Add(new infoLabel("nvc2Config", "Selected config", row, ""));
            sp.Children.Add(new infoLabel("nvc2Levels", "Audio Levels", this.audioLevels, ""));
            this.Content = sp;

            // Unsubscribing on Unloaded keeps the unit's event from holding this control and
            // updating it after it leaves the tree.
            this._r.rnV2Received += this.v2Handler;
            this.Unloaded += ((object s, RoutedEventArgs e) =>
            {
                this._r.rnV2Received -= this.v2Handler;
            });
        }

        private void saveConfig(object sender, RoutedEventArgs e)
        {
            byte v;
            // TryParse accepts only 0 to 255, so text such as "300", "-1" or an empty box sends
            // nothing and shows no message.
            if (byte.TryParse(this.selectedConfig.Text, out v))
            {
                propertydefs p = new propertydefs("D-NVC2", 0x0310, "none", "Selected config", "config", "");
                p.len = 1;
                p._data[0] = v;
                p.save_to_unit(this._r);
            }
        }

        private void v2Handler(object s, rn_v2_EventArgs e)
        {
            // Other commands, and replies without a body, are dropped before any UI work is
            // queued.
            if (e.V2_Command != 0x8104 || e.Message == null)
            {
                return;
            }
            // Parsing is queued on the Dispatcher because the text box and label may only be
            // touched on their own thread.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.showProperties(e.Message, e.V2_Length);
            }));
        }

        // the frame holds id(16), length(16), data, ... as parse_v2_properties reads it
        private void showProperties(byte[] message, UInt16 len)
        {
            int i = 0;
            // For example, bytes 03 10 00 01 05 give id 0x0310 and len1 1, and then "5" in the
            // box, leaving i at 5.
            while (i < (len - 4) && i + 4 <= message.Length)
            {
                int id = (message[i] << 8) | message[i + 1];
                int len1 = (message[i + 2] << 8) | message[i + 3];
                i += 4;
                // A declared length that runs past the array ends parsing, so later reads stay
                // inside the buffer.
                if (i + len1 > message.Length)
                {
                    break;
                }
                if (id == 0x0310 && len1 > 0)
                {
                    this.selectedConfig.Text = message[i].ToString();
                }
                if (id == 0x0400)
                {
                    StringBuilder sb = new StringBuilder();
                    for (int k = 0; k < len1; k++)
                    {
                        // Bytes 12 and 40 display as "12 40", and an entry of length 0 clears the
                        // label.
                        sb.Append(message[i + k].ToString()).Append(' ');
                    }
                    this.audioLevels.Content = sb.ToString().TrimEnd();
                }
                i += len1;
            }
        }
    }
}
