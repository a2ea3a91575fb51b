/*
 * Builds a column of buttons for presets 0 to 4; a click hands "MP" plus the button's index to
 * add2Q with 8 and 80. showActive gives the button at _preset_active the style "ButtonStyle3" and
 * the others "ButtonStyle99". It runs at construction and, on the UI thread, each time
 * presetUpdated fires until the control is unloaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    // RU-NMP44 presets 0-4 (index 5 is the VAD slot): a click recalls one, the active one is highlighted
    public class ncx4Presets : UserControl
    {
        public RemoteUnit _r;
        private Button[] presets = new Button[5];

        public ncx4Presets(RemoteUnit r)
        {
            this._r = r;
            StackPanel sp = new StackPanel();
            for (int i = 0; i < this.presets.Length; i++)
            {
                Button b = new Button();
                b.Content = "Preset " + i.ToString();
                b.Tag = i;
                b.Width = 160;
                b.HorizontalAlignment = HorizontalAlignment.Left;
                b.Click += ((object s, RoutedEventArgs e) =>
                {
                    // The index is read from the clicked button's Tag, so the third button yields
                    // "MP2".
                    this._r._m.cmdQ.add2Q(this._r, "MP" + ((Button)s).Tag.ToString(), 8, 80);
                });
                this.presets[i] = b;
                sp.Children.Add(b);
            }
            this.Content = sp;
            this.showActive();

            this._r.presetUpdated += this.updatePresets;
            this.Unloaded += ((object s, RoutedEventArgs e) =>
            {
                this._r.presetUpdated -= this.updatePresets;
            });
        }

        private void showActive()
        {
            // FindResource throws when a key is missing. At construction the control has no parent
            // yet, so both keys must resolve from the application's resources.
            Style active = (Style)this.FindResource("ButtonStyle3");
            Style other = (Style)this.FindResource("ButtonStyle99");
            for (int i = 0; i < this.presets.Length; i++)
            {
                // A _preset_active outside 0 to 4, such as 5, leaves every button in the other
                // style.
                this.presets[i].Style = (i == this._r._preset_active) ? active : other;
            }
        }

        private void updatePresets(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.showActive();
            }));
        }
    }
}
