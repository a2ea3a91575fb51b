/*
 * Shows a unit's voice-detection values in labelled rows and lets three of them be edited, each
 * through a text box and a Save button that hand a command plus the typed number to add2Q.
 * showValues copies _r's fields into the controls at construction. It runs again on the UI thread
 * whenever vadUpdated fires until unload, and each refresh overwrites unsaved typing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    // RU-NMP44 voice detection: state, threshold, release time, priority channel, release ramp
    public class ncx4vad : UserControl
    {
        public RemoteUnit _r;
        private Label state = new Label();
        private Label releaseRamp = new Label();
        private TextBox threshold = new TextBox();
        private TextBox releaseTime = new TextBox();
        private TextBox priorityChan = new TextBox();

        public ncx4vad(RemoteUnit r)
        {
            this._r = r;
            StackPanel sp = new StackPanel();
            // The Label itself is the infoLabel's data, so showValues can update it in place
            // inside the row.
            sp.Children.Add(new infoLabel("vadState", "VAD State", this.state, ""));
            // Only the threshold uses "D2": typing 5 sends "SVTH05", while the other two rows use
            // default formatting, so 5 gives "SVRT5".
            sp.Children.Add(this.saveRow("vadThreshold", "Threshold", this.threshold, "SVTH", "D2"));
            sp.Children.Add(this.saveRow("vadReleaseTime", "Release Time", this.releaseTime, "SVRT", ""));
            sp.Children.Add(this.saveRow("vadPriorityChan", "Priority Channel", this.priorityChan, "SVPC", ""));
            sp.Children.Add(new infoLabel("vadReleaseRamp", "Release Ramp", this.releaseRamp, ""));
            this.Content = sp;
            this.showValues();

            this._r.vadUpdated += this.updateVAD;
            this.Unloaded += ((object s, RoutedEventArgs e) =>
            {
                this._r.vadUpdated -= this.updateVAD;
            });
        }

        private infoLabel saveRow(string name, string label, TextBox txt, string cmd, string fmt)
        {
            txt.Width = 80;
            Button save = new Button();
            save.Content = "Save";
            save.Margin = new Thickness(2);
            save.Click += ((object s, RoutedEventArgs e) =>
            {
                int v;
                // Text that isn't a whole number, such as "" or "1.5", sends nothing and shows no
                // message.
                if (int.TryParse(txt.Text, out v))
                {
                    this._r._m.cmdQ.add2Q(this._r, cmd + v.ToString(fmt), 8, 80);
                }
            });
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;
            sp.Children.Add(txt);
            sp.Children.Add(save);
            return new infoLabel(name, label, sp, "");
        }

        private void showValues()
        {
            this.state.Content = this._r.vad_state.ToString();
            this.threshold.Text = this._r.vad_energy_thresh.ToString();
            this.releaseTime.Text = this._r.vad_release_time.ToString();
            this.priorityChan.Text = this._r.vad_priority_chan.ToString();
            this.releaseRamp.Content = this._r._releaseRamp.ToString();
        }

        private void updateVAD(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.showValues();
            }));
        }
    }
}
