/*
 * Discovers units through two mDNS listeners, keeps each unit once in the units dictionary shared
 * with PacketBridge, and shows one UnitDisplayPanel per unit in viewRNUnits. Listener callbacks
 * and the poll timer run off the UI thread. They only touch units, the command queue and the
 * bootloader, and they hand every panel change to the Dispatcher. A panel is never edited in
 * place: it is rebuilt from its RemoteUnit and replaces the old panel at the same position.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ELRIVELDanteConsole;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: the start. Finds the units, keeps them in units, shows a panel for each.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Bits in RemoteUnit.unitFlags that say which kinds of data a unit offers;
        /// updateDisplayFlagged redraws only units carrying the requested bit.
        /// </summary>
        public const UInt64 UNITFLAG_DANTECTRLS = 0x0001;
        public const UInt64 UNITFLAG_AUDIO_LEVELS = 0x0002;
        public const UInt64 UNITFLAG_RUTRADIOBASICS = 0x0004;

        public DanteUtilities.danteUtils DU = new DanteUtilities.danteUtils();
        public ConcurrentDictionary<string, RemoteUnit> units = new ConcurrentDictionary<string, RemoteUnit>();
        public PacketBridge pb;
        public cmdQueue cmdQ = new cmdQueue();
        public picBootloader pic = new picBootloader();
        /// <summary>
        /// MAC of a unit whose bootloader start waits for that unit to be announced again;
        /// danteDeviceFound consumes it once, under the pic lock.
        /// </summary>
        public string wait4upgradeMAC = "";
        public bool factoryMode;

        static readonly string[] rutRadioModels = { "D-NMC1", "D-NLC1", "D-NMC1-FACTORY", "D-NLC1-FACTORY", "D-NMC1R", "D-NLC1R" };

        mdnsListener arcListener;
        mdnsListener cmcListener;
        System.Timers.Timer qcTimer;

        public MainWindow()
        {
            InitializeComponent();
            this.factoryMode = Environment.GetCommandLineArgs().Contains("-factory");
            if (this.factoryMode) this.programming.Visibility = Visibility.Visible;

            this.pb = new PacketBridge(this.units);
            this.pb.pb_initialization();

            this.arcListener = new mdnsListener("224.0.0.251", 5353, true, "_netaudio-arc._udp.local");
            this.arcListener.deviceFound += this.danteDeviceFound;
            this.cmcListener = new mdnsListener("224.0.0.251", 5353, true, "_netaudio-cmc._udp.local");
            this.cmcListener.deviceFound += this.danteDeviceFound;

            // Every 10 s each known unit is sent QC. The UI check that follows does not wait for
            // those answers, so a timeout flag set during one round reaches the panel on a later
            // tick.
            this.qcTimer = new System.Timers.Timer(10000);
            this.qcTimer.Elapsed += (s, e) =>
            {
                foreach (RemoteUnit r in this.units.Values)
                {
                    this.cmdQ.add2Q(r, "QC");
                }
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    foreach (UnitDisplayPanel p in this.viewRNUnits.Children.OfType<UnitDisplayPanel>().ToList())
                    {
                        if (p._r == null) continue;
                        bool err = this.DU.checkUnitFlag(p._r, UnitDisplayPanel.UNITFLAG_TIMEOUT2);
                        // A panel is rebuilt only when its error widget disagrees with the
                        // TIMEOUT2 flag, not on every tick.
                        if (err != (p.errWidget.Visibility == Visibility.Visible)) this.updateDisplay(p._r);
                    }
                }));
            };
            this.qcTimer.Start();
        }

        // one instance of a Dante service (arc or cmc) from an mDNS answer; runs on the listener's thread
        void danteDeviceFound(mdnsDevice d)
        {
            // Example: host "box-1.local" gives hostName "box-1" and key "box_1"; updateDisplay
            // turns underscores back into dashes when no instance name is known.
            string host = d.host.EndsWith(".local") ? d.host.Substring(0, d.host.Length - 6) : d.host;
            string key = host.Replace('-', '_');
            RemoteUnit candidate = new RemoteUnit { key = key, hostName = host, _m = this };
            // GetOrAdd returns the stored unit when the key already exists, so both listeners and
            // repeated answers update one RemoteUnit; candidate is kept only on the first
            // sighting.
            RemoteUnit r = this.units.GetOrAdd(key, candidate);

            r.userSuppliedName = d.instance;
            // An answer without an address keeps the last known ip.
            if (d.ip != "") r.ip = d.ip;
            string v;
            if (d.txt.TryGetValue("mf", out v)) r.mfr = v;
            if (d.txt.TryGetValue("model", out v)) r.model = v;
            if (d.txt.TryGetValue("router_info", out v)) r.dantemodel = v;
            if (d.txt.TryGetValue("router_vers", out v)) r.dantefw = v;
            if (d.txt.TryGetValue("id", out v)) r.mac = macFromId(v);
            this.DU.setUnitFlag(r, UNITFLAG_DANTECTRLS);

            // Only the call that inserted the unit starts the channel query and the first QC, so
            // these run once per unit even when both listeners race.
            if (r == candidate)
            {
                Task.Run(() => this.DU.getDanteChannels(r));
                this.cmdQ.add2Q(r, "QC");
            }

            // both listeners' threads can get here at once for one unit: only one may start the bootloader
            lock (this.pic)
            {
                // Without the empty check, a unit with no mac would match a cleared
                // wait4upgradeMAC and start the sequence.
                if (r.mac != "" && r.mac == this.wait4upgradeMAC)
                {
                    this.wait4upgradeMAC = "";
                    this.pic._r = r;
                    this.pic.commandIndex = 0;
                    this.pic.sendCommand(this.pic.commandSequence[0]);
                }
            }

            // updateDisplay touches WPF elements, so it is posted to the UI thread.
            this.Dispatcher.BeginInvoke((Action)(() => { this.updateDisplay(r); }));
        }

        // 001dc1fffe5279b6 (EUI-64) or 001dc15279b6 -> 00:1d:c1:52:79:b6
        static string macFromId(string id)
        {
            // A 16-digit id loses digits 6 to 9, the middle of the EUI-64; an odd trailing digit
            // is dropped by the pair loop.
            if (id.Length == 16) id = id.Substring(0, 6) + id.Substring(10);
            List<string> parts = new List<string>();
            for (int i = 0; i + 1 < id.Length; i += 2)
            {
                parts.Add(id.Substring(i, 2));
            }
            // Example: "AABBCCDDEEFF" becomes "aa:bb:cc:dd:ee:ff".
            return string.Join(":", parts).ToLower();
        }

        public void updateDisplay(RemoteUnit rn)
        {
            // This method only adds these flags. A unit with a version or a listed model then
            // stays selectable by updateDisplay_Controllable or updateDisplay_Controls.
            if (rn.version != "") this.DU.setUnitFlag(rn, UNITFLAG_AUDIO_LEVELS);
            if (rutRadioModels.Contains(rn.model)) this.DU.setUnitFlag(rn, UNITFLAG_RUTRADIOBASICS);

            UnitDisplayPanel panel = new UnitDisplayPanel(rn);
            panel.unitName.Text = string.IsNullOrEmpty(rn.userSuppliedName) ? rn.key.Replace('_', '-') : rn.userSuppliedName;
            panel.unitIP.Text = rn.ip;
            panel.unitModel.Text = rn.model;
            panel.unitMFR.Text = rn.mfr;
            panel._r = rn;

            // Panels are matched by key, so the new panel takes the old one's index and the order
            // of the list stays stable across redraws.
            UnitDisplayPanel old = this.viewRNUnits.Children.OfType<UnitDisplayPanel>().FirstOrDefault(p => p._r != null && p._r.key == rn.key);
            if (old == null)
            {
                this.viewRNUnits.Children.Add(panel);
                return;
            }
            int idx = this.viewRNUnits.Children.IndexOf(old);
            this.viewRNUnits.Children.RemoveAt(idx);
            this.viewRNUnits.Children.Insert(idx, panel);
        }

        public void updateDisplay_Controls(RemoteUnit rn)
        {
            this.updateDisplayFlagged(rn, UNITFLAG_RUTRADIOBASICS);
        }

        public void updateDisplay_Controllable(RemoteUnit rn)
        {
            this.updateDisplayFlagged(rn, UNITFLAG_AUDIO_LEVELS);
        }

        public void updateDisplay_Dante(RemoteUnit rn)
        {
            this.updateDisplayFlagged(rn, UNITFLAG_DANTECTRLS);
        }

        // drop the panels of units that are gone, then redraw rn (null: every unit) when it carries flag
        void updateDisplayFlagged(RemoteUnit rn, UInt64 flag)
        {
            // ToList takes a snapshot of the children so that removing while iterating is allowed;
            // panels of units no longer in units are dropped.
            foreach (UnitDisplayPanel p in this.viewRNUnits.Children.OfType<UnitDisplayPanel>().ToList())
            {
                if (p._r != null && !this.units.ContainsKey(p._r.key)) this.viewRNUnits.Children.Remove(p);
            }
            foreach (RemoteUnit r in this.units.Values)
            {
                // A null rn redraws every unit that has all bits of flag set; otherwise only rn is
                // redrawn, and only when it carries the flag.
                if ((rn == null || r == rn) && this.DU.checkUnitFlag(r, flag)) this.updateDisplay(r);
            }
        }

        public void sendBytes2Unit(string ip, int port, string hex)
        {
            // Convert.FromHexString throws on an odd length or a non-hex character, before
            // anything is sent.
            byte[] data = Convert.FromHexString(hex);
            // A one-off listener is made for this send and disposed by using right after it.
            using (mdnsListener l = new mdnsListener(ip, port, false, ""))
            {
                l.sendBytes(data, ip, port);
            }
        }
    }
}
