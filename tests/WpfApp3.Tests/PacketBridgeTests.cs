/*
 * Sends datagrams to the PacketBridge on port 18700 from loopback addresses, one per unit. The
 * tests check what each reply changes on the matching RemoteUnit, which events it raises and what
 * traffic it logs. Bridge18700 holds the single bridge of the run and the units it knows. Each
 * test registers its own unit at its own address, so the tests do not share unit state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace WpfApp3.Tests
{
    // the one PacketBridge of the test run (it holds 0.0.0.0:18700), joined as MainWindow does
    static class Bridge18700
    {
        public static ConcurrentDictionary<string, RemoteUnit> units = new ConcurrentDictionary<string, RemoteUnit>();
        /// <summary>
        /// Started when Bridge18700 is first used; the handler replacements in BridgeRules stay on
        /// it for the rest of the run.
        /// </summary>
        public static PacketBridge pb = start();

        static PacketBridge start()
        {
            PacketBridge p = new PacketBridge(units);
            p.pb_initialization();
            return p;
        }

        // a unit at ip; log gets each event it raises and its traffic
        public static RemoteUnit unit(string ip, List<string> log)
        {
            RemoteUnit r = new RemoteUnit { key = ip, ip = ip };
            r.gainsUpdated += (s, e) => add(log, "gains");
            r.phantomsUpdated += (s, e) => add(log, "phantoms");
            r.outAttensUpdated += (s, e) => add(log, "outAttens");
            r.varUpdated += (s, e) => add(log, "var " + ((rn_v1_var_EventArgs)e).Var_Name + "=" + ((rn_v1_var_EventArgs)e).Var_Val);
            r.routeUpdated += (s, e) => add(log, "route");
            r.presetUpdated += (s, e) => add(log, "preset");
            r.mediaUpdated += (s, e) => add(log, "media");
            r.vadUpdated += (s, e) => add(log, "vad");
            r.inputFiltersUpdated += (s, e) => add(log, "inputFilters");
            // Traffic lines are logged as given, such as "< MP3", and the tests tell them apart
            // from event names by the leading <.
            r.trafficUpdated += (s, e) => add(log, e);
            // Keyed by ip, the same value as key, in the dictionary the bridge was built with.
            units[ip] = r;
            return r;
        }

        static void add(List<string> log, string s)
        {
            // Events can be raised off the test thread, so these adds and the tests' reads share
            // the lock on log.
            lock (log)
            {
                log.Add(s);
            }
        }

        // each datagram (one char a byte) from fromIp to 127.0.0.1:18700
        public static void send(string fromIp, params string[] datagrams)
        {
            using (UdpClient c = new UdpClient(new IPEndPoint(IPAddress.Parse(fromIp), 0)))
            {
                foreach (string d in datagrams)
                {
                    byte[] b = Encoding.Latin1.GetBytes(d);
                    c.Send(b, b.Length, "127.0.0.1", 18700);
                }
            }
        }

        public static void until(Func<bool> cond)
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            while (!cond() && DateTime.Now < end) Thread.Sleep(10);
            // Polls every 10 ms for up to 5 s, then asserts once more, so a condition that never
            // holds fails the test.
            Assert.True(cond());
        }
    }

    [Collection("port18700")]
    public class PacketBridgeTests
    {
        [Fact]
        public void RepliesChangeTheUnit()
        {
            List<string> log = new List<string>();
            RemoteUnit r = Bridge18700.unit("127.0.0.3", log);
            Bridge18700.send("127.0.0.3", "QG0:31:2", "QP0:01:1", "OUTMODE0:21:1", "Var ledDIM=5\r\n", "QR00000000", "SRMRL1", "MP3",
                "ARTIST:Miles\r", "TITLE:So What\r", "PEERNAME:Phone\r", "DS\u0003\u001E", "DS\u00FEMyBox", "SB\u0004\u0001",
                "VAD1", "VTH42", "VRT250", "VPC2", "VRR5", "VOO0011", "VVM100:012", "IF02");
            // Waits for the effect of the last datagram, IF02.
            Bridge18700.until(() => r._inFilters[0] == 2);

            Assert.Equal(new[] { 2, 1, 0, 1, 2, 1 }, new[] { r._g[0], r._g[1], r._p[0], r._p[1], r._oa[0], r._oa[1] });
            Assert.Equal("01000000", r.route);
            Assert.Equal(3, r._preset_active);
            Assert.Equal(new[] { "Miles", "So What", "Phone" }, new[] { r.media_artist, r.media_title, r.bt_peer_name });
            Assert.Equal(2, r.bt_pairing_state);
            Assert.Equal(30, r.bt_pair_timeout);
            Assert.Equal("MyBox", r.bt_device_name);
            Assert.True(r.bt_link_back_enable);
            Assert.Equal(new[] { 1, 42, 250, 2, 5, 12 }, new[] { r.vad_state, r.vad_energy_thresh, r.vad_release_time, r.vad_priority_chan, r._releaseRamp, r._pre_mx_level[5, 1, 0] });
            Assert.Equal("0011", r._pre_out_en[5]);
            lock (log)
            {
                // Each non-traffic event must appear, in this order of first appearance; Distinct
                // folds repeated events into one.
                Assert.Equal(new[] { "gains", "phantoms", "outAttens", "var ledDIM=5", "route", "preset", "media", "vad", "inputFilters" },
                    log.Where(s => !s.StartsWith("<")).Distinct());
                Assert.Contains("< MP3", log);
            }
        }

        [Fact]
        public void BridgeRules()
        {
            List<string> log = new List<string>();
            List<string> calls = new List<string>();
            RemoteUnit r = Bridge18700.unit("127.0.0.4", log);
            // Replacing handlers on the shared bridge's tokens records which callbacks run.
            Bridge18700.pb.Tokens.Find(z => z.tok == "SRCSEL").cmd = (u, c) => calls.Add("SRCSEL " + c.data);
            rnToken nak = Bridge18700.pb.Tokens.Find(z => z.tok == "NAK");
            nak.ack = (u, c) => calls.Add("NAK ack");
            nak.fail = (u, c) => calls.Add("NAK fail");

            Bridge18700.send("127.0.0.5", "MP9");
            Bridge18700.send("127.0.0.4", "SRCSEL1", "VMO1100", "SRMLL1", "NAK", "ZZTOP", "MPx", "MP7");
            Bridge18700.until(() => r._preset_active == 7);

            // Only the SRCSEL command and the NAK failure callback are recorded; the NAK ack
            // callback does not run.
            Assert.Equal(new[] { "SRCSEL 1", "NAK fail" }, calls);
            Assert.Equal("1100", r._pre_mx_en[5]);
            Assert.Equal("0001", r.route);   // a route reply before any QR: the routes not yet known show as off
            Assert.DoesNotContain(Bridge18700.units.Values, u => u._preset_active == 9);
            lock (log)
            {
                // The unknown token ZZTOP must not be logged as traffic.
                Assert.DoesNotContain("< ZZTOP", log);
            }
        }
    }
}
