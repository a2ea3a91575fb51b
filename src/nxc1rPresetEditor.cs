/*
 * Builds a preset editor in code: a preset picker, a picker of the other known units, an Add
 * button, a column of action tiles and a property pane. Five presets each hold a list of
 * action_edit. init_preset rebuilds the tiles of the chosen preset and re-encodes every action's
 * record from its commands. action_edit.set_cmd calls init_preset, so each edit of a command
 * re-encodes every action of the shown preset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WpfApp3
{
    // The presets of a D-NMC1R/D-NLC1R controller, composed in memory: each preset a list of actions on other units.
    public class nxc1rPresetEditor : UserControl
    {
        MainWindow _m;
        public RemoteUnit _c;
        /// <summary>
        /// The index is the preset number, 0 to 4, matching the items of presetSel.
        /// </summary>
        public List<action_edit>[] presets = new List<action_edit>[5];

        ComboBox presetSel = new ComboBox();
        ComboBox targetSel = new ComboBox();
        StackPanel tiles = new StackPanel();
        StackPanel pane = new StackPanel();
        /// <summary>
        /// The action whose properties the pane shows.
        /// </summary>
        action_edit _sel;

        public nxc1rPresetEditor(RemoteUnit c)
        {
            this._m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            this._c = c;
            for (int i = 0; i < this.presets.Length; i++)
            {
                this.presets[i] = new List<action_edit>();
                this.presetSel.Items.Add("Preset " + i);
            }
            this.presetSel.SelectedIndex = 0;
            this.presetSel.SelectionChanged += (s, e) => init_preset();
            this.presetSel.Margin = new Thickness(2);

            this.targetSel.MinWidth = 160;
            this.targetSel.SelectedValuePath = "Tag";
            this.targetSel.Margin = new Thickness(2);
            // The list is refilled each time it opens, so units found after the editor was built
            // appear.
            this.targetSel.DropDownOpened += (s, e) => fill_targets();
            fill_targets();

            Button add = new Button();
            add.Content = "Add";
            add.Margin = new Thickness(2);
            add.Click += add_action;

            StackPanel top = new StackPanel();
            top.Orientation = Orientation.Horizontal;
            top.Children.Add(this.presetSel);
            top.Children.Add(this.targetSel);
            top.Children.Add(add);

            this.tiles.MinWidth = 240;
            this.pane.Margin = new Thickness(10, 0, 0, 0);

            DockPanel dp = new DockPanel();
            DockPanel.SetDock(top, Dock.Top);
            DockPanel.SetDock(this.tiles, Dock.Left);
            dp.Children.Add(top);
            dp.Children.Add(this.tiles);
            dp.Children.Add(this.pane);
            this.Content = dp;
        }

        void fill_targets()
        {
            // SelectedValue is the RemoteUnit in Tag. Since units keeps one instance per key, the
            // reference match below restores the selection.
            object sel = this.targetSel.SelectedValue;
            this.targetSel.Items.Clear();
            // The controller itself is left out as a target.
            foreach (RemoteUnit u in this._m.units.Values.Where(u => u != this._c))
            {
                ComboBoxItem it = new ComboBoxItem();
                it.Content = u.userSuppliedName != "" ? u.userSuppliedName : u.key;
                it.Tag = u;
                this.targetSel.Items.Add(it);
                if (u == sel)
                {
                    this.targetSel.SelectedItem = it;
                }
            }
        }

        void add_action(object sender, RoutedEventArgs e)
        {
            RemoteUnit target = this.targetSel.SelectedValue as RemoteUnit;
            // Nothing is added until a target is chosen.
            if (target == null)
            {
                return;
            }
            this.presets[this.presetSel.SelectedIndex].Add(new action_edit(this._c, target, this.presetSel.SelectedIndex, this));
            init_preset();
        }

        public void init_preset()
        {
            int pre = this.presetSel.SelectedIndex;
            this.tiles.Children.Clear();
            // The pane keeps its content only while the selected action belongs to the shown
            // preset; after a preset switch or the action's removal, the next rebuild empties it.
            if (!this.presets[pre].Contains(this._sel))
            {
                this.pane.Children.Clear();
            }
            foreach (action_edit ae in this.presets[pre])
            {
                // Tiles are made anew on each call, so their click handlers capture the current
                // action.
                nxc1rPresetMini mini = new nxc1rPresetMini(ae._r_target, ae._c, ae, this);
                mini._pre = pre;
                mini._ai_rn = ae._ai;
                mini.Background = Brushes.Transparent;
                List<string> c = ae.rule_cmds();
                // Example: commands "a" and "b" give res "a;b" and rn_recs 2.
                mini.res = string.Join(";", c);
                mini.rn_recs = c.Count;
                // The record is zeroed before encoding, so bytes from a longer earlier encoding do
                // not remain.
                Array.Clear(ae._ai.raw_data, 0, ae._ai.raw_data.Length);
                mini.form_2_data();
                mini.MouseLeftButtonUp += (object s, MouseButtonEventArgs e) =>
                {
                    this._sel = ae;
                    mini._update_property_pane(this.pane);
                };
                this.tiles.Children.Add(mini);
            }
        }
    }
}
