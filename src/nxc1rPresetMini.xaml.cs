/*
 * A small preset entry for one target unit _r, with _c as a second unit passed on to the Dante
 * editors. The constructor works out, from the unit's flags and model, how many editors of each
 * kind the preset needs. _update_property_pane builds those editors into a given panel and also
 * keeps them in lists. form_2_data writes the host name, the record count and the res text into
 * _ai_rn's raw data at fixed offsets. Delete and edit are passed on to the action_edit and preset
 * editor given at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for nxc1rPresetMini.xaml
    /// </summary>
    public partial class nxc1rPresetMini : UserControl
    {
        private MainWindow _m;
        public RemoteUnit _r;
        public RemoteUnit _c;
        /// <summary>
        /// This is copied into each Dante editor when the pane is built, so it must be set before
        /// _update_property_pane.
        /// </summary>
        public int _pre;
        public int _pre_dante_clear=0;
        public int _pre_dante_set = 0;
        public int _pre_rn_bt = 0;
        public int _pre_rn_mixers = 0;
        public int _pre_rn_levels = 0;
        public int _pre_rn_gains = 0;
        public int _pre_rn_ctrls = 0;
        public action_item _ai_rn;

        public int rn_recs;



        public string res = "";

        public List<nxc1r_pre_clr_dante> danteClr = new List<nxc1r_pre_clr_dante>();
        public List<nxc1r_pre_set_dante> danteSet = new List<nxc1r_pre_set_dante>();
        public List<nxc1r_pre_rn_mixer> mixers = new List<nxc1r_pre_rn_mixer>();
        public List<nxc1r_pre_rn_bt> bts = new List<nxc1r_pre_rn_bt>();

        public action_edit _ae;
        public nxc1rPresetEditor _pree;

        public nxc1rPresetMini(RemoteUnit r, RemoteUnit c, action_edit ae, nxc1rPresetEditor pree)
        {
            InitializeComponent();
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            _r = r;
            _c = c;
            _ae = ae;
            _pree = pree;
            this.unitName.Text = _r.userSuppliedName;
            this.ruleName.Text = ae.get_rule_type_string();

            // A unit with Dante controls gets one clear editor and one set editor. Model names are
            // compared exactly and with matching case.
            if(this._m.DU.checkUnitFlag(_r, MainWindow.UNITFLAG_DANTECTRLS))
            {
                _pre_dante_clear = 1;
                _pre_dante_set=1;
            }
            if (_r.model == "RU-NMP44")
            {
                // An RU-NMP44 gets six mixer editors, numbered 0 to 5 in the pane.
                _pre_rn_mixers = 6;
                _pre_rn_levels = 1;
            }
            if(_r.model=="D-BTN44" || _r.model == "D-BTN21")
            {
                _pre_rn_bt = 1;
            }
        }
        public void _update_property_pane(StackPanel pane)
        {
            // Only the pane is cleared. The lists are not, so each call adds another full set of
            // editors to them.
            pane.Children.Clear();
            for (int i = 0; i < this._pre_dante_clear; i++)
            {
                nxc1r_pre_clr_dante dante = new nxc1r_pre_clr_dante(this._ae);
                dante._r_target = this._r;
                dante._pre = this._pre;
                dante._c = this._c;
                // The clear editor is given rule type 3 and the set editor rule type 2.
                dante._rule_type = 3;
                pane.Children.Add(dante);
                danteClr.Add(dante);
            }
            for (int i = 0; i < this._pre_dante_set; i++)
            {
                nxc1r_pre_set_dante dante = new nxc1r_pre_set_dante(this._ae);
                dante._r_target = this._r;
                dante._pre = this._pre;
                dante._c = this._c;
                dante._rule_type = 2;
                pane.Children.Add(dante);
                danteSet.Add(dante);
            }

            for (int i = 0; i < this._pre_rn_bt; i++)
            {
                nxc1r_pre_rn_bt bt = new nxc1r_pre_rn_bt(this._ae);
                pane.Children.Add(bt);
                bts.Add(bt);
            }


            for (int i=0; i<this._pre_rn_mixers; i++)
            {
                nxc1r_pre_rn_mixer _mixer = new nxc1r_pre_rn_mixer(this._ae, i);
                _mixer.set_instance(i);
                pane.Children.Add(_mixer);
                mixers.Add(_mixer);
            }
            
        }

        public void form_2_data()
        {
            // This requires _ai_rn to be set. ASCII encoding turns any non-ASCII character of the
            // host name or res into '?'.
            this._m.DU.danteSetString(20, _ai_rn.raw_data, Encoding.ASCII.GetBytes(_r.hostName));
            this._m.DU.danteSet16bitInt(18, _ai_rn.raw_data, 1);
            // The cast keeps only the low 16 bits, so 70000 records are written as 4464.
            this._m.DU.danteSet16bitInt(52, _ai_rn.raw_data, (UInt16)rn_recs);
            this._m.DU.danteSetString(54, _ai_rn.raw_data, Encoding.ASCII.GetBytes(res));
        }




        public void SaveMe(object sender, RoutedEventArgs e)
        {


        }

        private void DeleteMe(object sender, RoutedEventArgs e)
        {
            this._ae.delete_action_item(sender, e);
            // The preset is rebuilt after the delete so its display reflects the remaining items.
            this._pree.init_preset();

        }

        private void EditMe(object sender, RoutedEventArgs e)
        {
            // The editor is opened without blocking, so this entry stays usable while it is open.
            RuleEditor_2 re = new RuleEditor_2(this._ae, this._pree);
            re.Show();
        }
    }
}
