using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace WpfApp3
{
    // the record of one preset action: nxc1rPresetMini.form_2_data writes the target host at 20, 16-bit values at 18 and 52, the commands at 54
    public class action_item
    {
        public byte[] raw_data = new byte[256];
    }

    // one action of a controller preset: on preset _pre the controller _c acts on _r_target
    public class action_edit
    {
        public static string[] rule_types = { "", "RN controls", "Dante set", "Dante clear" };

        public RemoteUnit _c;
        public RemoteUnit _r_target;
        public int _pre;
        public int _rule_type = 1;
        public action_item _ai = new action_item();
        public nxc1rPresetEditor _pree;

        // the pane controls' commands, keyed by the rule type they belong to (first character) and the control
        public Dictionary<string, string> cmds = new Dictionary<string, string>();

        public action_edit(RemoteUnit c, RemoteUnit target, int pre, nxc1rPresetEditor pree)
        {
            this._c = c;
            this._r_target = target;
            this._pre = pre;
            this._pree = pree;
        }

        public string get_rule_type_string()
        {
            return rule_types[this._rule_type];
        }

        // the commands of this action's rule type
        public List<string> rule_cmds()
        {
            return this.cmds.Where(kv => kv.Key[0] == (char)('0' + this._rule_type) && kv.Value != "").Select(kv => kv.Value).ToList();
        }

        public void set_cmd(string key, string text)
        {
            this.cmds[key] = text;
            this._pree.init_preset();
        }

        public string get_cmd(string key)
        {
            string s;
            return this.cmds.TryGetValue(key, out s) ? s : "";
        }

        public void delete_action_item(object sender, RoutedEventArgs e)
        {
            this._pree.presets[this._pre].Remove(this);
        }
    }
}
