using System;

namespace WpfApp1
{
    // a V2 packet: "V2", an 18-byte header (byte 0 = number of frames, bytes 6-7 = device), then frames
    // of type, length (= data length + 4) and data, big-endian
    public class rn_v2_packet_builder
    {
        public byte[] _raw_cmd = new byte[0];
        public int _ptr;

        public void build_header()
        {
            this._raw_cmd = new byte[20];
            this._raw_cmd[0] = (byte)'V';
            this._raw_cmd[1] = (byte)'2';
            this._ptr = 20;
        }

        public void add_cmd_frame(UInt16 type, byte[] data)
        {
            Array.Resize(ref this._raw_cmd, this._ptr + 4 + data.Length);
            this._raw_cmd[this._ptr++] = (byte)(type >> 8);
            this._raw_cmd[this._ptr++] = (byte)type;
            this._raw_cmd[this._ptr++] = (byte)((data.Length + 4) >> 8);
            this._raw_cmd[this._ptr++] = (byte)(data.Length + 4);
            Array.Copy(data, 0, this._raw_cmd, this._ptr, data.Length);
            this._ptr += data.Length;
            this._raw_cmd[2]++;
        }
    }
}
