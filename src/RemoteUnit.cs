/*
 * Holds everything known about one unit, filled from mDNS answers, the ARC channel query and the
 * reply handlers, and raises events for the displays when the On methods are called. The answered
 * event links PacketBridge, which sets it on each matched reply, to cmdQueue, which resets it
 * before each send and then waits on it. Fields are written from listener, worker and thread-pool
 * threads and read on the UI thread, and this class takes no lock.
 */
using System;
using System.Text;
using System.Threading;

namespace WpfApp3
{
    // One unit found on the network: what it reported, and the events its replies raise.
    // Only _m is a WPF type here, so the protocol code runs without WPF.
    public class RemoteUnit
    {
        /// <summary>
        /// Back reference to the window, set when discovery creates the unit.
        /// </summary>
        public MainWindow _m;
        /// <summary>
        /// Key in MainWindow.units: the host name with its dashes turned into underscores.
        /// </summary>
        public string key = "";
        public string hostName = "";
        public string userSuppliedName = "";
        /// <summary>
        /// Empty until discovery reports an address; a cmdQueue send before then fails to parse the
        /// address and is flagged as a timeout.
        /// </summary>
        public string ip = "";
        public string mac = "";
        public string model = "";
        public string mfr = "";
        public string version = "";
        public string dantemodel = "";
        public string dantefw = "";
        public string dantehw = "";
        public string danteboot = "";
        public string route = "";
        public string media_artist = "";
        public string media_title = "";
        public string bt_peer_name = "";
        public string bt_device_name = "";

        /// <summary>
        /// Channel counts; getDanteChannels sets inChans from the receive list only while it is
        /// still 0.
        /// </summary>
        public UInt16 inChans;
        public UInt16 outChans;
        public int outChansAvailable = -1;   // bit i: output i; every output until QC names them (OC)
        public int bt_pairing_state;
        public int _preset_active;
        public int _releaseRamp;
        public int vad_state;
        public int vad_energy_thresh;
        public int vad_release_time;
        public int vad_priority_chan;

        public byte bt_led_dim_val;
        public byte bt_led_dim_timeout;
        public byte bt_pair_timeout;
        public byte mcu_audio_sample_rate;
        public byte mcu_audio_mix_chan_1_2;
        public byte bt_pair_btn_disable;

        public bool bt_link_back_enable;
        public bool bt_pin_pair_enable;
        public bool bt_playing;

        /// <summary>
        /// Per-channel values for up to 16 channels; _mix is 16 by 16.
        /// </summary>
        public int[] _l = new int[16];
        public int[] _g = new int[16];
        public int[] _p = new int[16];
        public int[] _oa = new int[16];
        public int[] _meter = new int[16];
        public int[] _inFilters = new int[16];
        public int[,] _mix = new int[16, 16];
        /// <summary>
        /// The first index is one of six slots, matching the six entries of _pre_mx_en and
        /// _pre_out_en.
        /// </summary>
        public int[,] _pre_out_lv = new int[6, 16];
        public string[] _pre_mx_en = { "", "", "", "", "", "" };
        public string[] _pre_out_en = { "", "", "", "", "", "" };
        public int[,,] _pre_mx_level = new int[6, 16, 16];
        /// <summary>
        /// The constructor fills these three with empty strings, so readers can test for a name
        /// without a null check. The loop takes its bound from inNames, so all three arrays must
        /// keep the same length.
        /// </summary>
        public string[] inNames = new string[16];
        public string[] outNames = new string[16];
        public string[] receiverMaps = new string[16];
        public byte[] prop_data = new byte[2048];

        // the UNITFLAG_ / UNIT_FFLAG_ bits, set and read through danteUtils
        public UInt64 unitFlags;

        // set by PacketBridge on every reply from this unit; cmdQueue waits on it
        public AutoResetEvent answered = new AutoResetEvent(false);

        public RemoteUnit()
        {
            for (int i = 0; i < this.inNames.Length; i++)
            {
                this.inNames[i] = "";
                this.outNames[i] = "";
                this.receiverMaps[i] = "";
            }
        }

        /// <summary>
        /// Each event fires on the thread that calls its On method, which is not necessarily the UI
        /// thread.
        /// </summary>
        public event EventHandler<rn_v2_EventArgs> rnV2Received;
        public event EventHandler levelsUpdated;
        public event EventHandler varUpdated;
        public event EventHandler presetUpdated;
        public event EventHandler modelUpdated;
        public event EventHandler versionUpdated;
        public event EventHandler mixerLevelsUpdated;
        public event EventHandler gainsUpdated;
        public event EventHandler outAttensUpdated;
        public event EventHandler phantomsUpdated;
        public event EventHandler propsUpdated;
        public event EventHandler mediaUpdated;
        public event EventHandler vadUpdated;
        public event EventHandler inputFiltersUpdated;
        public event EventHandler routeUpdated;
        // each command sent to the unit ("> ...") and each reply from it ("< ...")
        public event EventHandler<string> trafficUpdated;

        /// <summary>
        /// Each On method does nothing when no handler is subscribed.
        /// </summary>
        public void OnRnV2Received(rn_v2_EventArgs e) { rnV2Received?.Invoke(this, e); }
        public void OnLevelUpdated(EventArgs e) { levelsUpdated?.Invoke(this, e); }
        public void OnVarUpdated(EventArgs e) { varUpdated?.Invoke(this, e); }
        public void OnPresetUpdated(EventArgs e) { presetUpdated?.Invoke(this, e); }
        public void OnModelUpdated(EventArgs e) { modelUpdated?.Invoke(this, e); }
        public void OnVersionUpdated(EventArgs e) { versionUpdated?.Invoke(this, e); }
        public void OnMixerLevelUpdated(EventArgs e) { mixerLevelsUpdated?.Invoke(this, e); }
        public void OnGainsUpdated(EventArgs e) { gainsUpdated?.Invoke(this, e); }
        public void OnOutAttensUpdated(EventArgs e) { outAttensUpdated?.Invoke(this, e); }
        public void OnPhantomsUpdated(EventArgs e) { phantomsUpdated?.Invoke(this, e); }
        public void OnPropsUpdated(EventArgs e) { propsUpdated?.Invoke(this, e); }
        public void OnMediaUpdated(EventArgs e) { mediaUpdated?.Invoke(this, e); }
        public void OnVADUpdated(EventArgs e) { vadUpdated?.Invoke(this, e); }
        public void OnInputFilterUpdated(EventArgs e) { inputFiltersUpdated?.Invoke(this, e); }
        public void OnRouteUpdated(EventArgs e) { routeUpdated?.Invoke(this, e); }

        // the bytes as text where every byte is printable, else as hex
        public void OnTrafficUpdated(string direction, byte[] data)
        {
            // Copying the delegate first means that a handler removed by another thread between
            // the check and the call cannot lead to a null call.
            EventHandler<string> h = trafficUpdated;
            // Without a subscriber the bytes are not formatted at all.
            if (h == null) return;
            bool printable = true;
            foreach (byte b in data)
            {
                // Only bytes 0x20 to 0x7E count as printable, so a trailing CR or LF sends the
                // whole datagram to hex.
                if (b < 0x20 || b > 0x7E) printable = false;
            }
            // Example: sending "QC" gives "> QC"; bytes 01 AB give "> 01 AB"; empty data counts as
            // printable and gives "> ".
            h(this, direction + " " + (printable ? Encoding.ASCII.GetString(data) : BitConverter.ToString(data).Replace("-", " ")));
        }
    }

    public class rn_v2_EventArgs : EventArgs
    {
        public UInt16 V2_Command;
        public UInt16 V2_Length;
        public byte[] Message;

        public rn_v2_EventArgs(UInt16 type, UInt16 length, RemoteUnit rn, byte[] data)
        {
            this.V2_Command = type;
            this.V2_Length = length;
            // Message refers to the caller's own array, so later writes to that array show here.
            this.Message = data;
        }
    }

    public class rn_v1_var_EventArgs : EventArgs
    {
        public string Var_Name;
        public string Var_Val;

        public rn_v1_var_EventArgs(string name, string val, RemoteUnit rn)
        {
            this.Var_Name = name;
            this.Var_Val = val;
        }
    }
}
