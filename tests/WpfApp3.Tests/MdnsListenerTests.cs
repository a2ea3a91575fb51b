/*
 * Checks that mdnsListener decodes a hand-built DNS-SD response with compressed names into an
 * mdnsDevice. It must report only instances of the service it was given: the response for another
 * service is sent first and must raise nothing.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ELRIVELDanteConsole;
using Xunit;

namespace WpfApp3.Tests
{
    public class MdnsListenerTests
    {
        // a response: PTR in the answers; SRV, TXT, A in the additionals; every name after the first compressed
        static byte[] Answer(string service, string instance)
        {
            // DNS header: id 0, flags 84 00 (an authoritative response), no questions, one answer
            // and three additional records.
            List<byte> b = new List<byte> { 0, 0, 0x84, 0, 0, 0, 0, 1, 0, 0, 0, 3 };
            List<byte> name = new List<byte>();
            foreach (string l in service.Split('.')) Label(name, l);
            name.Add(0);
            Rr(b, name.ToArray(), 12);                       // PTR service -> instance.service
            // The service name ends with the 5-byte "local" label, its length byte and the closing
            // zero; for _netaudio-arc._udp.local, 26 bytes long starting at 12, this gives 31.
            int local = 12 + name.Count - 7;                 // "local" at the end of the service name
            // The PTR data starts after the 2-byte length that Data writes, so inst points at the
            // instance label.
            int inst = b.Count + 2;
            List<byte> rd = new List<byte>();
            Label(rd, instance);
            // The instance name ends with a pointer to the service name at offset 12.
            rd.AddRange(new byte[] { 0xC0, 12 });
            Data(b, rd);

            Rr(b, Ptr(inst), 33);                            // SRV instance -> elrivel-rn31.local
            // Skips the 2-byte length and the six bytes of priority, weight and port to reach the
            // host label.
            int host = b.Count + 8;
            rd = new List<byte> { 0, 0, 0, 0, 0x11, 0x58 };
            Label(rd, "elrivel-rn31");
            rd.AddRange(Ptr(local));
            Data(b, rd);

            Rr(b, Ptr(inst), 16);                            // TXT
            rd = new List<byte>();
            foreach (string kv in new[] { "mf=ELRIVEL", "model=DD-RN31", "router_info=Brooklyn_II" }) Label(rd, kv);
            Data(b, rd);

            Rr(b, Ptr(host), 1);                             // A
            Data(b, new List<byte> { 127, 0, 0, 9 });
            return b.ToArray();
        }

        /// <summary>
        /// A compression pointer is the top two bits set, followed by the 14-bit offset.
        /// </summary>
        static byte[] Ptr(int at) { return new byte[] { (byte)(0xC0 | at >> 8), (byte)at }; }

        static void Label(List<byte> b, string l)
        {
            b.Add((byte)l.Length);
            b.AddRange(Encoding.ASCII.GetBytes(l));
        }

        static void Rr(List<byte> b, byte[] name, byte type)
        {
            b.AddRange(name);
            // Type, then class IN with the cache-flush bit, then a TTL.
            b.AddRange(new byte[] { 0, type, 0x80, 1, 0, 0, 0x11, 0x94 });
        }

        static void Data(List<byte> b, List<byte> rd)
        {
            b.Add((byte)(rd.Count >> 8));
            b.Add((byte)rd.Count);
            b.AddRange(rd);
        }

        [Fact]
        public void ReportsInstancesOfItsServiceOnly()
        {
            int port;
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;

            BlockingCollection<mdnsDevice> found = new BlockingCollection<mdnsDevice>();
            using (mdnsListener l = new mdnsListener("127.0.0.1", port, true, "_netaudio-arc._udp.local"))
            using (UdpClient sender = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                l.deviceFound += d => found.Add(d);
                IPEndPoint to = new IPEndPoint(IPAddress.Loopback, port);
                byte[] other = Answer("_netaudio-cmc._udp.local", "Other Unit");
                byte[] mine = Answer("_netaudio-arc._udp.local", "Stage Left");
                sender.Send(other, other.Length, to);
                sender.Send(mine, mine.Length, to);

                // The first report must be for the arc service, even though the cmc response was
                // sent first.
                Assert.True(found.TryTake(out mdnsDevice dev, 3000));
                Assert.Equal("_netaudio-arc._udp.local", dev.service);
                Assert.Equal("Stage Left", dev.instance);
                Assert.Equal("elrivel-rn31.local", dev.host);
                Assert.Equal("127.0.0.9", dev.ip);
                Assert.Equal("ELRIVEL", dev.txt["mf"]);
                Assert.Equal("DD-RN31", dev.txt["model"]);
                Assert.Equal("Brooklyn_II", dev.txt["router_info"]);
                // The cmc response must not produce a second report.
                Assert.False(found.TryTake(out dev, 300));
            }
        }
    }
}
