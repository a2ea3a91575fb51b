using System;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    // The property-pane controls of a preset action tile. Each writes its command into the action (action_edit.set_cmd),
    // keyed by its rule type: 1 RN controls, 2 Dante set, 3 Dante clear.

    // Dante clear: the rx channel of the target whose subscription the preset clears
    public class nxc1r_pre_clr_dante : UserControl
    {
        public RemoteUnit _r_target;
        public RemoteUnit _c;
        public int _pre;
        public int _rule_type;

        // the target's rx channels, and an empty choice for none
        internal static ComboBox rxChoice(RemoteUnit target)
        {
            ComboBox rx = new ComboBox();
            rx.MinWidth = 140;
            // The blank first item lets "no channel" be chosen, and a stored empty command selects
            // it.
            rx.Items.Add("");
            foreach (string n in target.outNames)
            {
                // Unnamed channels are left out, so an item's position in the list is not its
                // channel number.
                if (n != "")
                {
                    rx.Items.Add(n);
                }
            }
            return rx;
        }

        // one horizontal row of a pane
        internal static StackPanel row(params UIElement[] items)
        {
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;
            sp.Margin = new Thickness(2);
            foreach (UIElement item in items)
            {
                sp.Children.Add(item);
            }
            return sp;
        }

        public nxc1r_pre_clr_dante(action_edit ae)
        {
            ComboBox rx = rxChoice(ae._r_target);
            // The match is by name, so a stored name that is no longer a channel name matches no
            // item.
            rx.SelectedItem = ae.get_cmd("3clr");
            // The handler is attached after the saved value is shown, so loading the pane writes
            // no command.
            rx.SelectionChanged += (s, e) => ae.set_cmd("3clr", (string)rx.SelectedItem);

            this.Content = row(new Label { Content = "Dante clear", MinWidth = 90 }, rx);
        }
    }

    // Dante set: an rx channel of the target subscribed to channel@device
    public class nxc1r_pre_set_dante : UserControl
    {
        public RemoteUnit _r_target;
        public RemoteUnit _c;
        public int _pre;
        public int _rule_type;

        public nxc1r_pre_set_dante(action_edit ae)
        {
            ComboBox rx = nxc1r_pre_clr_dante.rxChoice(ae._r_target);
            TextBox tx = new TextBox();
            tx.MinWidth = 160;
            tx.ToolTip = "channel@device";

            string cur = ae.get_cmd("2set");
            // The stored form is "rx=channel@device", split at the first '='. For example,
            // "In1=Out1@Console" gives rx "In1" and text "Out1@Console". With no '=', or '='
            // first, both fields show empty.
            int eq = cur.IndexOf('=');
            rx.SelectedItem = eq > 0 ? cur.Substring(0, eq) : "";
            tx.Text = eq > 0 ? cur.Substring(eq + 1) : "";

            Action store = () =>
            {
                string n = (string)rx.SelectedItem;
                // A half-filled entry (no channel, or text without '@') stores an empty command
                // instead of a partial one.
                ae.set_cmd("2set", string.IsNullOrEmpty(n) || !tx.Text.Contains("@") ? "" : n + "=" + tx.Text);
            };
            // Both handlers are attached after the fields are filled, so loading stores nothing.
            rx.SelectionChanged += (s, e) => store();
            tx.TextChanged += (s, e) => store();

            this.Content = nxc1r_pre_clr_dante.row(new Label { Content = "Dante set", MinWidth = 90 }, rx, new Label { Content = "from" }, tx);
        }
    }

    // RN controls: one Bluetooth action, the bytes RNAudioProperties sends for it (CB 01/04/05, CM 01 01/02)
    public class nxc1r_pre_rn_bt : UserControl
    {
        public nxc1r_pre_rn_bt(action_edit ae)
        {
            ComboBox bt = new ComboBox();
            bt.MinWidth = 140;
            bt.SelectedValuePath = "Value";
            string[] names = { "", "Pair", "Disconnect", "Reconnect", "Play", "Pause" };
            // This array is parallel to names: the same index is one choice, and both must keep
            // the same length.
            string[] cmds = { "", "CB\u0001", "CB\u0004", "CB\u0005", "CM\u0001\u0001", "CM\u0001\u0002" };
            for (int i = 0; i < names.Length; i++)
            {
                bt.Items.Add(new RuleEditor_2.r_ComboBoxItem { Text = names[i], Value = cmds[i] });
            }
            // SelectedValue is compared with each item's Value, so an empty or unknown command
            // selects the blank item or nothing.
            bt.SelectedValue = ae.get_cmd("1bt");
            bt.SelectionChanged += (s, e) => ae.set_cmd("1bt", (string)bt.SelectedValue);

            this.Content = nxc1r_pre_clr_dante.row(new Label { Content = "Bluetooth", MinWidth = 90 }, bt);
        }
    }

    // RN controls: the level (0-64) of mixer i, as SL<i><level D2>
    public class nxc1r_pre_rn_mixer : UserControl
    {
        int _i;
        action_edit _ae;
        Label name = new Label();
        Label val = new Label();
        Slider level = new Slider();
        /// <summary>
        /// When false, a change to the level only updates the label and writes no command.
        /// </summary>
        bool fireEvent = true;

        public nxc1r_pre_rn_mixer(action_edit ae, int i)
        {
            this._ae = ae;
            this.name.MinWidth = 90;
            this.val.MinWidth = 30;
            this.level.Minimum = 0;
            this.level.Maximum = 64;
            this.level.Width = 160;
            this.level.IsSnapToTickEnabled = true;
            this.level.TickFrequency = 1;
            this.level.VerticalAlignment = VerticalAlignment.Center;
            set_instance(i);
            this.level.ValueChanged += (s, e) =>
            {
                this.val.Content = ((int)this.level.Value).ToString();
                // D2 pads the level to two digits. For example, mixer 3 at level 7 gives "SL307",
                // and at 64 gives "SL364".
                if (this.fireEvent) this._ae.set_cmd("1mix" + this._i, "SL" + this._i + ((int)this.level.Value).ToString("D2"));
            };

            this.Content = nxc1r_pre_clr_dante.row(this.name, this.level, this.val);
        }

        /// <summary>
        /// This rebinds the control to another mixer: the key, label and shown level all follow i.
        /// </summary>
        public void set_instance(int i)
        {
            this._i = i;
            this.name.Content = "Mixer " + i;
            string cur = this._ae.get_cmd("1mix" + i);
            this.fireEvent = false;   // showing the saved level is not a choice: write no command
            // The level is taken as the last two characters, matching the D2 write. "SL307" reads
            // 7. A command of two characters or fewer, including none, shows 0. Non-digits there
            // make int.Parse throw.
            this.level.Value = cur.Length > 2 ? int.Parse(cur.Substring(cur.Length - 2)) : 0;
            this.fireEvent = true;
            // Set here because ValueChanged does not fire when the loaded level equals the current
            // one.
            this.val.Content = ((int)this.level.Value).ToString();
        }
    }
}
