/*
 * Builds a strip for one channel of a RemoteUnit. It stacks a text block for the channel, a
 * vertical slider that snaps to whole levels from 0 to 64, and a row holding the PH switch and a
 * mode label. Only a finished thumb drag hands a level command to add2Q, and only while fireEvent
 * is true; updateOALabel refreshes the mode label from _r._oa.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace WpfApp3
{
    public class Attenuator : UserControl
    {
        public RemoteUnit _r;
        public int _chan;
        public bool fireEvent = true;
        public Slider s1;
        public TextBlock channel;
        public ToggleSwitch PH;
        public TextBlock oaLabel;

        public Attenuator(RemoteUnit r, int chan)
        {
            this._r = r;
            this._chan = chan;
            this.channel = new TextBlock();
            this.channel.HorizontalAlignment = HorizontalAlignment.Center;
            this.s1 = new Slider();
            this.s1.Orientation = Orientation.Vertical;
            this.s1.Minimum = 0;
            this.s1.Maximum = 64;
            this.s1.TickFrequency = 1;
            this.s1.IsSnapToTickEnabled = true;
            this.s1.Height = 200;
            this.s1.HorizontalAlignment = HorizontalAlignment.Center;
            // DragCompleted is a routed event raised by the slider's inner Thumb, so one command
            // is built per drag rather than one per step. Changes made by keyboard or by code
            // raise nothing.
            this.s1.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(this.levelDragged));
            this.PH = new ToggleSwitch();
            this.PH.IsHitTestVisible = false;
            // Any _oa value other than 1 shows OFF, and clicks never reach the switch.
            this.PH.state = this._r._oa[chan] == 1;
            this.oaLabel = new TextBlock();
            StackPanel mode = new StackPanel();
            mode.Orientation = Orientation.Horizontal;
            mode.HorizontalAlignment = HorizontalAlignment.Center;
            mode.Children.Add(this.PH);
            mode.Children.Add(this.oaLabel);
            StackPanel sp = new StackPanel();
            sp.Children.Add(this.channel);
            sp.Children.Add(this.s1);
            sp.Children.Add(mode);
            this.Content = sp;
            this.updateOALabel();
        }

        private void levelDragged(object sender, DragCompletedEventArgs e)
        {
            if (this.fireEvent)
            {
                // E.g. channel 2 released at level 7 gives "SL2" + "07" = "SL207".
                this._r._m.cmdQ.add2Q(this._r, "SL" + this._chan + ((int)this.s1.Value).ToString("D2"));
            }
        }

        public void updateOALabel()
        {
            this.oaLabel.Text = " Mode " + this._r._oa[this._chan];
        }
    }
}
