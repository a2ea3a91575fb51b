/*
 * Holds one numbered property of a unit, its display settings and a 128-byte value buffer.
 * load_data fills the buffer from a received block. save_to_unit wraps the first len bytes in a
 * command frame and sends it to the unit's IP address.
 */
using ELRIVELDanteConsole;
using System;
using System.Windows.Controls;
using WpfApp1;

namespace WpfApp3
{
    public class propertydefs
    {
        /// <summary>
        /// Number of value bytes that load_data and save_to_unit use. The constructor leaves it at
        /// 0, so it must be set before either call. A value above 128 makes load_data throw.
        /// </summary>
        public int len;
        public string model;
        public UInt16 prop_id;
        public string render_control;
        public string label;
        public string att_panel;
        public string text_fmt;
        public byte[] _data = new byte[128];

        public propertydefs(string _model, UInt16 _prop_id, string _render_control, string _label, string _att_panel, string _txt_fmt)
        {
            this.model = _model;
            this.prop_id = _prop_id;
            this.render_control = _render_control;
            this.label = _label;
            this.att_panel = _att_panel;
            this.text_fmt = _txt_fmt;
        }
        public void load_data(byte[] _src, int _src_index)
        {
            // Clearing first zeroes any bytes left over from a longer earlier value.
            Array.Clear(this._data, 0, 128);
            Array.Copy(_src, _src_index, this._data, 0, this.len);
        }

        public void save_to_unit(RemoteUnit _r)
        {
            // The payload is prop_id in 2 bytes, then len in 2 bytes, then the data. With len 3 it
            // is 7 bytes long.
            byte[] _pd = new byte[4 + len];
            rn_v2_packet_builder pb = new rn_v2_packet_builder();
            pb.build_header();
            _r._m.DU.danteSet16bitInt(0, _pd, prop_id);
            _r._m.DU.danteSet16bitInt(2, _pd, (UInt16)len);
            Array.Copy(_data, 0, _pd, 4, len);
            pb.add_cmd_frame(0x0105, _pd);
            // Only the first _ptr bytes of the builder's buffer form the packet.
            byte[] _send = new byte[pb._ptr];
            Array.Copy(pb._raw_cmd, _send, pb._ptr);

            using (mdnsListener _l = new mdnsListener(_r.ip, 18700, false, ""))
            {
                _l.sendBytes(_send, _r.ip, 18700);
            }
            Console.WriteLine("Hey");

        }
        


    }
}
