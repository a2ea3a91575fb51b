/*
 * Shows a drop-down of the action_edit rule types with an OK button, preselecting the action's
 * current type. OK writes the chosen index back to the action and makes the preset editor rebuild
 * through init_preset. With nothing selected it only closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    // Chooses the rule type of a preset action
    public class RuleEditor_2 : Window
    {
        /// <summary>
        /// ToString supplies the text shown in the list, and SelectedValuePath "Value" makes
        /// SelectedValue the boxed int index.
        /// </summary>
        public class r_ComboBoxItem
        {
            public string Text { get; set; }
            public object Value { get; set; }

            public override string ToString()
            {
                return this.Text;
            }
        }

        action_edit _ae;
        nxc1rPresetEditor _pree;
        ComboBox ruleSel = new ComboBox();

        public RuleEditor_2(action_edit ae, nxc1rPresetEditor pree)
        {
            this._ae = ae;
            this._pree = pree;
            this.Title = "Rule";
            this.SizeToContent = SizeToContent.WidthAndHeight;

            this.ruleSel.SelectedValuePath = "Value";
            this.ruleSel.MinWidth = 160;
            this.ruleSel.Margin = new Thickness(5);
            // Starting at 1 leaves out the empty name at index 0, so the values run from 1 to 3; a
            // _rule_type of 0 leaves nothing selected.
            for (int i = 1; i < action_edit.rule_types.Length; i++)
            {
                r_ComboBoxItem rc = new r_ComboBoxItem();
                rc.Text = action_edit.rule_types[i];
                rc.Value = i;
                this.ruleSel.Items.Add(rc);
            }
            this.ruleSel.SelectedValue = ae._rule_type;

            Button ok = new Button();
            ok.Content = "OK";
            ok.Margin = new Thickness(5);
            ok.Click += OK;

            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;
            sp.Children.Add(this.ruleSel);
            sp.Children.Add(ok);
            this.Content = sp;
        }

        private void OK(object sender, RoutedEventArgs e)
        {
            if (this.ruleSel.SelectedValue != null)
            {
                // E.g. the third entry has Value 3, so rule_cmds afterwards keeps only the keys
                // beginning with '3'.
                this._ae._rule_type = (int)this.ruleSel.SelectedValue;
                this._pree.init_preset();
            }
            this.Close();
        }
    }
}
